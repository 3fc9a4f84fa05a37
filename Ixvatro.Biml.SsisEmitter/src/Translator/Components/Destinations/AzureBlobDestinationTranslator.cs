/*
 * Turns a Biml Azure Blob destination node into an SSIS component hosted by
 * Microsoft.ManagedComponentHost. The untyped Translate entry point filters by node type and hands
 * off to the typed overload. That overload checks the license flag and the target SSIS version,
 * then sets the component flags and writes the blob location, compression and format properties.
 * It then attaches the Azure Storage connection and builds the single input. GetExternalColumns
 * supplies placeholder external columns so that MappedColumnManager can pair upstream columns with
 * external metadata before read-only input columns are created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{ 
	/// <summary>
	/// This class can be used to convert a Biml AzureBlobDestinationTranslator transformation node to a BidsAzureBlobDestinationTranslator SSIS component.
    /// </summary>
    internal static class AzureBlobDestinationTranslator
    {
        /// <summary>
        /// The attribute ties this entry point to AstAzureBlobDestinationNode; any other node type
        /// yields null rather than an exception.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAzureBlobDestinationNode))]
        public static AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstAzureBlobDestinationNode transformation)
            {
                return Translate(transformation, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Builds the component in a fixed order: properties, connection, input and columns, then
        /// error handling. The input is only added to the component once all of its columns exist.
        /// A failed license or version check throws before any component is created, and the
        /// finally block still closes the log event.
        /// </summary>
        public static Component Translate(AstAzureBlobDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                //Logging source/dest in case the dataflow fails
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstAzureBlobDestinationNode", node.ScopedName);

                // The license check comes before the version check, so an unlicensed caller gets
                // the license error even when targeting an older SSIS version.
                if (!(LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents))
                {
                    throw new UnlicensedFeatureAccessException("AzureBlobDestination", "Use CustomComponent syntax or acquire an upgraded license key.");
                }

                // Any target below SSIS 2014 is rejected, for example SSIS 2012 raises
                // IncompatibleSsisVersionException naming both versions.
                if (context.SsisVersion < SsisVersion.Ssis2014)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2014);
                }

                Component component = ComponentTranslator.CreateComponent(parentItem, node, "Azure Blob Destination", context);
                component.ComponentClassId = "Microsoft.ManagedComponentHost";
                // bool.ToString gives "True" or "False", which is the string form stored on the
                // component.
                component.ValidateExternalMetadata = node.ValidateExternalMetadata.ToString();
                component.UsesDispositions = false;

                // Only the two location properties use the Notify expression type; every other
                // custom property here uses None.
                ComponentTranslator.AddPropertyNode(component, "Blob Container", TypeCode.String, false, node.BlobContainer, "The name of blob container", String.Empty, String.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "Blob Name", TypeCode.String, false, node.Blob, "The full name of blob", String.Empty, String.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                ComponentTranslator.AddPropertyNode(component, "Compress File", TypeCode.Boolean, false, node.CompressFile, "Compress File", String.Empty, String.Empty, false, SsisCustomPropertyExpressionType.None, context);

                // The node's compression values are written only when CompressFile is true and a
                // Compression node exists. Otherwise both properties are written as 0, so a
                // CompressFile of true with no Compression node still emits zeros.
                if (node.CompressFile && node.Compression != null)
                {
                    ComponentTranslator.AddPropertyNode(component, "Compression Type", TypeCode.Int32, false, (int)node.Compression.CompressionType, "The compression type", "Microsoft.SqlServer.IntegrationService.CloudComponents.Utilities.AzCompressionTypeEnumStringConverter", String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    ComponentTranslator.AddPropertyNode(component, "Compression Level", TypeCode.Int32, false, (int)node.Compression.CompressionLevel, "The compression level", "Microsoft.SqlServer.IntegrationService.CloudComponents.Utilities.AzCompressionLevelEnumStringConverter", String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                }
                else
                {
                    ComponentTranslator.AddPropertyNode(component, "Compression Type", TypeCode.Int32, false, 0, "The compression type", "Microsoft.SqlServer.IntegrationService.CloudComponents.Utilities.AzCompressionTypeEnumStringConverter", String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    ComponentTranslator.AddPropertyNode(component, "Compression Level", TypeCode.Int32, false, 0, "The compression level", "Microsoft.SqlServer.IntegrationService.CloudComponents.Utilities.AzCompressionLevelEnumStringConverter", String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                }

                // Delimited text writes format 0 with the node's delimiter and header flag, and
                // Avro writes format 2 with a fixed "," delimiter and true. Any other format type
                // adds none of these three properties.
                if (node.Format is AstAdfDelimitedTextFormatNode textFormatNode)
                {
                    ComponentTranslator.AddPropertyNode(component, "Blob Format", TypeCode.Int32, false, 0, "The format of blob file", "Microsoft.SqlServer.IntegrationService.CloudComponents.Utilities.AzBlobFormatEnumStringConverter", String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    ComponentTranslator.AddPropertyNode(component, "Column Delimiter", TypeCode.String, false, textFormatNode.ColumnDelimiter, "The character used to delimit columns in text file", String.Empty, String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    ComponentTranslator.AddPropertyNode(component, "First Row as Column Names", TypeCode.Boolean, false, textFormatNode.FirstRowAsHeader, "Column names in the first data row", String.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                }
                else if (node.Format is AstAdfAvroFormatNode avroFormatNode)
                {
                    ComponentTranslator.AddPropertyNode(component, "Blob Format", TypeCode.Int32, false, 2, "The format of blob file", "Microsoft.SqlServer.IntegrationService.CloudComponents.Utilities.AzBlobFormatEnumStringConverter", String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    ComponentTranslator.AddPropertyNode(component, "Column Delimiter", TypeCode.String, false, ",", "The character used to delimit columns in text file", String.Empty, String.Empty, false, SsisCustomPropertyExpressionType.None, context);
                    ComponentTranslator.AddPropertyNode(component, "First Row as Column Names", TypeCode.Boolean, false, true, "Column names in the first data row", String.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                }

                // Fixed type name that is written after the format-specific properties.
                ComponentTranslator.AddPropertyNode(component, "UserComponentTypeName", TypeCode.String, false, "AzBlobDest", String.Empty, String.Empty, String.Empty, false, SsisCustomPropertyExpressionType.None, context);

                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "Azure Storage", "Connection Manager for Azure Storage", component, context));

                // The input is translated from the node's input path with an empty name, and its
                // external metadata collection is marked as used with the string "True".
                Input input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                input.ExternalMetadataColumns.IsUsed = true.ToString();

                // Upstream columns are read for this input before mapping, so they reflect
                // whatever the dataflow manager exposes to the input path at this point.
                IEnumerable<OutputColumn> upstreamColumns = context.DataflowManager.GetAvailableOutputColumns(input);

                // Both flags are passed as false, and the node's column mappings drive which
                // upstream columns are matched.
                var mappedColumnManager = new MappedColumnManager<AstDataflowColumnMappingNode>(
                    node,
                    input,
                    false,
                    false,
                    node.Columns, context);

                // ToArray materializes the lazy iterator once, so the external column nodes handed
                // to CreateExternalColumns are one fixed set of instances.
                var externalColumns = GetExternalColumns(node.Columns, component).ToArray();

                mappedColumnManager.CreateExternalColumns(context, externalColumns);

                // Each processed mapping pairs an upstream column with an external metadata
                // column, where one was found.
                foreach (var mapping in
                    mappedColumnManager.ProcessMappedColumns(upstreamColumns))
                {
                    // Mappings without an external metadata column get no input column. For SSIS
                    // 2012 and later the external column is referenced by RefId, otherwise by its
                    // numeric ID formatted with the invariant culture.
                    if (mapping.ExternalMetadataColumn != null)
                    {
                        //Create an input column (from the lineage ID) for every Output Column
                        InputColumn inputColumn = 
                            ComponentTranslator.CreateReadOnlyInputColumn(
                                input,
                                name: string.Empty,
                                externalMetadataColumnId:
                                context.SsisVersion >= SsisVersion.Ssis2012
                                ? mapping.ExternalMetadataColumn.RefId
                                : mapping.ExternalMetadataColumn.ID.ToString(CultureInfo.InvariantCulture),
                                lineageId: mapping.Column.LineageId,
                                context: context);

                        input.inputColumns.Add(inputColumn);
                    }
                }

                // The input is attached only after its columns are populated.
                component.inputs.Add(input);

                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Yields one external column per mapping, copying only the mapping's name. Every column
        /// gets DT_WSTR, length 255, code page 1252, and precision and scale of 0. An empty mapping
        /// collection yields nothing, so no external columns are created.
        /// </summary>
        private static IEnumerable<AstDataflowExternalColumnNode> GetExternalColumns(VulcanCollection<AstDataflowColumnMappingNode> columns, IFrameworkItem parentItem)
        {
            // Mere existance of these columns is the only use case, we don't need actual data, just the column
            foreach (var incolumn in columns)
            {
                // Because this is an iterator, each enumeration constructs fresh nodes parented to
                // the component, which is why the caller copies the result to an array.
                yield return
                    new AstDataflowExternalColumnNode(parentItem)
                    {
                        Name = incolumn.Name,
                        Precision = 0,
                        Scale = 0,
                        Length = 255,
                        SsisDataTypeOverride = SsisDataType.DT_WSTR,
                        CodePage = 1252
                    };
            }
        }
    }
}
