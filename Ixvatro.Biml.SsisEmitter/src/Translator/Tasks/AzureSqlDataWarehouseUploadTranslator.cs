/*
 * Turns an Azure SQL Data Warehouse upload task node into an SSIS executable whose object data is
 * a `CopyToDwTask` XML element. `Translate` checks the license and the node type, then hands off
 * to `TranslateAzureSqlDataWarehouseUploadTask`. That method builds the base executable through
 * `ExecutableTranslator` and copies the node's connections, blob, file and table settings into
 * attributes. Column mappings become parallel newline-terminated lists. The SQL attribute holds
 * either the node's own SQL or a script template from `GenerateSqlString`, and two helpers map the
 * compression enums to attribute text.
 */
using System.Text;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    /// <summary>
    /// Stateless holder for the translator entry point and its helpers; nothing is shared between
    /// calls.
    /// </summary>
    static class AzureSqlDataWarehouseUploadTranslator
    {
        /// <summary>
        /// The attribute links this method to the upload task node type, yet the body still tests
        /// the type itself and returns null for any other node.
        /// </summary>
        [AstToSsisTranslator(typeof(AstAzureSqlDataWarehouseUploadTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            // The license check comes before the type test, so an unlicensed run throws for any
            // node routed here, whatever its type.
            if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
            {
                throw new UnlicensedFeatureAccessException("AzureSqlDataWarehouseUpload", "Use CustomTask syntax or acquire an upgraded license key.");
            }
            if (node is AstAzureSqlDataWarehouseUploadTaskNode t)
            {
                return TranslateAzureSqlDataWarehouseUploadTask(t, parentItem, context);
            }
            return null;
        }

        /// <summary>
        /// Assembles the task in order: base executable, then the `CopyToDwTask` attributes, column
        /// lists and SQL, then the object data.
        /// </summary>
        static IExecutable TranslateAzureSqlDataWarehouseUploadTask(AstAzureSqlDataWarehouseUploadTaskNode node, IFrameworkItem parentItem, Context context)
        {
            // `e` is declared outside the try block so that the finally block can end the log
            // event.
            LogEvent e = null;
            try
            {
                e = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", nameof(AstAzureSqlDataWarehouseUploadTaskNode), node.ScopedName);
                var task = ExecutableTranslator.TranslateTaskNode(node, "DwUploadTask", "Azure SQL DW Upload Task; (C) Microsoft Corporation; All Rights Reserved", parentItem, context);
                task.ExecutableType = "DwUploadTask"; //This must be modified after the Executable has been created
                // Set object data
                var data = new XElement("CopyToDwTask");
                // The connection attributes store what `Utility.LookupConnection` resolves for
                // each connection name in this context and parent, not the names themselves.
                data.Add(new XAttribute("BlobConnectionId", Utility.LookupConnection(context, parentItem, node.StorageConnection.Name)));
                data.Add(new XAttribute("DwConnectionId", Utility.LookupConnection(context, parentItem, node.DataWarehouseConnection.Name)));
                data.Add(new XAttribute("BlobContainer", node.BlobContainer));

                // A blank or whitespace-only directory omits the attribute; otherwise a trailing
                // slash is ensured, so "exports" becomes "exports/" and "exports/" stays as it is.
                if (!string.IsNullOrWhiteSpace(node.BlobDirectory))
                {
                    data.Add(new XAttribute("BlobDirectory", node.BlobDirectory.EndsWith("/") ? node.BlobDirectory : node.BlobDirectory + "/"));
                }

                data.Add(new XAttribute("LocalDirectory", node.LocalDirectory));
                // Boolean attributes are written by `XAttribute` in XML form, as "true" or
                // "false".
                data.Add(new XAttribute("Recursively", node.IsRecursive));
                data.Add(new XAttribute("FileName", node.FileFilter));
                data.Add(new XAttribute("RowDelimiterType", node.RowDelimiter));
                data.Add(new XAttribute("ColumnDelimiter", node.ColumnDelimiter));
                data.Add(new XAttribute("IsFirstRowHeader", node.FirstRowAsHeader));
                data.Add(new XAttribute("RetainFiles", node.RetainFiles));
                data.Add(new XAttribute("CompressionType", CompressionTypeString(node.CompressionType)));
                data.Add(new XAttribute("CompressionLevel", CompressionLevelString(node.CompressionLevel)));
                // The table name comes from the resource's `Table.Name` for a table resource and
                // straight from `Table` for an unmanaged one; if the node's table is neither, no
                // `TableName` attribute is written.
                if (node.Table is AstTableResourceNode node1)
                {
                    data.Add(new XAttribute("TableName", node1.Table.Name));
                }
                if (node.Table is AstUnmanagedTableResourceNode unmanagedTableResourceNode)
                {
                    data.Add(new XAttribute("TableName", unmanagedTableResourceNode.Table));
                }
                // Only `RoundRobin` gives ROUND_ROBIN; every other distribution value is written
                // as HASH and also adds `HashColumnName`.
                if (node.TableDistribution == AzureSqlDataWarehouseUploadTableDistribution.RoundRobin)
                {
                    data.Add(new XAttribute("TableDistribution", "ROUND_ROBIN"));
                }
                else
                {
                    data.Add(new XAttribute("TableDistribution", "HASH"));
                    data.Add(new XAttribute("HashColumnName", node.HashColumn));
                }
                // `IsNewTable` picks Create or Insert here, and below it also decides the
                // destination column metadata and the shape of the generated SQL.
                data.Add(new XAttribute("OperationType", node.IsNewTable ? "Create" : "Insert"));
                // Add all column data
                var sourceColumns = new StringBuilder();
                var sourceColumnTypes = new StringBuilder();
                var sourceColumnWidths = new StringBuilder();
                var sourceColumnPrecisions = new StringBuilder();
                var sourceColumnScales = new StringBuilder();
                var destinationColumns = new StringBuilder();
                var destinationColumnTypes = new StringBuilder();
                var destinationColumnWidths = new StringBuilder();
                var destinationColumnPrecisions = new StringBuilder();
                var destinationColumnScales = new StringBuilder();
                var destinationIndexes = new StringBuilder();
                var currentIndex = 0;
                foreach (var column in node.ColumnMappings)
                {
                    sourceColumns.Append(column.SourceColumn + "\n");
                    // Source types are written as the name of the OLE DB type that
                    // `DataTypeConversion` maps them to.
                    sourceColumnTypes.Append(DataTypeConversion.ToOleDbType(column.SourceDataType).ToString() + "\n");
                    sourceColumnWidths.Append(column.SourceLength.ToString() + "\n");
                    sourceColumnPrecisions.Append(column.SourcePrecision.ToString() + "\n");
                    sourceColumnScales.Append(column.SourceScale.ToString() + "\n");
                    destinationColumns.Append(column.TargetColumn + "\n");
                    // The post-increment makes indexes zero-based and in mapping order.
                    destinationIndexes.Append(currentIndex++.ToString() + "\n");
                    // For a new table the destination metadata is fixed at VarChar, width 30,
                    // precision 0 and scale 0 for every column, whatever the mapping's target
                    // settings are.
                    if (node.IsNewTable)
                    {
                        destinationColumnTypes.Append("VarChar\n");
                        destinationColumnWidths.Append("30\n");
                        destinationColumnPrecisions.Append("0\n");
                        destinationColumnScales.Append("0\n");
                    }
                    else
                    {
                        destinationColumnTypes.Append(DataTypeConversion.ToOleDbType(column.TargetDataType).ToString() + "\n");
                        destinationColumnWidths.Append(column.TargetLength.ToString() + "\n");
                        destinationColumnPrecisions.Append(column.TargetPrecision.ToString() + "\n");
                        destinationColumnScales.Append(column.TargetScale.ToString() + "\n");
                    }
                }
                data.Add(new XAttribute("SourceColumnNames", sourceColumns.ToString()));
                data.Add(new XAttribute("SourceColumnTypes", sourceColumnTypes.ToString()));
                data.Add(new XAttribute("SourceColumnWidths", sourceColumnWidths.ToString()));
                data.Add(new XAttribute("SourceColumnPrecisions", sourceColumnPrecisions.ToString()));
                data.Add(new XAttribute("SourceColumnScales", sourceColumnScales.ToString()));
                data.Add(new XAttribute("DestinationColumnNames", destinationColumns.ToString()));
                data.Add(new XAttribute("DestinationColumnTypes", destinationColumnTypes.ToString()));
                data.Add(new XAttribute("DestinationColumnWidths", destinationColumnWidths.ToString()));
                data.Add(new XAttribute("DestinationColumnPrecisions", destinationColumnPrecisions.ToString()));
                data.Add(new XAttribute("DestinationColumnScales", destinationColumnScales.ToString()));
                data.Add(new XAttribute("MappedDestinationColumnIndex", destinationIndexes.ToString()));
                // Set SQL Query
                if (!string.IsNullOrEmpty(node.SQL))
                {
                    data.Add(new XAttribute("SQL", node.SQL));
                }
                else
                {
                    data.Add(new XAttribute("SQL", GenerateSqlString(node)));
                }
                // Timeout and unlock flag are fixed here and never come from the node.
                data.Add(new XAttribute("SQLTimeout", 0));
                data.Add(new XAttribute("UnlockSQL", false));
                // Final assembly
                task.ObjectData = new UnencodedXml(data);
                return task;
            }
            finally
            {
                // Runs whether building succeeds or throws, so the log event opened above is
                // always closed.
                e.LogEnd();
            }
        }

        /// <summary>
        /// Builds a T-SQL script in which placeholders and quotes are already written as the XML
        /// entities &amp;lt;, &amp;gt; and &amp;quot;. The script creates a credential, an external
        /// data source, a file format and an external table over the source columns, then loads the
        /// target, then drops the external objects.
        /// </summary>
        private static object GenerateSqlString(AstAzureSqlDataWarehouseUploadTaskNode node)
        {
            var sql = new StringBuilder();
            sql.Append("SQL=\"CREATE DATABASE SCOPED CREDENTIAL &quot; &lt; credential_name & gt; &quot; \n" +
                "WITH IDENTITY = '&lt;blob_account_name&gt;',\n" +
                "SECRET = '&lt;blob_account_key&gt;';\n" +
                "CREATE EXTERNAL DATA SOURCE &quot;&lt;external_data_source_name&gt;&quot;\n" +
                "WITH (\n" +
                "    TYPE = HADOOP,\n" +
                "    LOCATION = 'wasbs://&lt;blob_container&gt;@&lt;blob_account_name&gt;.blob.&lt;blob_endpoint_suffix&gt;',\n" +
                "    CREDENTIAL = &quot;&lt;credential_name&gt;&quot;\n" +
                ");\n" +
                "CREATE EXTERNAL FILE FORMAT &quot;&lt;external_file_format_name&gt;&quot;\n" +
                "WITH (\n" +
                "    FORMAT_TYPE = DELIMITEDTEXT,\n" +
                "    FORMAT_OPTIONS (\n" +
                "        FIELD_TERMINATOR = '&lt;column_delimiter&gt;'\n" +
                "    )\n" +
                ");\n" +
                "CREATE EXTERNAL TABLE &quot;&lt;external_table_name&gt;&quot; (\n");
            foreach (var column in node.ColumnMappings)
            {
                // Each external table column is the quoted source name followed by its
                // `SourceDataType` value as text, then a comma.
                sql.Append("&quot;" + column.SourceColumn + "&quot; " +
                    column.SourceDataType.ToString() + ",\n  ");
            }
            sql.Append(") WITH (\n" +
                "    LOCATION = '&lt;blob_directory&gt;',\n" +
                "    DATA_SOURCE = &quot;&lt;external_data_source_name&gt;&quot;,\n" +
                "    FILE_FORMAT = &quot;&lt;external_file_format_name&gt;&quot;\n" +
                ");\n");
            // A new table gets CREATE TABLE with the target column list, and an existing one gets
            // INSERT INTO; both are completed by the SELECT from the external table below.
            if (node.IsNewTable)
            {
                sql.Append("CREATE TABLE &quot;" + node.Table + "&quot;(\n  ");
            }
            else // is existing table
            {
                sql.Append("INSERT INTO &quot;" + node.Table + "&quot;(\n   ");
            }
            foreach (var column in node.ColumnMappings)
            {
                sql.Append("&quot;" + column.TargetColumn + "&quot;,\n  ");
            }
            sql.Append(") ");
            // The distribution written into the generated CREATE TABLE is always ROUND_ROBIN, and
            // the AS joins it to the following SELECT.
            if (node.IsNewTable)
            {
                sql.Append("WITH(\n" +
                "    DISTRIBUTION = ROUND_ROBIN\n" +
                ") AS");
            }
            sql.Append("\nSELECT\n  ");
            // The separator starts empty and becomes a comma after the first column, so with
            // columns A and B the SELECT lists A, then ,B.
            var selectSeparator = "";
            foreach (var column in node.ColumnMappings)
            {
                sql.Append(selectSeparator + "&quot;" + column.SourceColumn + "&quot;\n   ");
                selectSeparator = ",";
            }
            // The external objects are dropped in the reverse of their creation order, and the
            // closing escaped quote ends the string opened by the leading SQL=".
            sql.Append("FROM &quot;&lt;external_table_name&gt;&quot;;\n" +
                "DROP EXTERNAL TABLE &quot;&lt;external_table_name&gt;&quot;;\n" +
                "DROP EXTERNAL FILE FORMAT &quot;&lt;external_file_format_name&gt;&quot;;\n" +
                "DROP EXTERNAL DATA SOURCE &quot;&lt;external_data_source_name&gt;&quot;;\n" +
                "DROP DATABASE SCOPED CREDENTIAL &quot;&lt;credential_name&gt;&quot;;\"");
            return sql.ToString();
        }

        /// <summary>
        /// Maps the compression level enum to attribute text; any value not listed falls back to
        /// "None".
        /// </summary>
        private static string CompressionLevelString(AzureSqlDataWarehouseFileCompressionLevel compressionLevel)
        {
            switch (compressionLevel)
            {
                case AzureSqlDataWarehouseFileCompressionLevel.None:
                    return "None";
                case AzureSqlDataWarehouseFileCompressionLevel.Fastest:
                    return "Fastest";
                case AzureSqlDataWarehouseFileCompressionLevel.Optimal:
                    return "Optimal";
                default:
                    return "None";
            }
        }

        /// <summary>
        /// Maps the compression type enum to attribute text; unlisted values also become "None", so
        /// a value outside the enum never produces an empty attribute.
        /// </summary>
        private static string CompressionTypeString(AzureSqlDataWarehouseFileCompressionType compressionType)
        {
            switch (compressionType)
            {
                case AzureSqlDataWarehouseFileCompressionType.None:
                    return "None";
                case AzureSqlDataWarehouseFileCompressionType.GZip:
                    return "GZip";
                case AzureSqlDataWarehouseFileCompressionType.Deflate:
                    return "Deflate";
                default:
                    return "None";
            }
        }
    }
}
