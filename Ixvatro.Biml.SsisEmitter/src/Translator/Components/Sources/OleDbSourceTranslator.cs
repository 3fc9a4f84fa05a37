/*
 * Builds the SSIS component for an OLE DB source node: a plug-in entry point checks the node type,
 * then TranslateOleDbSourceComponent creates the component, writes its properties and connection,
 * and builds its normal and error outputs. ProcessColumns reads the external columns for the
 * resolved query and adjusts SSIS data types in two passes. It then creates one output column and
 * one error-output column per mapped column, sharing the corrected metadata between them.
 * GetParameterMappings serializes the node's parameters into the ParameterMapping property string,
 * in a format chosen by the target SSIS version.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Sources
{
    internal static class OleDbSourceTranslator
    {
        [AstToSsisTranslator(typeof(AstOleDbSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Any other node type returns null rather than throwing.
            if (!(node is AstOleDbSourceNode astNode)) return null;

            return TranslateOleDbSourceComponent(astNode, parentItem, context);
        }

        public static Component TranslateOleDbSourceComponent(AstOleDbSourceNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                // The log event is ended in the finally block, so the timing entry closes even
                // when translation throws.
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", new[] { node.GetType().Name, node.ScopedName });
                var component = ComponentTranslator.CreateComponent(parentItem, node, "OleDbSource", context);
                // The Excel flag goes into the query translation and into ProcessColumns, where it
                // keeps date columns from being converted to DtDbDate.
                var isExcel = DatabaseProviderSelector.IsExcelOleDb(node.Connection);

                var source = TaskResourceTranslator.ToComponentSource(context, node.Query, false, isExcel, component);

                // A DefaultCodePage of 0 falls back to the process's default ANSI code page, so
                // the emitted property is never 0.
                var defaultCodePage = node.DefaultCodePage == 0 ? System.Text.Encoding.Default.CodePage : node.DefaultCodePage;

                // Set component properties
                component.AddPropertyNode("CommandTimeout", TypeCode.Int32, false, node.CommandTimeout,
                    "The number of seconds before a command times out.  A value of 0 indicates an infinite time-out.", context: context);
                // SQL Command
                component.AddPropertyNode("OpenRowset", TypeCode.String, false, source.OpenRowset,
                    "Specifies the name of the database object used to open a rowset.", context: context);
                component.AddPropertyNode("OpenRowsetVariable", TypeCode.String, false, source.OpenRowsetVariable,
                    "Specifies the variable that contains the name of the database object used to open a rowset.", context: context);
                if (context.SsisVersion >= SsisVersion.SQL2014)
                {
                    component.AddPropertyNode("SqlCommand", TypeCode.String, false, source.SqlCommand,
                        "The SQL command to be executed.",
                        editor: "Microsoft.DataTransformationServices.Controls.ModalMultilineStringEditor", context: context);
                }
                else
                {
                    string gacVersion = context.SsisVersion >= SsisVersion.SQL2012 ? "11.0.0.0" : "10.0.0.0";

                    component.AddPropertyNode("SqlCommand",
                        TypeCode.String, false, source.SqlCommand,
                        "The SQL command to be executed.",
                        editor: "Microsoft.DataTransformationServices.Controls.ModalMultilineStringEditor, Microsoft.DataTransformationServices.Controls, Version=" +
                        gacVersion + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91", context: context);
                }
                component.AddPropertyNode("SqlCommandVariable", TypeCode.String, false, source.SqlCommandFromVariable,
                    "The variable that contains the SQL command to be executed.", context: context);
                component.AddPropertyNode("DefaultCodePage", TypeCode.Int32, false, defaultCodePage,
                    "Specifies the column code page to use when code page information is unavailable from the data source.", context: context);
                component.AddPropertyNode("AlwaysUseDefaultCodePage", TypeCode.Boolean, false, node.AlwaysUseDefaultCodePage,
                    "Forces the use of the DefaultCodePage property value when describing character data.", context: context);
                component.AddPropertyNode("AccessMode", TypeCode.Int32, false, source.AccessMode,
                    "Specifies the mode used to access the database.", "AccessMode", context: context);
                component.AddPropertyNode("ParameterMapping", TypeCode.String, false, GetParameterMappings(context, node),
                    "The mappings between the parameters in the SQL command and variables.", context: context);

                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "OleDbConnection",
                    "The OLE DB runtime connection used to access the database.", component, context));

                var output = ComponentTranslator.TranslateOutput(node.OutputPath, component, context);
                // Marks the external metadata of the main output as used; the error output, built
                // next with the extra true argument, does not get this flag.
                output.ExternalMetadataColumns.IsUsed = "True";
                var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, component, context, true);

                // Columns must be processed before the default error columns are added and before
                // both outputs are attached to the component.
                ProcessColumns(node, context, component, source, output, errorOutput, isExcel);

                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

                // The normal output is added before the error output, so it comes first in the
                // component's output list.
                component.outputs.Add(output);
                component.outputs.Add(errorOutput);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);
                
                return component;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        private static void ProcessColumns(AstOleDbSourceNode node, Context context, Component component, 
            ComponentInputConfiguration source, Output output, Output errorOutput, bool isExcel)
        {
            // The mapping manager pairs the node's declared column mappings with the main output;
            // ProcessMappedColumns later yields one entry per external column.
            var mapping = new MappedColumnManager<AstDataflowColumnMappingNode>(node, output, false, true, node.Columns, context);
            // External columns come from the connection and the resolved SQL, using only the
            // parameters that map to variables.
            var columns = Utility.GetExternalColumns(component, node.Connection, source.ResolvedSql,
                node.Parameters.OfType<AstVariableParameterMappingNode>(), context, false);

            foreach (var column in columns)
            {
                // A decimal is switched to DtR4 only when precision is 22 to 28 and precision plus
                // scale is 31 or 32. For example, precision 24 with scale 8 gives 32 and becomes
                // DtR4, while precision 24 with scale 2 stays decimal.
                if (column.SsisDataType == SsisDataType.DtDecimal)
                {
                    var totalLength = column.ExternalColumnNode.Precision + column.ExternalColumnNode.Scale;
                    if (column.ExternalColumnNode.Precision > 21 && column.ExternalColumnNode.Precision < 29)
                    {
                        if (totalLength == 31 || totalLength == 32)
                        {
                            column.SsisDataType = SsisDataType.DtR4;
                        }
                    }
                }

                // These overrides run before CreateExternalColumns, so the external metadata it
                // builds carries the replaced types. For hierarchyid, the length is also taken
                // from the raw length.
                if (column.ColumnTypeSpecification.CustomType == "hierarchyid")
                {
                    column.SsisDataType = SsisDataType.DtBytes;
                    column.ColumnTypeSpecification.Length = column.ColumnTypeSpecification.RawLength;
                    column.ExternalColumnNode.SsisDataTypeOverride = SsisDataType.DtBytes;
                    column.ExternalColumnNode.Length = column.ColumnTypeSpecification.RawLength;
                }

                else if (column.ColumnTypeSpecification.CustomType == "geography")
                {
                    column.SsisDataType = SsisDataType.DtImage;
                    column.ExternalColumnNode.SsisDataTypeOverride = SsisDataType.DtImage;
                }
                else if (column.ColumnTypeSpecification.CustomType == "geometry")
                {
                    column.SsisDataType = SsisDataType.DtImage;
                    column.ExternalColumnNode.SsisDataTypeOverride = SsisDataType.DtImage;
                }
                else if (column.ColumnTypeSpecification.CustomType == "image")
                {
                    column.SsisDataType = SsisDataType.DtImage;
                    column.ExternalColumnNode.SsisDataTypeOverride = SsisDataType.DtImage;
                }
            }

            // The second pass below works on the created metadata columns, not on the raw external
            // columns.
            mapping.CreateExternalColumns(context, columns);

            foreach (ExternalMetadataColumn c in mapping.ExternalMetadataColumns.Values)
            {
                // Handle some SQL -> SSIS mappings that need cleanup
                if (c.SsisDataType == SsisDataType.DtWstr) // data type resolution issue
                {
                    // A wide string longer than 4000, or with length -1, becomes DtNtext. For
                    // example, length 5000 is converted, while 4000 stays DtWstr.
                    if (c.Length > 4000 || c.Length == -1)
                    {
                        c.SsisDataType = SsisDataType.DtNtext;
                    }
                }

                if (c.SsisDataType == SsisDataType.DtStr) // data type resolution issue
                {
                    // An ANSI string longer than 8000, or with length -1, becomes DtText.
                    if (c.Length > 8000 || c.Length == -1)
                    {
                        c.SsisDataType = SsisDataType.DtText;
                    }
                }

                // Ntext and Text have Length = 0 property
                if (c.SsisDataType == SsisDataType.DtNtext || c.SsisDataType == SsisDataType.DtText)
                {
                    c.Length = 0;
                }

                // Non-Excel connections get DtDbDate instead of DtDate; Excel sources keep DtDate.
                if (!isExcel && c.SsisDataType == SsisDataType.DtDate)
                {
                    c.SsisDataType = SsisDataType.DtDbDate;
                }

                if (c.SsisDataType == SsisDataType.DtStr ||
                    c.SsisDataType == SsisDataType.DtWstr ||
                    c.SsisDataType == SsisDataType.DtText ||
                    c.SsisDataType == SsisDataType.DtNtext)
                {
                    // String and text types carry no precision or scale, so both are cleared
                    // whatever the external column reported.
                    c.Precision = 0;
                    c.Scale = 0;
                }
            }

            foreach (var processedMapping in mapping.ProcessMappedColumns(mapping.ExternalMetadataColumns.Values))
            {
                // Columns with no explicit mapping, or no sort key, get sort position 0.
                var sortOrder = processedMapping.Mapping?.SortKeyPosition ?? 0;
                // Don't reset MetadataCodePage if AlwaysUseDefaultCodePage is false
                var metaDataCodePage = node.AlwaysUseDefaultCodePage && processedMapping.ExternalMetadataColumn.CodePage > 0 ? (node.DefaultCodePage == 0 ? System.Text.Encoding.Default.CodePage : node.DefaultCodePage) : processedMapping.ExternalMetadataColumn.CodePage;
                
                processedMapping.ExternalMetadataColumn.CodePage = metaDataCodePage; // It need to match between ToExternalSource and ToOutput

                // The output column takes the mapping's target name but the metadata's type,
                // length, precision and scale. Its error and truncation dispositions are
                // FailComponent.
                output.outputColumns.Add(ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.OutputPath, processedMapping.Target),
                    output, processedMapping.Target /* Target Name */, processedMapping.ExternalMetadataColumn.Description,
                    processedMapping.ExternalMetadataColumn.Precision /* Precision */, processedMapping.ExternalMetadataColumn.Scale,
                    processedMapping.ExternalMetadataColumn.Length /* Length */,
                    processedMapping.ExternalMetadataColumn.SsisDataType, metaDataCodePage, sortOrder, 0, 0, "Conversion",
                    SsisRowDisposition.FailComponent, SsisRowDisposition.FailComponent,
                    context.SsisVersion >= SsisVersion.SQL2012
                        ? processedMapping.ExternalMetadataColumn.RefId
                        : processedMapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), 0, context));

                // The error output column keeps the external column's own name, with dispositions
                // NotUsed and a reference of "0".
                errorOutput.outputColumns.Add(ComponentTranslator.CreateOutputColumn(Utility.GetDataflowColumnOverrideNode(node, node.ErrorPath, processedMapping.ExternalMetadataColumn.Name),
                    errorOutput, processedMapping.ExternalMetadataColumn.Name, processedMapping.ExternalMetadataColumn.Description,
                    processedMapping.ExternalMetadataColumn.Precision, processedMapping.ExternalMetadataColumn.Scale,
                    processedMapping.ExternalMetadataColumn.Length, processedMapping.ExternalMetadataColumn.SsisDataType,
                    metaDataCodePage, sortOrder, 0, 0, string.Empty, SsisRowDisposition.NotUsed,
                    SsisRowDisposition.NotUsed, "0", 0, context));
            }
        }

        private static string GetParameterMappings(Context context, AstOleDbSourceNode node)
        {
            // From SQL2012 on, each entry is "name:direction",variable; earlier targets write
            // "name",variable. Every entry ends with a semicolon, and no parameters yields an
            // empty string.
            if (context.SsisVersion >= SsisVersion.SQL2012)
            {
                    // For a parameter named 0 bound to a variable, each entry looks like
                    // "0:<direction>",<qualified variable name>; and entries are appended in
                    // parameter order.
                    return node.Parameters.Aggregate(string.Empty, 
                        (current, parameterNode) => current + string.Format(CultureInfo.InvariantCulture, "\"{0}:{1}\",{2};", parameterNode.Name, parameterNode.Direction, parameterNode.Variable.QualifiedName));
            }
            return node.Parameters.Aggregate(string.Empty, 
                (current, parameterNode) => current + string.Format(CultureInfo.InvariantCulture, "\"{0}\",{1};", parameterNode.Name, parameterNode.Variable.QualifiedName));
        }
    }
}
