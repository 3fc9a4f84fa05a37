/*
 * Turns a copy sink node into the activity's "sink" object by the first matching type test,
 * handing the parent item through unchanged.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sinks
{
    /// <summary>
    /// Picks the translator of a copy sink node by its type, most derived first.
    /// </summary>
    internal static class SinkTranslator
    {
        internal static NestedTypeProperty GetSink(Context context, IFrameworkItem parentItem, AstAdfDatasetSinkBaseNode sinkNode)
        {
            if (sinkNode is AstAdfWriteBatchTimeoutSinkBaseNode writeBatchTimeout) return WriteBatchTimeoutSinkBaseTranslator.GetSink(context, parentItem, writeBatchTimeout);
            if (sinkNode is AstAdfWriteBatchSizeBaseNode writeBatchSize) return WriteBatchSizeSinkBaseTranslator.GetSink(context, parentItem, writeBatchSize);
            // Here the object holds only the sink type taken from the node's type name.
            return DatasetSinkBaseTranslator.GetSink(context, parentItem, sinkNode);
        }
    }
}
