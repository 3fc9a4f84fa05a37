using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    /// <summary>
    /// Sources that can read through a query; without a query the whole dataset is read.
    /// </summary>
    internal static class QueryableSourceBaseTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfQueryableSourceBaseNode sourceNode)
        {
            var source = DatasetSourceBaseTranslator.GetSource(context, parentItem, sourceNode);
            source.Properties.AddSimple(context, "query", sourceNode.Query, null);
            return source;
        }
    }
}
