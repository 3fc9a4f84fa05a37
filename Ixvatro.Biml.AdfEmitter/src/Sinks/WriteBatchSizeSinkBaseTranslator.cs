/*
 * Builds a sink's type properties by taking the result of DatasetSinkBaseTranslator.GetSink and
 * adding the node's write batch size to it.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Sinks
{
    using IR;
    using Ixvatro.Languages.Biml.DataFactory;
    using Model;

    internal class WriteBatchSizeSinkBaseTranslator
    {
        internal static NestedTypeProperty GetSink(Context context, Flow.FlowFramework.Model.IFrameworkItem parentItem, AstAdfWriteBatchSizeBaseNode sinkNode)
        {
            // The base sink properties must be created first, because the batch size is added into
            // that same property set.
            var typeProperties = DatasetSinkBaseTranslator.GetSink(context, parentItem, sinkNode);

            typeProperties.Properties.AddSimple<int>("writeBatchSize", sinkNode.WriteBatchSize, AstAdfWriteBatchSizeBaseNode.WriteBatchSizeDefaultValue, false);

            return typeProperties;
        }
    }
}
