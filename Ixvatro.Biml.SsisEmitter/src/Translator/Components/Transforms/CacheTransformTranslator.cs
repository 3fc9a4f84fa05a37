/*
 * Translates a Biml cache transform node into an SSIS CacheTransform component bound to a cache
 * connection. For targets before SSIS 2008, the untyped entry point reports an error and returns
 * null. Otherwise the typed overload creates the component and adds the version-dependent
 * duplicate-key property, the cache connection, one input and one output. It then maps columns.
 * ProcessInputsAndOutputs matches upstream lineage columns against the columns of the connection's
 * raw file format through a MappedColumnManager. It creates one read-only input column per matched
 * cache column and reports any cache column left without an input.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Transformation;
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Transforms;

internal static class CacheTransformTranslator
{
    [AstToSsisTranslator(typeof(AstCacheTransformNode))]
    public static Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        var cacheTransformNode = node as AstCacheTransformNode;

        if (cacheTransformNode != null)
        {
            // The error is reported rather than thrown, so execution falls through to the final
            // return null.
            if (context.SsisVersion < SsisVersion.Ssis2008)
            {
                context.RunnableContext.ValidationReporter.Report(Severity.Error, "The Cache Transform {0} is only available for SSIS 2008 or above.", cacheTransformNode.Name);
            }
            else
            {
                return Translate(cacheTransformNode, parentItem, context);
            }
        }

        return null;
    }

    public static Component Translate(AstCacheTransformNode node, IFrameworkItem parentItem, SsisEmitter.IR.Context context)
    {
        using var eventlog = Ixvatro.Utility.Logging.LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstCacheTransformNode", node.ScopedName);

        var component = ComponentTranslator.CreateComponent(parentItem, node, "CacheTransform", false, context);

        // TreatDuplicateKeysAsError is only emitted from Ssis2012 on.
        if (context.SsisVersion >= SsisVersion.Ssis2012)
        {
            ComponentTranslator.AddPropertyNode(component, "TreatDuplicateKeysAsError", System.TypeCode.Boolean, false, node.TreatDuplicateKeysAsError, "Determines whether duplicate keys in the reference data should be treated as errors when full cache mode is used.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
        }

        component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "CacheConnection", "The connection used to access the cache.", component, context));

        var inputPath = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
        component.inputs.Add(inputPath);

        var output = ComponentTranslator.TranslateOutput(node.OutputPath, component, context, false, 0, inputPath);
        component.outputs.Add(output);

        // Column mapping runs after the input has been added to the component, and it fills that
        // same input's column list.
        ProcessInputsAndOutputs(node, context, inputPath);

        ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

        return component;
    }

    private static void ProcessInputsAndOutputs(AstCacheTransformNode node, SsisEmitter.IR.Context context, Input input)
    {
        var mappedColumnManager = new MappedColumnManager<AstDataflowColumnMappingNode>(node, input, false, false, node.Columns, context);

        // The cache's column set comes from the raw file format of the node's connection, not from
        // the upstream data.
        var cacheColumns = node.Connection.RawFileFormat.Columns.ToArray();

        // The external columns created here also populate ExternalMetadataColumns, keyed by name.
        // The loop below removes each cache column it maps, so whatever stays in that collection
        // afterwards is unmapped.
        mappedColumnManager.CreateExternalColumns(context, cacheColumns, false);

        foreach (var processedMapping in mappedColumnManager.ProcessMappedColumns(context.DataflowManager.GetAvailableOutputColumns(input)))
        {
            var lineageColumn = processedMapping.Column;
            var mappingNode = processedMapping.Mapping;
            var cacheColumn = processedMapping.ExternalMetadataColumn;

            // An explicit mapping whose target has no matching cache column is reported as an
            // error and produces no input column.
            if (cacheColumn == null && mappingNode != null)
            {
                ComponentTranslator.AddExternalColumnNotFoundError(context, node, mappingNode, "TargetName", false);
                continue;
            }

            // A lineage column with neither a mapping nor a matching cache column is skipped
            // without any report.
            if (cacheColumn != null)
            {
                // Data type, length, precision and scale are all compared; a difference in any one
                // of them raises the warning.
                if (cacheColumn.SsisDataType != lineageColumn.SsisDataType || cacheColumn.Length != lineageColumn.Length || cacheColumn.Precision != lineageColumn.Precision || cacheColumn.Scale != lineageColumn.Scale)
                {
                    context.RunnableContext.ValidationReporter.Report(node, "Columns", Severity.Warning, ValidationCode.Datatype,
                        string.Format(CultureInfo.InvariantCulture, "Lineage column {0} and cache column {1} in the {2} Cache transformation have matching names but incompatible data types. The column will not be mapped to the cache file.", lineageColumn.Name, cacheColumn.Name, node.Name),
                    "Ensure that the data types match if you intend the columns to be automatically mapped. If not, add a column mapping for the source column with the IsUsed flag set to false to prevent this warning.");
                }

                CreateInputColumn(input, lineageColumn.LineageId, cacheColumn.Name, context);

                // Removing by name marks this cache column as covered, so it is not listed in the
                // unmapped-columns error.
                mappedColumnManager.ExternalMetadataColumns.Remove(cacheColumn.Name);
            }
        }

        // For example, if the cache file has columns A, B and C and only A and B were matched, the
        // error lists "C". Several leftovers are joined with commas and no spaces.
        if (mappedColumnManager.ExternalMetadataColumns.Count > 0)
        {
            context.RunnableContext.ValidationReporter.Report(node, "Columns", Severity.Error, ValidationCode.Datatype,
                        string.Format(CultureInfo.InvariantCulture, "The Cache transformation \"{0}\" does not have the following columns mapped: {1}", node.Name, string.Join(",", mappedColumnManager.ExternalMetadataColumns.Keys.ToArray()))
                        , "All columns in the Cache file must have an input column mapped. Please add column mapping for the unassigned columns."
                        );
        }
    }

    private static void CreateInputColumn(Input input, string incomingLineageId, string cacheColumnName, SsisEmitter.IR.Context context)
    {
        // The input column is read-only. Its CacheColumnName property records which cache column
        // receives the value.
        var inputColumn = ComponentTranslator.CreateReadOnlyInputColumn(input, incomingLineageId, context);

        ComponentTranslator.AddPropertyNode(inputColumn, "CacheColumnName", System.TypeCode.String, false, cacheColumnName, "The cache column associated with the input column.", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);

        input.inputColumns.Add(inputColumn);
    }
}
