/*
 * Translates a flat file destination node into an SSIS component. The attribute-tagged Translate
 * only filters by node type. The typed Translate picks a locale ID, creates the component from the
 * flat-file resource keys, and sets the Overwrite, Header and EscapeQualifier properties and the
 * flat file connection. Its external columns are not read from a database but built from the
 * connection's file format by GetExternalColumnsFromFlatFile. They are registered through a
 * MappedColumnManager, and each upstream column paired with one becomes a read-only input column;
 * error handling is applied after the input is attached.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using Ixvatro.Biml.Extensions;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Cube;
    using Ixvatro.Languages.Biml.FileFormat;
    using Ixvatro.Languages.Biml.Transformation;
    using Ixvatro.Languages.Biml.Transformation.Destination;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Languages.Biml.Platform;
    #endregion

    /// <summary>
    /// Contains logic to translate Flat File destination nodes.
    /// </summary>
    internal static class FlatFileDestinationTranslator
    {
        /// <summary>
        /// Translates the Acme component model into a SSIS component node.
        /// </summary>
        /// <param name="node">Node to be translated.</param>
        /// <param name="parentItem">The parent framework item.</param>
        /// <param name="context">Current context.</param>
        /// <returns>Flow framework base.</returns>
        [AstToSsisTranslator(typeof(AstFlatFileDestinationNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Other node types yield null, and unlike the ADO.NET path there is no SSIS version
            // check.
            AstFlatFileDestinationNode flatFileDestination = node as AstFlatFileDestinationNode;

            if (flatFileDestination != null)
            {
                return Translate(flatFileDestination, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Translates the Acme component model into a SSIS component node.
        /// </summary>
        /// <param name="node">Node to be translated.</param>
        /// <param name="parentItem">The parent framework item.</param>
        /// <param name="context">Current context.</param>
        /// <returns>Flow framework base.</returns>
        public static Component Translate(AstFlatFileDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstFlatFileDestinationNode", node.ScopedName);
                
                // LocaleConstant.Net is mapped through the C# language entry; any other LocaleId
                // is mapped directly.
                int localeId = node.LocaleId == LocaleConstant.Net ? LanguageTranslator.ToEmitterModel(Language.CSharp) : LanguageTranslator.ToEmitterModel(node.LocaleId);
                // The component is created from the flat-file resource keys and the locale ID
                // chosen above.
                Component component = ComponentTranslator.CreateComponent(parentItem, node, "FlatFileDestinationId", "FlatFileDestinationVersion", "FlatFileDestinationContactInfo", localeId, false, context);

                ComponentTranslator.AddPropertyNode(
                    component,
                    "Overwrite",
                    TypeCode.Boolean,
                    false,
                    node.Overwrite,
                    "Specifies whether the data will overwrite or append to the destination file.",
                    string.Empty,
                    string.Empty,
                    false,
                    SsisCustomPropertyExpressionType.None,
                    context);

                // A null, empty or whitespace-only Header is passed as null. Any other text,
                // including its surrounding whitespace, is kept unchanged.
                ComponentTranslator.AddNullableProperty(
                    component,
                    "Header",
                    TypeCode.String,
                    (node.Header.IsNullOrWhiteSpace()) ? null : node.Header,
                    "Specifies the text to write to the destination file before any data is written.",
                    SsisCustomPropertyExpressionType.Notify,
                    context);

                ComponentTranslator.AddPropertyNode(
                    component,
                    "EscapeQualifier",
                    TypeCode.Boolean,
                    false,
                    node.EscapeQualifier,
                    "When text qualifier is enabled, specifies whether the text qualifier in the data written to the destination file will be escaped or not.",
                    string.Empty,
                    string.Empty,
                    false,
                    SsisCustomPropertyExpressionType.None,
                    context);

                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "FlatFileConnection", string.Empty, component, context));

                Input input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                // Marked as used because each input column added below points at an external
                // column.
                input.ExternalMetadataColumns.IsUsed = bool.TrueString;

                IEnumerable<OutputColumn> outputColumns = context.DataflowManager.GetAvailableOutputColumns(input);
                MappedColumnManager<AstDataflowColumnMappingNode> mappedColumnManager = new MappedColumnManager<AstDataflowColumnMappingNode>(node, input, false, false, node.Columns, context);
                // ToArray runs the lazy iterator once, so every external column from the file
                // format exists before any mapping is processed.
                mappedColumnManager.CreateExternalColumns(context, GetExternalColumnsFromFlatFile(node.Connection.FileFormat, component).ToArray());

                // Pairs without an external column are skipped, and unlike the ADO.NET path there
                // is no read-only check.
                foreach (ProcessedMapping<OutputColumn, AstDataflowColumnMappingNode> mapping in mappedColumnManager.ProcessMappedColumns(outputColumns).Where(mapping => mapping.ExternalMetadataColumn != null))
                {
                    // Ssis2012 and later reference the external column by RefId, earlier versions
                    // by its numeric ID in invariant form.
                    InputColumn inputColumn = ComponentTranslator.CreateReadOnlyInputColumn(input, string.Empty, mapping.Column.LineageId, context.SsisVersion >= SsisVersion.Ssis2012 ? mapping.ExternalMetadataColumn.RefId : mapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), context);
                    input.inputColumns.Add(inputColumn);
                }

                // Only an input is attached; no error output is created for this component.
                component.inputs.Add(input);

                // Runs after the input is attached to the component.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
            finally
            {
                logEvent?.LogEnd();
            }
        }

        /// <summary>
        /// Lazily yields one external column per file-format column, in file order. Nothing runs
        /// until the result is enumerated.
        /// </summary>
        private static IEnumerable<AstDataflowExternalColumnNode> GetExternalColumnsFromFlatFile(AstFlatFileFormatNode fileFormat, IFrameworkItem parentItem)
        {
            // A single code page from the file format applies to every column.
            int codePage = fileFormat.CodePage;

            foreach (AstFlatFileColumnNode column in fileFormat.Columns)
            {
                // Converts the column's DbType and sizes, using the file's code page, into the
                // SSIS type information read below.
                var ssisDataType = Ixvatro.Biml.SsisEmitter.IR.SsisDataTypeInformation.ConvertFromDbType(column.DataType, column.Length, codePage, column.Precision, column.Scale, false, false);

                // Sizes and code page come from the converted type, but DataType keeps the flat
                // file column's own DbType. The parent is the component passed in by Translate.
                AstDataflowExternalColumnNode columnToAdd = new AstDataflowExternalColumnNode(parentItem)
                {
                    Name = column.Name,
                    Precision = ssisDataType.Precision,
                    Scale = ssisDataType.Scale,
                    Length = ssisDataType.Length,
                    DataType = column.DataType,
                    CodePage = ssisDataType.CodePage,
                };

                yield return columnToAdd;
            }
        }
    }
}
