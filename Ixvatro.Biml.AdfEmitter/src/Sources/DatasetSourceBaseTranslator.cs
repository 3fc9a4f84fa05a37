using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    /// <summary>
    /// The "source" object of a copy activity, holding the source type; the source's dataset is
    /// referenced from the activity's inputs.
    /// </summary>
    internal static class DatasetSourceBaseTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfDatasetSourceBaseNode sourceNode)
        {
            return new NestedTypeProperty("source", TranslatorExtensions.GetAdfTypeName(sourceNode, null));
        }
    }
}
