/*
 * Translates a Biml OLE DB destination node into a DTSX component. The generic Translate entry
 * point is registered for AstOleDbDestinationNode and casts before delegating. The typed Translate
 * resolves the target table or command, fills in the component properties and connection, and
 * builds the input and the error output. ProcessInputColumns then pairs each upstream column with
 * a destination column and records both ids on a read-only input column. GetFastLoadOptions builds
 * the text of the FastLoadOptions property from the node's flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{
    /// <summary>
    /// Emits the SSIS OLE DB destination component (also the base of the Excel destination): its
    /// properties, connection, input mapped onto the destination's columns and error output.
    /// </summary>
    internal static class OleDbDestinationTranslator
    {
        [AstToSsisTranslator(typeof(AstOleDbDestinationNode))]
        public static Model.AstNode Translate(Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            // Any other node type yields null instead of a component.
            if (node is AstOleDbDestinationNode destinationNode)
            {
                return Translate(destinationNode, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// The component is created, then its properties and connection are added, then the input
        /// columns are mapped, and only then are the input and error output attached and error
        /// handling applied.
        /// </summary>
        public static Component Translate(AstOleDbDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            using (LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", new[] { node.GetType().Name, node.ScopedName }))
            {
                // The component is created first because the properties, the connection, the input
                // and the outputs all attach to it.
                var component = ComponentTranslator.CreateComponent(parentItem, node, "OleDbDestination", context);

                // A DefaultCodePage of 0 means unset and falls back to the machine's ANSI code page.
                var defaultCodePage = node.DefaultCodePage == 0 ? Encoding.Default.CodePage : node.DefaultCodePage;

                // The resolved destination supplies OpenRowset, OpenRowsetVariable, SqlCommand and
                // AccessMode below, and its ResolvedSql later drives the external column lookup.
                var destination = TaskResourceTranslator.ToComponentSource(context, node.ExternalTableOutput, node.UseFastLoadIfAvailable, false, component);

                component.AddPropertyNode("CommandTimeout", TypeCode.Int32, false, node.CommandTimeout,
                    "The number of seconds before a command times out.  A value of 0 indicates an infinite time-out.", context: context);
                component.AddPropertyNode("OpenRowset", TypeCode.String, false, destination.OpenRowset,
                    "Specifies the name of the database object used to open a rowset.", context: context);
                component.AddPropertyNode("OpenRowsetVariable", TypeCode.String, false, destination.OpenRowsetVariable,
                    "Specifies the variable that contains the name of the database object used to open a rowset.", context: context);
                component.AddPropertyNode("SqlCommand", TypeCode.String, false, destination.SqlCommand,
                    "The SQL command to be executed.", context: context);
                // Uses the resolved value, so an unset code page is written as the machine's ANSI
                // code page rather than 0.
                component.AddPropertyNode("DefaultCodePage", TypeCode.Int32, false, defaultCodePage,
                    "Specifies the column code page to use when code page information is unavailable from the data source.", context: context);
                component.AddPropertyNode("AlwaysUseDefaultCodePage", TypeCode.Boolean, false, node.AlwaysUseDefaultCodePage,
                    "Forces the use of the DefaultCodePage property value when describing character data.", context: context);
                component.AddPropertyNode("AccessMode", TypeCode.Int32, false, destination.AccessMode,
                    "Specifies the mode used to access the database.", "AccessMode", context: context);
                component.AddPropertyNode("FastLoadKeepIdentity", TypeCode.Boolean, false, node.KeepIdentity,
                    "Indicates whether the values supplied for identity columns will be copied to the destination. If false, values for identity columns will be auto-generated at the destination. Applies only if fast load is turned on.", context: context);
                component.AddPropertyNode("FastLoadKeepNulls", TypeCode.Boolean, false, node.KeepNulls,
                    "Indicates whether the columns containing null will have null inserted in the destination. If false, columns containing null will have their default values inserted at the destination. Applies only if fast load is turned on.", context: context);
                component.AddPropertyNode("FastLoadOptions", TypeCode.String, false, GetFastLoadOptions(node),
                    "Specifies options to be used with fast load.  Applies only if fast load is turned on.", context: context);
                component.AddPropertyNode("FastLoadMaxInsertCommitSize", TypeCode.Int32, false, node.MaximumInsertCommitSize,
                    "Specifies when commits are issued during data insertion.  A value of 0 specifies that one commit will be issued at the end of data insertion.  Applies only if fast load is turned on.", context: context);

                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "OleDbConnection",
                    "The OLE DB runtime connection used to access the database.", component, context));

                // The input is built from the node's incoming path.
                var input = ComponentTranslator.TranslateInput(node.InputPath, component, "Insert", context);
                // IsUsed is a string property, set here to "True".
                input.ExternalMetadataColumns.IsUsed = bool.TrueString;
                // Row errors on the input fail the component; truncation handling is left unused.
                input.ErrorRowDisposition = SsisRowDisposition.FailComponent;
                input.TruncationRowDisposition = SsisRowDisposition.NotUsed;

                // The error output is built before the input columns exist; its columns are added
                // only after ProcessInputColumns.
                var errorOutput = ComponentTranslator.TranslateOutput(node.ErrorPath, component, context, true, 1, input);

                ProcessInputColumns(node, context, component, destination, input);

                ComponentTranslator.AddDefaultErrorOutputColumns(node, node.ErrorPath, errorOutput, context);

                // The input and error output join the component only after their columns are
                // complete.
                component.inputs.Add(input);
                component.outputs.Add(errorOutput);

                // Runs after the input and error output are in the component's collections.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
        }

        /// <summary>
        /// The fast load hints, comma separated, for example "TABLOCK,CHECK_CONSTRAINTS,ROWS_PER_BATCH = 5000".
        /// </summary>
        private static string GetFastLoadOptions(AstOleDbDestinationNode node)
        {
            // Example: TableLock true, CheckConstraints false and BatchSize 0 give "TABLOCK"; with
            // every option off the result is an empty string.
            var options = new List<string>();
            if (node.TableLock)
            {
                options.Add("TABLOCK");
            }

            if (node.CheckConstraints)
            {
                options.Add("CHECK_CONSTRAINTS");
            }

            // A BatchSize of zero or less adds no ROWS_PER_BATCH entry.
            if (node.BatchSize > 0)
            {
                options.Add(string.Format(CultureInfo.InvariantCulture, "ROWS_PER_BATCH = {0}", node.BatchSize));
            }

            return string.Join(",", options);
        }

        /// <summary>
        /// The destination's columns become the input's external metadata columns, and every upstream
        /// column that maps onto one (by mapping or by name) becomes a read-only input column.
        /// </summary>
        private static void ProcessInputColumns(AstOleDbDestinationNode node, Context context, Component component, ComponentInputConfiguration destination, Input input)
        {
            // The destination's columns come from the connection and the resolved SQL or table.
            var externalColumns = Utility.GetExternalColumns(component, node.Connection, destination.ResolvedSql, null, context);
            // Only upstream columns that reach this input can be mapped.
            var availableOutputColumns = context.DataflowManager.GetAvailableOutputColumns(input);

            var columnHelper = new MappedColumnManager<AstDataflowColumnMappingNode>(node, input, false, false, node.Columns, context);
            // Turns the destination's columns into the input's external metadata columns before
            // any mapping, so matches have targets to point at.
            columnHelper.CreateExternalColumns(context, externalColumns);

            foreach (var processedMapping in columnHelper.ProcessMappedColumns(availableOutputColumns))
            {
                if (processedMapping.ExternalMetadataColumn == null)
                {
                    // A column mapped explicitly onto a destination column that does not exist is an
                    // error; an unmapped upstream column without a namesake is simply not inserted.
                    if (processedMapping.Mapping != null && externalColumns.Count > 0)
                    {
                        // With an empty external column list, for example when no metadata came
                        // back, no error is raised and the column is skipped.
                        ComponentTranslator.AddExternalColumnNotFoundError(context, node, processedMapping.Mapping, "TargetColumn", false);
                    }

                    continue;
                }

                // The empty name means no alias, so the column's RefId falls back to the upstream
                // name in its lineage id. The ref-id formats store the external column's ref id,
                // and the numeric-id formats store its ID as text, for example "7".
                input.inputColumns.Add(ComponentTranslator.CreateReadOnlyInputColumn(input, string.Empty, processedMapping.Column.LineageId,
                    context.SsisVersion >= ModelIteration.Denali
                        ? processedMapping.ExternalMetadataColumn.RefId
                        : processedMapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture), context));
            }
        }
    }
}
