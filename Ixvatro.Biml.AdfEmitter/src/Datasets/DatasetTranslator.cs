/*
 * Turns a dataset node into a Dataset by handing it to the first translator whose node type it
 * matches, testing from the top down. Every branch except the first also passes the node's
 * LinkedService to its translator.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
    /// <summary>
    /// Picks the translator of a dataset node by its type, most derived first.
    /// </summary>
    internal static class DatasetTranslator
    {
        /// <summary>
        /// An is test also matches derived node types, so moving a broader test above a narrower
        /// one would send the narrower node to the broader translator.
        /// </summary>
        internal static Dataset GetDataset(Context context, AstAdfDatasetBaseNode datasetNode)
        {
            if (datasetNode is AstAdfMagnetoDatasetNode magneto) return MagnetoDatasetTranslator.GetDataset(context, magneto);
            if (datasetNode is AstAdfRelationalDatasetBaseNode relational) return RelationalDatasetBaseTranslator.GetDataset(context, relational, relational.LinkedService);
            if (datasetNode is AstAdfFilePathDatasetBaseNode filePath) return FilePathDatasetBaseTranslator.GetDataset(context, filePath, filePath.LinkedService);
            if (datasetNode is AstAdfFormatCompressionDatasetBaseNode formatCompression) return FormatCompressionDatasetBaseTranslator.GetDataset(context, formatCompression, formatCompression.LinkedService);
            // Any node that matches none of the tests above ends here.
            return DatasetBaseTranslator.GetDataset(context, datasetNode, datasetNode.LinkedService);
        }
    }
}
