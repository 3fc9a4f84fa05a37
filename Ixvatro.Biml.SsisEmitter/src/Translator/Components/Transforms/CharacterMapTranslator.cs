/*
 * Translates a Biml character map node into an SSIS CharacterMap component with one input, a
 * regular output and an error output. For each column mapping resolved against the upstream
 * columns, TranslateInputOutputColumns requires a string data type and at least one mapping
 * option. When ReplaceExisting is set, the existing input column is rewritten in place. Otherwise
 * a new output column is added that points back at the input column by lineage ID. GetMapFlags
 * combines the Biml mapping options into one SSIS flag value, which is stored as the MapFlags
 * property.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms;

internal static class CharacterMapTranslator
{
    [AstToSsisTranslator(typeof(AstCharacterMapNode))]
    public static Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        var characterMapNode = node as AstCharacterMapNode;

        return characterMapNode != null ? Translate(characterMapNode, parentItem, context) : null;
    }

    public static Component Translate(AstCharacterMapNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        using var eventlog = Ixvatro.Utility.Logging.LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstCharacterMapNode", node.ScopedName);

        var component = ComponentTranslator.CreateComponent(parentItem, node, "CharacterMap", context);

        var inputPath = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
        inputPath.HasSideEffects = false;

        var output = ComponentTranslator.TranslateOutput(node.OutputPath, component, context, false, 1, inputPath);
        // The error output is translated with its own flag set and then receives the default error
        // columns from AddDefaultErrorOutputColumns.
        var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, component, context, true, 1, inputPath);

        ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

        // Columns are built before the input and outputs are attached to the component, and the
        // regular output is added ahead of the error output.
        TranslateInputOutputColumns(node, false, inputPath, output, context);

        component.inputs.Add(inputPath);
        component.outputs.Add(output);
        component.outputs.Add(errorOutput);

        ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

        return component;
    }

    private static void TranslateInputOutputColumns(AstCharacterMapNode node, bool caseSensitive, Input input, Output output, SsisEmitter.IR.Context context)
    {
        var inputColumns = context.DataflowManager.GetAvailableOutputColumns(input);

        var mappings = ComponentTranslator.ProcessMappings(node.Columns, inputColumns, node, caseSensitive, context);

        foreach (var (lineageColumn, mapNode) in mappings)
        {
            // Only the four string types are accepted. For example, an Int32 column produces this
            // warning and gets neither an input column nor an output column.
            if (!(lineageColumn.SsisDataType == SsisDataType.String || lineageColumn.SsisDataType == SsisDataType.AnsiString ||
                lineageColumn.SsisDataType == SsisDataType.StringFixedLength || lineageColumn.SsisDataType == SsisDataType.AnsiStringFixedLength))
            {
                context.RunnableContext.ValidationReporter.Report(
                    mapNode,
                    "DataflowColumn",
                    Severity.Warning,
                    ValidationCode.NOT_SUPPORTED,
                    string.Format(CultureInfo.InvariantCulture, "The datatype ({0}) of column {1} is not valid for the {2} Character Map transformation.", lineageColumn.DataType, mapNode.SourceColumn, node.Name),
                    "Use a column with a string datatype (String, AnsiString, StringFixedLength, AnsiStringFixedLength");

                continue;
            }

            var options = GetMapFlags(mapNode.MappingOptions);

            // With no options, the mapping emits nothing at all, not even a read-only input
            // column.
            if ((int)options == 0)
            {
                continue;
            }

            // In-place mode reuses an input column already created for the same lineage ID and
            // upgrades it to read-write. This sets the truncation disposition to fail the
            // component.
            if (mapNode.ReplaceExisting)
            {
                var inputColumn = input.inputColumns.FirstOrDefault(item => item.LineageId == lineageColumn.LineageId);

                if (inputColumn == null)
                {
                    inputColumn = ComponentTranslator.CreateReadWriteInputColumn(input, lineageColumn.LineageId, "Map Column", SsisRowDisposition.NotUsed, SsisRowDisposition.FailComponent, context);
                    input.inputColumns.Add(inputColumn);
                }
                else
                {
                    inputColumn.UsageType = SsisUsageType.readWrite;
                    inputColumn.ErrorOrTruncationOperation = "Map Column";
                    inputColumn.TruncationRowDisposition = SsisRowDisposition.FailComponent;
                }

                // The input column takes the target column's name, and its emitted RefId is
                // refreshed after the rename.
                inputColumn.Name = mapNode.TargetColumn;
                inputColumn.UpdateEmitRefId(context);

                // The combined flags are stored as an unsigned 32-bit property value.
                ComponentTranslator.AddPropertyNode(inputColumn, "MapFlags", System.TypeCode.UInt32, false, (int)options, string.Empty, "LCMappingType", string.Empty, false, SsisCustomPropertyExpressionType.None, context);
            }
            else
            {
                // New-column mode only reads the source. An input column already present for the
                // lineage ID is reused; otherwise a read-only one is created.
                var inputColumn = input.inputColumns.FirstOrDefault(item => item.LineageId == lineageColumn.LineageId);

                if (inputColumn == null)
                {
                    inputColumn = ComponentTranslator.CreateReadOnlyInputColumn(input, lineageColumn.LineageId, context);
                    input.inputColumns.Add(inputColumn);
                }

                // The output column is created from the lineage column under the target name. Its
                // InputColumnLineageID property ties it to the source column it transforms.
                var outputColumn = ComponentTranslator.CreateOutputColumnFromExisting(output, mapNode.TargetColumn, lineageColumn, context);

                outputColumn.ErrorOrTruncationOperation = "Map Column";
                outputColumn.TruncationRowDisposition = SsisRowDisposition.FailComponent;

                ComponentTranslator.AddPropertyNode(outputColumn, "MapFlags", System.TypeCode.UInt32, false, (int)options, "Specifies the string operations to apply.", "LCMappingType", string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                ComponentTranslator.AddPropertyNode(outputColumn, "InputColumnLineageID", System.TypeCode.Int32, false, lineageColumn.LineageId, "Specifies the lineage identifier of the input column to which operations apply.", string.Empty, string.Empty, true, SsisCustomPropertyExpressionType.None, context);

                output.outputColumns.Add(outputColumn);
            }
        }
    }

    /// <summary>
    /// Each Biml option is converted to its SSIS counterpart and OR-ed into the result. An empty
    /// sequence yields None (0), which makes the caller skip the mapping, and a repeated option
    /// leaves the result unchanged.
    /// </summary>
    private static SsisCharacterMappingOptions GetMapFlags(System.Collections.Generic.IEnumerable<CharacterMappingOptions> characterMappingOptions)
    {
        var options = SsisCharacterMappingOptions.None;

        foreach (var option in characterMappingOptions)
        {
            options |= EnumTranslator.Convert<CharacterMappingOptions, SsisCharacterMappingOptions>(option);
        }

        return options;
    }
}
