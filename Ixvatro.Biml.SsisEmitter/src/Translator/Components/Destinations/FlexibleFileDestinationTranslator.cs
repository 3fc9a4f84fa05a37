/*
 * Turns a Biml flexible file destination node into an SSIS component hosted by
 * Microsoft.ManagedComponentHost that writes to cloud file storage. The untyped Translate entry
 * point checks the node type and delegates to the typed overload. That overload checks the license
 * flag and the SSIS version, then writes a fixed description and the folder, file and file-format
 * properties. It then adds the connection and builds the input with read-only columns mapped
 * through MappedColumnManager. GetExternalColumns provides placeholder external columns, one per
 * mapping, which must exist before the mappings are processed.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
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
	/// This class can be used to convert a Biml FlexibleFileDestinationTranslator transformation node to a BidsFlexibleFileDestinationTranslator SSIS component.
    /// </summary>
    internal static class FlexibleFileDestinationTranslator
    {
        /// <summary>
        /// Bound by the attribute to AstFlexibleFileDestinationNode; a node of any other type
        /// returns null.
        /// </summary>
        [AstToSsisTranslator(typeof(AstFlexibleFileDestinationNode))]
        public static AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstFlexibleFileDestinationNode transformation)
            {
                return Translate(transformation, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Follows a fixed sequence: license and version guards, then component flags and
        /// properties, then connection, then the input and its columns, and finally error handling.
        /// The log event is ended in the finally block whether translation succeeds or throws.
        /// </summary>
        public static Component Translate(AstFlexibleFileDestinationNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                //Logging source/dest in case the dataflow fails
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Component", "AstFlexibleFileDestinationNode", node.ScopedName);

                // Checked first, so the license error takes precedence over the SSIS version
                // error.
                if (!(LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents))
                {
                    throw new UnlicensedFeatureAccessException("FlexibleFileDestination", "Use CustomComponent syntax or acquire an upgraded license key.");
                }

                // Targets earlier than SSIS 2014 throw, reporting the requested version alongside
                // SSIS 2014.
                if (context.SsisVersion < SsisVersion.Ssis2014)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2014);
                }

                Component component = ComponentTranslator.CreateComponent(parentItem, node, "FlexibleFileDestination", context);
                component.ComponentClassId = "Microsoft.ManagedComponentHost";
                // Stored as the bool's string form, "True" or "False".
                component.ValidateExternalMetadata = node.ValidateExternalMetadata.ToString();
                component.UsesDispositions = false;

                component.Description = "Loads data into a file on various supported storage services, such as Azure Blob Storage and Azure Data Lake Storage Gen2. The supported file formats are: Text, Avro, Orc, and Parquet.";
               
                // ConnectionManagerType is always written as 0, regardless of the node.
                ComponentTranslator.AddPropertyNode(component, "ConnectionManagerType", TypeCode.Int32, false, 0, "Connection manager type", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                // FolderPath and FileName take the Notify expression type, as do
                // FirstRowAsColumnNames and SkipLineCount below; the remaining properties use
                // None.
                ComponentTranslator.AddPropertyNode(component, "FolderPath", TypeCode.String, false, node.FolderPath, "Folder Path", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "FileName", TypeCode.String, false, node.File, "File Name", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);

                // When the node has no file format, a new default format node parented to this
                // node is used, so every format property below is still emitted with that node's
                // default values.
                AstDataflowCloudComponentFileFormatNode fileFormat = node.FileFormat ?? new AstDataflowCloudComponentFileFormatNode(node);
                
                // The file type and compression codec are written as their integer enum values;
                // compression level is passed without a cast.
                ComponentTranslator.AddPropertyNode(component, "FileFormat", TypeCode.Int32, false, (int)fileFormat.FileType, "File Format", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "ColumnDelimiter", TypeCode.String, false, fileFormat.ColumnDelimiter, "The character used to delimit columns in a file", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "FirstRowAsColumnNames", TypeCode.Boolean, false, fileFormat.FirstRowAsHeader, "Column names in the first data row", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                // All format properties are emitted regardless of file type or of whether
                // compression is enabled.
                ComponentTranslator.AddPropertyNode(component, "CompressFile", TypeCode.Boolean, false, fileFormat.UseCompression, "Compress File", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "CompressionType", TypeCode.Int32, false, (int)fileFormat.CompressionCodec, "Compress Type", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "CompressionLevel", TypeCode.Int32, false, fileFormat.CompressionLevel, "Compress Level", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "RowDelimiter", TypeCode.String, false, fileFormat.RowDelimiter, "The character used to separate rows in a file", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "EscapeChar", TypeCode.String, false, fileFormat.EscapeChar, "The special character used to escape a column delimiter in the content of input file", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                // QuoteChar is the only format value coalesced here; a null quote character
                // becomes an empty string, while other null values are passed through as they are.
                ComponentTranslator.AddPropertyNode(component, "QuoteChar", TypeCode.String, false, fileFormat.QuoteChar ?? string.Empty, "The character used to quote a string value", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "NullValue", TypeCode.String, false, fileFormat.NullValue, "One or more characters used to represent a null value", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "EncodingName", TypeCode.String, false, fileFormat.Encoding, "Specify the encoding name", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);
                ComponentTranslator.AddPropertyNode(component, "SkipLineCount", TypeCode.Int32, false, fileFormat.SkipLineCount, "Indicates the number of non-empty rows to skip when reading data from input files", string. Empty, string.Empty, false, SsisCustomPropertyExpressionType.Notify, context);
                ComponentTranslator.AddPropertyNode(component, "TreatEmptyAsNull", TypeCode.Boolean, false, fileFormat.TreatEmptyAsNull, "Specifies whether to treat null or empty string as a null value when reading data from an input file", string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                // Fixed type name written as the last custom property.
                ComponentTranslator.AddPropertyNode(component, "UserComponentTypeName", TypeCode.String, false, "ExtFileDest", string.Empty, string.Empty, string.Empty, false, SsisCustomPropertyExpressionType.None, context);

                // The connection is added under the name "ConnectionManager" before the input is
                // built.
                component.connections.Add(ComponentTranslator.CreateConnection(node.Connection, "ConnectionManager", "Connection Manager name", component, context));

                // The input is created with an empty name, and its external metadata collection is
                // flagged as used with the string "True".
                Input input = ComponentTranslator.TranslateInput(node.InputPath, component, string.Empty, context);
                input.ExternalMetadataColumns.IsUsed = true.ToString();

                // Upstream columns visible to this input are fetched before the mappings are
                // processed.
                IEnumerable<OutputColumn> upstreamColumns = context.DataflowManager.GetAvailableOutputColumns(input);

                // Both flags are false; the node's column mappings decide which upstream columns
                // are matched.
                var mappedColumnManager = new MappedColumnManager<AstDataflowColumnMappingNode>(
                    node,
                    input,
                    false,
                    false,
                    node.Columns, context);

                // Materialized once with ToArray so that CreateExternalColumns receives a single
                // stable set of node instances.
                var externalColumns = GetExternalColumns(node.Columns, component).ToArray();

                mappedColumnManager.CreateExternalColumns(context, externalColumns);

                // Each processed mapping links an upstream column to an external metadata column
                // when a match exists.
                foreach (var mapping in
                    mappedColumnManager.ProcessMappedColumns(upstreamColumns))
                {
                    // Mappings with no external metadata column produce no input column. From SSIS
                    // 2012 on, the external column is referenced by RefId, and otherwise by its ID
                    // in invariant-culture text.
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

                // The input joins the component only after all of its columns are added.
                component.inputs.Add(input);

                // Error handling is applied last, once the input exists on the component.
                ComponentTranslator.ProcessErrorHandling(node.ErrorHandling, component, context);

                return component;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// Yields one placeholder per mapping that carries only the mapping's name. Each
        /// placeholder is DT_WSTR with length 100, code page 1252, and precision and scale of 0.
        /// With no mappings it yields nothing, so no external columns are created.
        /// </summary>
        private static IEnumerable<AstDataflowExternalColumnNode> GetExternalColumns(VulcanCollection<AstDataflowColumnMappingNode> columns, IFrameworkItem parentItem)
        {
            // Mere existance of these columns is the only use case, we don't need actual data, just the column
            foreach (var incolumn in columns)
            {
                // Each enumeration builds new nodes parented to the component, so enumerating
                // twice would give distinct objects; the caller avoids this with ToArray.
                yield return
                    new AstDataflowExternalColumnNode(parentItem)
                    {
                        Name = incolumn.Name,
                        Precision = 0,
                        Scale = 0,
                        Length = 100,
                        SsisDataTypeOverride = SsisDataType.DT_WSTR,
                        CodePage = 1252
                    };
            }
        }
    }
}
