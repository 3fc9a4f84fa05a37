/*
 * Builds a dataset for nodes that carry format and compression settings, layering both onto the
 * base dataset from DatasetBaseTranslator.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
    class FormatCompressionDatasetBaseTranslator
    {
		internal static Dataset GetDataset(Context context, AstAdfFormatCompressionDatasetBaseNode datasetNode, AstAdfLinkedServiceBaseNode linkedServiceNode)
		{
			var dataset = DatasetBaseTranslator.GetDataset(context, datasetNode, linkedServiceNode);

            // Format is added before compression, and both go into the dataset the base translator
            // just created.
            DatasetBaseTranslator.AddFormat(context, dataset, datasetNode.Format);
            DatasetBaseTranslator.AddCompression(context, dataset, datasetNode.Compression);

            return dataset;
		}
	}
}
