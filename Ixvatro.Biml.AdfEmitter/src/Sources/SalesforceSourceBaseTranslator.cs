/*
 * Builds the nested source property for a Salesforce source node by passing the context, parent
 * item and node unchanged to the queryable-source translation and returning its result.
 */
using Ixvatro.Biml.AdfEmitter.Extensions;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Biml.AdfEmitter.Translator;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    class SalesforceSourceBaseTranslator
    {
        static internal NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfSalesforceSourceBaseNode sourceNode)
        {
            // Nothing is added or changed here, so the result matches what the queryable-source
            // translator returns.
            return QueryableSourceBaseTranslator.GetSource(context, parentItem, sourceNode);
        }
    }
}
