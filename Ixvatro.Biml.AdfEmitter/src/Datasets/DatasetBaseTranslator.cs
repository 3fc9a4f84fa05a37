using System;
using System.Globalization;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Datasets
{
    /// <summary>
    /// What every dataset carries: its name, its type and the linked service it reads through.
    /// The format and compression of file datasets are added onto the dataset it returns.
    /// </summary>
    internal static class DatasetBaseTranslator
    {
        internal static Dataset GetDataset(Context context, AstAdfDatasetBaseNode datasetNode, AstAdfLinkedServiceBaseNode linkedServiceNode)
        {
            var dataset = new Dataset(datasetNode.Name, TranslatorExtensions.GetAdfTypeName(datasetNode, "Dataset"));
            dataset.Properties.Properties.Add(new SimpleProperty("linkedServiceName", TranslatorExtensions.GetReference(linkedServiceNode == null ? null : linkedServiceNode.Name, "LinkedServiceReference")));
            return dataset;
        }

        /// <summary>
        /// Writes the "format" object of the dataset; a dataset without a format gets none.
        /// </summary>
        internal static void AddFormat(Context context, Dataset dataset, AstAdfFormatBaseNode formatNode)
        {
            if (formatNode == null)
            {
                return;
            }

            var format = new NestedTypeProperty("format", TranslatorExtensions.GetAdfTypeName(formatNode, null));
            var textFormat = formatNode as AstAdfTextFormatNode;
            if (textFormat != null)
            {
                format.Properties.AddSimple("columnDelimiter", textFormat.ColumnDelimiter);
                format.Properties.AddSimple("rowDelimiter", textFormat.RowDelimiter);
                format.Properties.AddSimple("escapeChar", textFormat.EscapeChar);
                format.Properties.AddSimple("quoteChar", textFormat.QuoteChar);
                format.Properties.AddSimple("nullValue", textFormat.NullValue);
                format.Properties.AddSimple("encodingName", textFormat.Encoding);
                format.Properties.AddSimple("treatEmptyAsNull", textFormat.TreatEmptyAsNull);
                format.Properties.AddSimple("skipLineCount", textFormat.SkipLineCount);
                format.Properties.AddSimple("firstRowAsHeader", textFormat.FirstRowAsHeader);
            }

            var delimitedTextFormat = formatNode as AstAdfDelimitedTextFormatNode;
            if (delimitedTextFormat != null)
            {
                format.Properties.AddSimple("columnDelimiter", delimitedTextFormat.ColumnDelimiter);
                format.Properties.AddSimple("firstRowAsHeader", delimitedTextFormat.FirstRowAsHeader);
            }

            dataset.Properties.TypeProperties.Add(format);
        }

        /// <summary>
        /// Writes the "compression" object of the dataset, e.g. { "type": "GZip", "level": "Optimal" },
        /// the level only when given; a dataset without compression gets none.
        /// </summary>
        internal static void AddCompression(Context context, Dataset dataset, AstAdfFileCompressionNode compressionNode)
        {
            if (compressionNode == null)
            {
                return;
            }

            var compression = new NestedTypeProperty("compression", Convert.ToString(compressionNode.CompressionType, CultureInfo.InvariantCulture));
            compression.Properties.AddSimple("level", compressionNode.Level);
            dataset.Properties.TypeProperties.Add(compression);
        }
    }
}
