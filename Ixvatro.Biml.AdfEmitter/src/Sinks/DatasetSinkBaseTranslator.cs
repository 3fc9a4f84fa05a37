using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sinks
{
    /// <summary>
    /// The "sink" object of a copy activity, holding the sink type; the sink's dataset is
    /// referenced from the activity's outputs.
    /// </summary>
    internal static class DatasetSinkBaseTranslator
    {
        internal static NestedTypeProperty GetSink(Context context, IFrameworkItem parentItem, AstAdfDatasetSinkBaseNode sinkNode)
        {
            return new NestedTypeProperty("sink", TranslatorExtensions.GetAdfTypeName(sinkNode, null));
        }
    }
}
