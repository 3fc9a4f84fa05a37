/*
 * Builds a relational dataset by taking the general dataset from DatasetBaseTranslator and then
 * adding the node's table name to its type properties.
 */
namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
    using IR;

    using Ixvatro.Languages.Biml.DataFactory;
    using Model;

    internal class RelationalDatasetBaseTranslator
    {
        internal static Dataset GetDataset(Context context, AstAdfRelationalDatasetBaseNode datasetNode, AstAdfLinkedServiceBaseNode linkedServiceNode)
        {
            var dataset = DatasetBaseTranslator.GetDataset(context, datasetNode, linkedServiceNode);

            // The table name is passed together with the node type's declared default and a false
            // flag.
            dataset.Properties.TypeProperties.AddSimple("tableName", datasetNode.Table, AstAdfRelationalDatasetBaseNode.TableDefaultValue, false);

            return dataset;
        }
    }
}
