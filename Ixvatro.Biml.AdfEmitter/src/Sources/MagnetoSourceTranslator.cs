/*
 * Turns a Magneto source node into a nested type property for its parent item through the shared
 * queryable source translation.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    internal class MagnetoSourceTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfMagnetoSourceNode sourceNode)
        {
            // No Magneto-specific settings are added to the returned property.
            return QueryableSourceBaseTranslator.GetSource(context, parentItem, sourceNode);
        }
    }
}
