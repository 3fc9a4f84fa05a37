/*
 * Builds the output source entry for a recursive dataset source by running the general dataset
 * source translation and then adding the node's recursive flag to that result.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    internal class RecursiveSourceBaseTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfRecursiveSourceBaseNode sourceNode)
        {
            var result = DatasetSourceBaseTranslator.GetSource(context, parentItem, sourceNode);

            // The flag is added to the property set that the dataset translation returned, so the
            // recursive setting sits alongside the shared dataset source settings and is passed
            // with its declared default value.
            result.Properties.AddSimple(context, "recursive", sourceNode.IsRecursive, AstAdfRecursiveSourceBaseNode.IsRecursiveDefaultValue, false);

            return result;
        }
    }
}
