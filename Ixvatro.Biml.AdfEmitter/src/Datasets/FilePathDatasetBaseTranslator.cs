/*
 * Builds a file-path dataset by taking the dataset already filled with format and compression
 * settings, then adding the node's folder path and file name as type properties.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
    class FilePathDatasetBaseTranslator
    {
		internal static Dataset GetDataset(Context context, AstAdfFilePathDatasetBaseNode datasetNode, AstAdfLinkedServiceBaseNode linkedServiceNode)
		{
			// The format and compression step runs first, so both path entries go into the same
			// TypeProperties collection.
			var dataset = FormatCompressionDatasetBaseTranslator.GetDataset(context, datasetNode, linkedServiceNode);
            TranslatorExtensions.AddSimple(dataset.Properties.TypeProperties, "folderPath", datasetNode.FolderPath, AstAdfFilePathDatasetBaseNode.FolderPathDefaultValue, false);
            TranslatorExtensions.AddSimple(dataset.Properties.TypeProperties, "fileName", datasetNode.File, AstAdfFilePathDatasetBaseNode.FileDefaultValue, false);

            return dataset;
		}
	}
}
