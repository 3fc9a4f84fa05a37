/*
 * Translates a Magneto dataset node into a Dataset by handing it, unchanged, to the shared
 * relational dataset translation.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
    internal class MagnetoDatasetTranslator
    {
        internal static Dataset GetDataset(Context context, AstAdfMagnetoDatasetNode datasetNode)
        {
            // The node's own linked service is passed along with the node.
            return RelationalDatasetBaseTranslator.GetDataset(context, datasetNode, datasetNode.LinkedService);
        }
    }
}
