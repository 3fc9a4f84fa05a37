/*
 * Turns a copy source node into the activity's "source" object by the first matching type test,
 * passing the parent item unchanged to whichever translator is picked.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    /// <summary>
    /// Picks the translator of a copy source node by its type, most derived first.
    /// </summary>
    internal static class SourceTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfDatasetSourceBaseNode sourceNode)
        {
            if (sourceNode is AstAdfMagnetoSourceNode magneto) return MagnetoSourceTranslator.GetSource(context, parentItem, magneto);
            if (sourceNode is AstAdfSalesforceSourceBaseNode salesforce) return SalesforceSourceBaseTranslator.GetSource(context, parentItem, salesforce);
            // The query is written only when it is non-empty; otherwise the source holds just its
            // type.
            if (sourceNode is AstAdfQueryableSourceBaseNode queryable) return QueryableSourceBaseTranslator.GetSource(context, parentItem, queryable);
            if (sourceNode is AstAdfDeleteAfterCompletionSourceBaseNode deleteAfterCompletion) return DeleteAfterCompletionSourceBaseTranslator.GetSource(context, parentItem, deleteAfterCompletion);
            // This translator first builds on the recursive translator's result and then adds its
            // storeSettings window, so a node passing both tests also gets the recursive
            // translator's entries.
            if (sourceNode is AstAdfModifiedDateTimeSourceBaseNode modifiedDateTime) return ModifiedDateTimeSourceBaseTranslator.GetSource(context, parentItem, modifiedDateTime);
            if (sourceNode is AstAdfRecursiveSourceBaseNode recursive) return RecursiveSourceBaseTranslator.GetSource(context, parentItem, recursive);
            return DatasetSourceBaseTranslator.GetSource(context, parentItem, sourceNode);
        }
    }
}
