/*
 * Builds a sink with a write batch timeout. It reuses the batch-size sink, so the call chain runs
 * from timeout to batch size to the dataset sink base.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Sinks
{
    using IR;
    using Ixvatro.Languages.Biml.DataFactory;
    using Model;

    internal class WriteBatchTimeoutSinkBaseTranslator
    {
        internal static NestedTypeProperty GetSink(Context context, Flow.FlowFramework.Model.IFrameworkItem parentItem, AstAdfWriteBatchTimeoutSinkBaseNode sinkNode)
        {
            // This call compiles only because the timeout node type can be used as a batch-size
            // node, so one node supplies both settings.
            var typeProperties = WriteBatchSizeSinkBaseTranslator.GetSink(context, parentItem, sinkNode);

            typeProperties.Properties.AddSimple("writeBatchTimeout", sinkNode.WriteBatchTimeout, AstAdfWriteBatchTimeoutSinkBaseNode.WriteBatchTimeoutDefaultValue, false);

            return typeProperties;
        }
    }
}
