using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.CoreLowerer.SchemaManagement;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database.Providers
{
    /// <summary>
    /// A database provider allowing access to SAS datasets (in workspaces or datasets) and databases.
    /// </summary>
    [DbProvider(InvariantName)]
    internal sealed class SasLocalOleDbProvider : GenericOleDbProvider
    {
        /// <summary>
        /// The invariant adonet provider name for the SAS provider.
        /// </summary>
        private const string InvariantName = "System.Data.OleDb";

        /// <summary>
        /// Initializes a new instance of the SasLocalOleDbProvider class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="adoNetProvider">The ADO.NET provider.</param>
        /// <param name="dataTypeTarget">The intended critical of parity for ADO.NET data type mapping.</param>
        public SasLocalOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget)
        {
            InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Creates a table-direct command for the table named in the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        ///  <param name="timeOut">An optional connection time-out setting.</param>
        /// <returns>An IDbCommand object.</returns>
        public override IDbCommand CreateCommand(string query, int? timeOut)
        {
            IDbCommand command = base.CreateCommand(query, timeOut);
            command.CommandType = CommandType.TableDirect;
            // The query must begin with exactly "SELECT * FROM ". The prefix is cut off by its
            // length, not matched, so "SELECT * FROM Sales" becomes the table name "Sales". A
            // query shorter than the 14-character prefix makes Substring throw.
            command.CommandText = query.Substring("SELECT * FROM ".Length);
            return command;
        }

        /// <summary>
        /// Retrieves a summary list of database tables.
        /// </summary>
        /// <param name="excludeViews">Indicates whether views should be excluded from the results.</param>
        /// <param name="timeOut">An optional connection time-out setting.</param>
        /// <returns>A list composed of database names and identifiers that indicate whether or not they reference a view.</returns>
        public override IList<Tuple<string, string, bool>> GetDatabaseSummary(bool excludeViews, int? timeOut)
        {
            CheckConnection();
            List<Tuple<string, string, bool>> retVal = new List<Tuple<string, string, bool>>();

            bool openedConnection = false;
            try
            {
                if (Connection.State != ConnectionState.Open)
                {
                    Open();
                    openedConnection = true;
                }

                var oleDbConnection = Connection as OleDbConnection; // the only way I know of is to cast. this is needed for the GetOleDbSchemaTable
                if (oleDbConnection != null)
                {
                    // The restriction array follows the OLE DB order of catalog, schema, table
                    // name and table type. "TABLE" limits the rows to tables, so views are left
                    // out whatever excludeViews says.
                    foreach (var row in oleDbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).Rows)
                    {
                        var tablename = ((DataRow)row)["TABLE_NAME"].ToString();
                        // Every table goes under the fixed schema "dbo" and is marked as not a
                        // view.
                        var item = new Tuple<string, string, bool>("dbo", tablename, false); //SAS version 8 has no good way to get schema
                        retVal.Add(item);
                    }
                }
            }
            finally
            {
                // Only a connection opened by this call is closed, so a caller that opened it
                // beforehand finds it still open.
                if (openedConnection && Connection.State != ConnectionState.Closed) 
                    Connection.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Gets the schema of the tables in the underlying database.
        /// </summary>
        /// <param name="includedSchemas">Filter to include these schemas.</param>
        /// <param name="includedTables">Filter to include these tables.</param>
        /// <param name="timeOut">The time-out setting.</param>
        /// <returns>The import results with the tables, schemas and errors.</returns>
        public new ImportResults GetDatabaseSchema(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, int? timeOut)
        {

            var errors = new List<ImportError>();
            var schemaNodes = new List<AstSchemaNode>();
            var tableNodes = new List<AstTableNode>();

            try
            {
                var databaseSummary = GetDatabaseSummary(false, timeOut);
                AstSchemaNode schemaNode = null;

                // A single shared "dbo" schema node is created, and only when at least one table
                // exists. An empty database yields no schema nodes.
                if (databaseSummary.Count > 0)
                {
                    schemaNode = new AstSchemaNode(null) { Name = "dbo" };
                    schemaNodes.Add(schemaNode);
                }

                foreach (var table in databaseSummary)
                {
                    var tableNode = new AstTableNode(null)
                        {
                            Name = table.Item2,
                            Schema = schemaNode//not supported in SAS v8
                        };

                    // The query is built in the form CreateCommand expects, so the override can
                    // strip the prefix and run a table-direct command on the bare table name.
                    foreach (var column in GetSchema("SELECT * FROM " + table.Item2, timeOut))
                    {
                        var columnNode = GetTableColumn(tableNode, column);
                        tableNode.Columns.Add(columnNode);
                    }

                    tableNodes.Add(tableNode);
                }
            }
            catch (DbException ex)
            {
                // Tables read before the failure stay in the result alongside this error. Newlines
                // become " - " so the message stays on one line.
                errors.Add(new ImportError("TableList", string.Format(CultureInfo.InvariantCulture, "The table list could not be retrieved. {0}", ex.Message.Replace(Environment.NewLine, " - "))));
            }

            return new ImportResults(tableNodes, schemaNodes, errors);
        }

        /// <summary>
        /// Get the AstTableColumnBaseNode portion of a AstTableNode from a columnSpec.
        /// </summary>
        /// <param name="tableNode">The parent table node.</param>
        /// <param name="columnSpec">The column specification.</param>
        /// <returns>An AstTableColumnBaseNode node.</returns>
        private AstTableColumnBaseNode GetTableColumn(AstTableNode tableNode, IColumnTypeSpecification columnSpec)
        {
            AstTableColumnBaseNode columnNode = new AstTableColumnNode(tableNode) { ForceDisableIncrementalChangeTracking = true };
            columnNode.Name = columnSpec.Name;
            columnNode.DataType = columnSpec.DataType;
            // A string column reported with length 0 is stored with length -1 instead of 0.
            if ((columnSpec.DataType == DbType.AnsiString || columnSpec.DataType == DbType.String) && columnSpec.Length == 0)
                columnNode.Length = -1;
            else
                columnNode.Length = columnSpec.Length;

            columnNode.Precision = columnSpec.Precision;
            columnNode.Scale = columnSpec.Scale;

            columnNode.IsNullable = columnSpec.IsNullable;
            columnNode.IsAutoGenerated = columnSpec.IsReadOnly;

            if (!String.IsNullOrEmpty(columnSpec.ComputedText))
                columnNode.Computed = columnSpec.ComputedText;

            columnNode.CustomType = columnSpec.CustomType;

            // A DbType.Object column with no custom type keeps the provider's raw type name as its
            // custom type, so the name is not lost.
            if (string.IsNullOrWhiteSpace(columnNode.CustomType) && !string.IsNullOrWhiteSpace(columnSpec.RawDataType) && columnSpec.DataType == DbType.Object)
            {
                columnNode.CustomType = columnSpec.RawDataType;
            }

            return columnNode;
        }
    }
}
