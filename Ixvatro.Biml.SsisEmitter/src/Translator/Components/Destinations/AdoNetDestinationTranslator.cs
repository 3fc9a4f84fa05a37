/*
 * Turns an ADO.NET destination node into an SSIS pipeline component shaped for the target SSIS
 * version. The attribute-tagged Translate filters by node type and version, and the typed
 * Translate builds the component: custom properties, the managed connection, one input and one
 * error output. ProcessInputsAndOutputs reads the destination's external columns over the
 * connection and adjusts their SSIS types and sizes. It then registers them with a
 * MappedColumnManager and adds an input column for each upstream column that pairs with one. The
 * input and error output are attached to the component only after that step, and error handling is
 * applied last.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    using Ixvatro.Biml.Extensions;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Connection;
    using Ixvatro.Languages.Biml.Transformation;
    using Ixvatro.Languages.Biml.Transformation.Destination;
    using Ixvatro.Utility.DataType;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Languages.Biml.Platform;

    using static Ixvatro.Biml.SsisEmitter.Utility;
    #endregion

    /// <summary>
    /// Contains logic to translate Ado Net destination nodes.
    /// </summary>
    internal static class AdoNetDestinationTranslator
    {
        /// <summary>
        /// Translates the Acme component model into a SSIS component node.
        /// </summary>
        /// <param name="node">Node to be translated.</param>
        /// <param name="parentItem">The parent framework item.</param>
        /// <param name="context">Current context.</param>
        /// <returns>Flow framework base.</returns>
        [AstToSsisTranslator(typeof(AstAdoNetDestinationNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // The cast yields null for any other node type, and the method then returns null
            // without reporting anything.
            AstAdoNetDestinationNode adoNetDestination = node as AstAdoNetDestinationNode;

            if (adoNetDestination != null)
            {
                // Versions before Ssis2008 get a validation error instead of a component, and
                // control falls through to return null.
                if (context.SsisVersion < SsisVersion.Ssis2008)
                {
                    context.RunnableContext.ValidationReporter.Report(
                        Severity.Error,
                        "The Ado Net Destination {0} is only available for SSIS 2008 or above.",
                        adoNetDestination.Name);
                }
                else
                {
                    return Translate(adoNetDestination, parentItem, context);
                }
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
        public static Component Translate(AstAdoNetDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared outside the try so the finally block can reach it; the null-conditional
            // call there covers a log event that is still null.
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstAdoNetDestinationNode", node.ScopedName);
                // Creates the base component under parentItem; every property, connection, input
                // and output below is added to this object.
                Component component = ComponentTranslator.CreateComponent(parentItem, node, "AdoNetDestination", context);

                // Resolves node.Destination into a configuration. Its OpenRowset feeds
                // TableOrViewName, and its ResolvedSql is used later to read the external columns.
                ComponentInputConfiguration destination = TaskResourceTranslator.ToComponentSource(context, node.Destination, node.UseFastLoadIfAvailable, false, component);

                // Ssis2012 and later name the editor type alone, while earlier versions get the
                // fully qualified assembly name with version, culture and public key token.
                if (context.SsisVersion >= SsisVersion.Ssis2012)
                {
                    // Square brackets become double quotes, so [dbo].[Sales] is written as
                    // "dbo"."Sales".
                    ComponentTranslator.AddPropertyNode(
                        component,
                        "TableOrViewName",
                        TypeCode.String,
                        false,
                        destination.OpenRowset.Replace("[", "\"").Replace("]", "\""),
                        "The Destination database table name.",
                        string.Empty,
                        "Microsoft.DataTransformationServices.Controls.ModalMultilineStringEditor",
                        false,
                        SsisCustomPropertyExpressionType.Notify,
                        context);
                }
                else
                {
                   string version = (context.SsisVersion >= SsisVersion.Ssis2012) ? "11.0.0.0" : "10.0.0.0";
                   ComponentTranslator.AddPropertyNode(
                        component,
                        "TableOrViewName",
                        TypeCode.String,
                        false,
                        destination.OpenRowset.Replace("[", "\"").Replace("]", "\""),
                        "The Destination database table name.",
                        string.Empty,
                        "Microsoft.DataTransformationServices.Controls.ModalMultilineStringEditor, Microsoft.DataTransformationServices.Controls, Version= "
                        + version
                        + ", Culture=neutral, PublicKeyToken=89845dcd8080cc91",
                        false,
                        SsisCustomPropertyExpressionType.Notify,
                        context);
                }

                // The value is taken straight from node.BatchSize with no range check in this
                // method.
                ComponentTranslator.AddPropertyNode(
                    component,
                    "BatchSize",
                    TypeCode.Int32,
                    false,
                    node.BatchSize,
                    "Specify the number of rows per batch. The default is 0 which uses the same size as SSIS internal buffer. ",
                    string.Empty,
                    string.Empty,
                    false,
                    SsisCustomPropertyExpressionType.Notify,
                    context);

                ComponentTranslator.AddPropertyNode(
                    component,
                    "CommandTimeout",
                    TypeCode.Int32,
                    false,
                    node.Timeout,
                    "The number of seconds before a command times out.  A value of 0 indicates infinite time-out.",
                    string.Empty,
                    string.Empty,
                    false,
                    SsisCustomPropertyExpressionType.Notify,
                    context);

                // The type name is read from the version-specific resource set in context. Unlike
                // the other properties here, it uses SsisCustomPropertyExpressionType.None.
                ComponentTranslator.AddPropertyNode(
                    component,
                    "UserComponentTypeName",
                    TypeCode.String,
                    false,
                     context.VersionResource.GetString("AdoNetDestinationTypeName"),
                    string.Empty,
                    string.Empty,
                    string.Empty,
                    false,
                    SsisCustomPropertyExpressionType.None,
                    context);

                // This property is only emitted for Ssis2008R2 and later; for Ssis2008 the node's
                // fast-load flag is used only by ToComponentSource above.
                if (context.SsisVersion >= SsisVersion.Ssis2008R2)
                {
                    ComponentTranslator.AddPropertyNode(
                        component,
                        "UseBulkInsertWhenPossible",
                        TypeCode.Boolean,
                        false,
                        node.UseFastLoadIfAvailable,
                        "Specifies whether to use the SqlBulkCopy interface to improve the performance of bulk insert operations. Only certain providers support this interface.",
                        string.Empty,
                        string.Empty,
                        false,
                        SsisCustomPropertyExpressionType.Notify,
                        context);
                }

                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "IDbConnection", "Managed connection manager", component, context));

                // External metadata is marked as used because every input column added later
                // points at an external column.
                Input input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                input.ExternalMetadataColumns.IsUsed = bool.TrueString;
                // Set before ProcessErrorHandling runs at the end of this method.
                input.ErrorRowDisposition = SsisRowDisposition.FailComponent;

                // The error output is created from node.ErrorPath, linked to the input, and then
                // given the default error output columns.
                Output errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, component, context, true, 1, input);
                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

                // External and input columns are filled in before the input and error output are
                // added to the component.
                ProcessInputsAndOutputs(node, context, component, destination, input);

                component.inputs.Add(input);
                component.outputs.Add(errorOutput);

                // Runs last, after the input and error output exist on the component.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
            finally
            {
                // Ends the log event whether translation returned or threw.
                logEvent?.LogEnd();
            }
        }

        /// <summary>
        /// Registers external columns first and mapped input columns second. Pairs that
        /// ProcessMappedColumns returns without an external column add nothing.
        /// </summary>
        private static void ProcessInputsAndOutputs(AstAdoNetDestinationNode node, Context context, Component component, ComponentInputConfiguration destination, Input input)
        {
            // Trackers holding the last non-zero precision, scale and length seen so far, used by
            // the fill-in further down.
            int length = 0;
            int precision = 0;
            int scale = 0;
            // The columns are keyed by external column name for the read-only lookup later;
            // ToDictionary throws if two columns share a name.
            Dictionary<string, ExternalColumnInfo> externalColumns = Utility.GetExternalColumns(component, node.Connection, destination.ResolvedSql, null, context).ToDictionary(extcol => extcol.ExternalColumnNode.Name);
            // Built over node.Columns, the explicit mappings, and used both to create external
            // columns and to pair upstream columns with them.
            MappedColumnManager<AstDataflowColumnMappingNode> mappedColumnManager = new MappedColumnManager<AstDataflowColumnMappingNode>(node, input, false, false, node.Columns, context);
            // Create external metadata columns
            foreach (ExternalColumnInfo extColumn in externalColumns.Values)
            {
                // The changes below are made on this node and on extColumn before
                // CreateExternalColumn, so the registered column carries the adjusted type and
                // sizes.
                AstDataflowExternalColumnNode externalMetadataColumn = extColumn.ExternalColumnNode;

                // We need special handling for where we're going to convert the data type to Unicode
                switch (extColumn.SsisDataType)
                {
                    // DT_DATE and DT_DBDATE both become DT_DBTIMESTAMP with their sizes unchanged.
                    case SsisDataType.DT_DATE:
                    case SsisDataType.DT_DBDATE:
                        extColumn.SsisDataType = SsisDataType.DT_DBTIMESTAMP;
                        break;

                    // Narrowed to DT_DBTIMESTAMP with scale 0. Before Ssis2012, that zero can
                    // still be replaced by an earlier column's scale in the fill-in below.
                    case SsisDataType.DT_DBTIMESTAMP2:
                        extColumn.SsisDataType = SsisDataType.DT_DBTIMESTAMP;
                        externalMetadataColumn.Scale = 0;
                        break;

                    // Keeps its type, but scale is set to 0.
                    case SsisDataType.DT_DBTIMESTAMPOFFSET:
                        externalMetadataColumn.Scale = 0;
                        break;

                    // Keeps its type, but scale is set to 0.
                    case SsisDataType.DT_DBTIME2:
                        externalMetadataColumn.Scale = 0;
                        break;

                    // Becomes the Unicode DT_WSTR with code page 0; length is left as it was.
                    case SsisDataType.DT_STR:
                        externalMetadataColumn.CodePage = 0;
                        extColumn.SsisDataType = SsisDataType.DT_WSTR;
                        break;

                    // Becomes DT_NTEXT with code page 0.
                    case SsisDataType.DT_TEXT:
                        externalMetadataColumn.CodePage = 0;
                        extColumn.SsisDataType = SsisDataType.DT_NTEXT;
                        break;

                    case SsisDataType.DT_NTEXT:
                        // Only for providers whose name starts with this prefix does DT_NTEXT
                        // become DT_WSTR with the raw length from the column type; other providers
                        // keep DT_NTEXT. The null check comes first because StartsWith on a null
                        // provider would throw.
                        if (node.Connection.Provider != null && node.Connection.Provider.StartsWith("Ingres"))
                        {
                            extColumn.SsisDataType = SsisDataType.DT_WSTR;
                            externalMetadataColumn.Length = extColumn.ColumnTypeSpecification.RawLength;
                        }

                        break;

                    case SsisDataType.DT_IMAGE:
                        // For the same providers, DT_IMAGE becomes DT_BYTES with length
                        // int.MaxValue (2147483647); others keep DT_IMAGE.
                        if (node.Connection.Provider != null && node.Connection.Provider.StartsWith("Ingres"))
                        {
                            extColumn.SsisDataType = SsisDataType.DT_BYTES;
                            externalMetadataColumn.Length = int.MaxValue;
                        }

                        break;

                    // DT_CY becomes DT_NUMERIC with the fixed precision and scale set here.
                    case SsisDataType.DT_CY:
                        extColumn.SsisDataType = SsisDataType.DT_NUMERIC;
                        externalMetadataColumn.Precision = 19;
                        externalMetadataColumn.Scale = 255;
                        break;
                }

                // Runs after the switch, so any column whose DbType is Binary ends up as DT_BYTES
                // with its raw length, whatever the switch chose.
                if (extColumn.ColumnTypeSpecification.DataType == DbType.Binary)
                {
                    extColumn.SsisDataType = SsisDataType.DT_BYTES;
                    externalMetadataColumn.Length = extColumn.ColumnTypeSpecification.RawLength;
                }

                if (context.SsisVersion < SsisVersion.Ssis2012)
                {
                    // Before Ssis2012, a zero precision, scale or length is filled in from the
                    // last earlier column that had a non-zero value. Example: a column of length
                    // 50 followed by one of length 0 gives the second column 50. Zeros on the
                    // first column stay zero because the trackers start at 0.
                    externalMetadataColumn.Precision = externalMetadataColumn.Precision == 0 ? precision : externalMetadataColumn.Precision;
                    externalMetadataColumn.Scale = externalMetadataColumn.Scale == 0 ? scale : externalMetadataColumn.Scale;
                    externalMetadataColumn.Length = externalMetadataColumn.Length == 0 ? length : externalMetadataColumn.Length;
                }

                // The trackers are updated after the fill-in above, so a column only inherits from
                // columns before it. They are updated for every version but only read before
                // Ssis2012.
                precision = externalMetadataColumn.Precision == 0 ? precision : externalMetadataColumn.Precision;
                scale = externalMetadataColumn.Scale == 0 ? scale : externalMetadataColumn.Scale;
                length = externalMetadataColumn.Length == 0 ? length : externalMetadataColumn.Length;

                // externalColumns still holds these same ExternalColumnInfo objects, so the
                // read-only lookup below sees the adjusted columns.
                mappedColumnManager.CreateExternalColumn(context, extColumn);
            }

            // Create mapped input columns
            IEnumerable<OutputColumn> outputColumns = context.DataflowManager.GetAvailableOutputColumns(input);
            foreach (ProcessedMapping<OutputColumn, AstDataflowColumnMappingNode> mapping in mappedColumnManager.ProcessMappedColumns(outputColumns).Where(mapping => mapping.ExternalMetadataColumn != null))
            {
                // An auto-mapped pair (no explicit mapping) whose database column is read-only
                // gets a warning and no input column. An explicit mapping to such a column is kept
                // without a warning.
                if (mapping.Mapping == null && externalColumns.TryGetValue(mapping.ExternalMetadataColumn.Name, out ExternalColumnInfo mappedExtColumn) && mappedExtColumn.ColumnTypeSpecification.IsReadOnly)
                {
                    string readOnlycolumnWarning = string.Format(CultureInfo.InvariantCulture, "Column {0} is set to read only in the database - possibly an Identity or Calculated column. Could not auto-map.", mappedExtColumn.ExternalColumnNode.Name);
                    context.RunnableContext.ValidationReporter.Report(node, string.Empty, Severity.Warning, ValidationCode.ColumnIsReadOnly, readOnlycolumnWarning, "Remove the column from the data flow or add an explict source to target column mapping to remove this warning.");

                    continue;
                }

                // Ssis2012 and later reference the external column by RefId, earlier versions by
                // its numeric ID in invariant form.
                input.inputColumns.Add(ComponentTranslator.CreateReadOnlyInputColumn(input, string.Empty, mapping.Column.LineageId, context.SsisVersion >= SsisVersion.Ssis2012 ? mapping.ExternalMetadataColumn.RefId : mapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), context));
            }
        }
    }
}
