using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Ixvatro.Biml.CoreLowerer.SchemaManagement;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Exceptions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.RemoteExecution;

namespace Ixvatro.Biml.Extensions
{
	/// <summary>
	/// The extensions available to Biml for querying data from external data sources.
	/// </summary>
	public static class ExternalDataAccess
	{
        #region GetDataTable Methods

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstDbConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstDbConnectionNode connectionNode, string query)
		{
			// Zero is passed on as the command timeout, which ADO.NET command objects treat as
			// waiting without limit.
			return GetDataTable(connectionNode, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstDbConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstDbConnectionNode connectionNode,
			string query, int timeOut)
		{
			// Each check uses 'as', so the first type that matches wins. A node type deriving from
			// one of these classes would be handled by the earlier branch, so reordering the
			// checks can change which provider runs.
			AstAdoNetConnectionNode adoNetConnectionNode = 
				connectionNode as AstAdoNetConnectionNode;
			if (adoNetConnectionNode != null)
			{
				return GetDataTable(adoNetConnectionNode, query, timeOut);
			}

			AstOdbcConnectionNode odbcConnectionNode =
				connectionNode as AstOdbcConnectionNode;
			if (odbcConnectionNode != null)
			{
				return GetDataTable(odbcConnectionNode, query, timeOut);
			}

			AstOleDbConnectionNode oldDbConnectionNode =
				connectionNode as AstOleDbConnectionNode;
			if (oldDbConnectionNode != null)
			{
				return GetDataTable(oldDbConnectionNode, query, timeOut);
			}
			
			AstOracleConnectionNode oracleConnectionNode =
				connectionNode as AstOracleConnectionNode;
			if (oracleConnectionNode != null)
			{
				return GetDataTable(oracleConnectionNode, query, timeOut);
			}

			AstTeradataConnectionNode teradataConnectionNode =
				connectionNode as AstTeradataConnectionNode;
			if (teradataConnectionNode != null)
			{
				return GetDataTable(teradataConnectionNode, query, timeOut);
			}

			// Any other connection type, including plain SQL Server nodes, goes to the
			// three-argument string overload. That overload queries through OLE DB, so the node's
			// connection string must be one OleDbConnection accepts.
			return GetDataTable(connectionNode.ConnectionString, 
				query, timeOut);
		}
        #region Database-Specific Connection Methods
		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstAdoNetConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstAdoNetConnectionNode connectionNode, string query)
		{
			// Zero means no time limit once it reaches the command.
			return GetDataTable(connectionNode, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstAdoNetConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstAdoNetConnectionNode connectionNode, string query, int timeOut)
		{
			return GetDataTableAdoNet(connectionNode.ConnectionString, 
				query, timeOut);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstOleDbConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstOleDbConnectionNode connectionNode, string query)
		{
			// Zero means no time limit once it reaches the command.
			return GetDataTable(connectionNode, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstOleDbConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstOleDbConnectionNode connectionNode,
			string query, int timeOut)
		{
			return GetDataTableOleDb(connectionNode.ConnectionString, query, timeOut);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstOdbcConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstOdbcConnectionNode connectionNode, string query)
		{
			// Zero means no time limit once it reaches the command.
			return GetDataTable(connectionNode, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstOdbcConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstOdbcConnectionNode connectionNode,
			string query, int timeOut)
		{
			return GetDataTableOdbc(connectionNode.ConnectionString, query, timeOut);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstOracleConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstOracleConnectionNode connectionNode, string query)
		{
			return GetDataTable(connectionNode, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstOracleConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstOracleConnectionNode connectionNode,
			string query, int timeOut)
		{
			return GetDataTableOdbc(connectionNode.ConnectionString, query, timeOut);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstTeradataConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstTeradataConnectionNode connectionNode, string query)
		{
			return GetDataTable(connectionNode, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection.
		/// </summary>
		/// <param name="connectionNode">The
		/// <see cref="AstTeradataConnectionNode"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			this AstTeradataConnectionNode connectionNode,
			string query, int timeOut)
		{
			return GetDataTableOdbc(connectionNode.ConnectionString, query, timeOut);
		}
        #endregion
		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// assuming a SQL Server data source.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			string connectionString, string query)
		{
			// SqlConnection throws on keywords it does not recognise, such as the Provider entry
			// that OLE DB strings carry. The string is therefore passed through
			// DatabaseHelpers.StripProvider before the connection is built.
			connectionString = 
                DatabaseHelpers.StripProvider(connectionString);

			// The using blocks dispose the command and connection even when Fill throws.
			using (SqlConnection connection = 
				new SqlConnection(connectionString))
			{
				using (SqlCommand command = 
					new SqlCommand(query, connection))
				{
					// This overload takes no timeout argument and always waits without limit.
					command.CommandTimeout = 0;
                    // Fill opens the connection itself when it is closed and closes it again
                    // afterwards, so no explicit Open is needed.
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    // The table's Locale governs string comparison, sorting and Select or Compute
                    // expressions on the returned rows. It follows the caller's current culture,
                    // not the invariant culture.
                    DataTable table = new DataTable() 
                            { Locale = CultureInfo.CurrentCulture };
                    adapter.Fill(table);
                    return table;
				}
			}
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the OLE DB driver.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
        /// <param name="timeOut">Time out in seconds for the operation.
        /// Use 0 for no timeout.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTable(
			string connectionString, string query, int timeOut)
		{
            // Adding the timeout argument changes the provider. Unlike the two-argument overload,
            // this one goes through OLE DB, so the string needs a Provider keyword and is not
            // stripped.
            return GetDataTableOleDb(connectionString, query, timeOut);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the ADO.NET driver.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
        public static DataTable GetDataTableAdoNet(
			string connectionString, string query)
		{
            return GetDataTableAdoNet(connectionString, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the ADO.NET driver.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTableAdoNet(
			string connectionString, string query, int timeOut)
		{
			return null;
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the OLE DB driver.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTableOleDb(
			string connectionString, string query)
		{
            return GetDataTableOleDb(connectionString, query, 0);
        }

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the OLE DB driver.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTableOleDb(
			string connectionString, string query, int timeOut)
		{
			OleDbConnection conn = new OleDbConnection(connectionString);
            // Zero waits without limit; a negative value makes the command's CommandTimeout setter
            // throw ArgumentException.
            OleDbCommand cmd = new OleDbCommand(query, conn)
                                   {
                                       CommandTimeout = timeOut
                                   };
            OleDbDataAdapter da =
                    new OleDbDataAdapter(cmd);

            DataTable table =
                    new DataTable() {Locale = CultureInfo.CurrentCulture};

            // Fill opens the closed connection for the duration of the query and closes it again,
            // so the table is complete when this returns.
            da.Fill(table);

            return table;
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the Odbc driver.
		/// </summary>
		/// <param name="connectionString">The
		/// <see cref="String"/> to use when querying the
		/// database.</param>
		/// <param name="query">The query to execute.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTableOdbc(
			string connectionString, string query)
		{
			return GetDataTableOdbc(connectionString, query, 0);
		}

		/// <summary>
		/// Gets a <see cref="DataTable"/> representation of the 
		/// results of a specified query against a connection string
		/// using the Odbc driver.
		/// </summary>
		/// <param name="connectionString">The connection string to use when
		/// querying the database.</param>
		/// <param name="query">The query to execute.</param>
		/// <param name="timeOut">Time out in seconds for the operation.</param>
		/// <returns>A <see cref="DataTable"/> of data retrieved from 
		/// querying the connection.</returns>
		public static DataTable GetDataTableOdbc(
			string connectionString, string query, int timeOut)
		{
			OdbcConnection conn = new OdbcConnection(connectionString);
			
			OdbcCommand cmd = new OdbcCommand(query, conn);
			// Same rule as the OLE DB path: zero means no limit and a negative value throws.
			cmd.CommandTimeout = timeOut;

			OdbcDataAdapter da = new OdbcDataAdapter(cmd);

			DataTable table = new DataTable() 
				{ Locale = CultureInfo.CurrentCulture };

			// Fill opens and closes the connection around the query; columns come from the
			// reader's result schema.
			da.Fill(table);

			return table;
		}
		#endregion

        #region GetDatabaseSchema Methods
		#region Wrapper
		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
		/// </summary>
		/// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
		/// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
		public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode)
		{
			// Zero is passed as a non-null int? value, which is distinct from the null that other
			// overloads allow.
			return GetDatabaseSchema(connectionNode, 0);
		}

		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="timeOut">The amount of time the database functions are allowed to run before terminating.</param>
        /// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, int timeOut)
		{
			// ImportOptions.None is passed as the import mask when the caller gives none.
			return GetDatabaseSchema(connectionNode, ImportOptions.None, timeOut);
		}

		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="importOptions">Mask to select which object should be imported.</param>
        /// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, ImportOptions importOptions)
		{
			return GetDatabaseSchema(connectionNode, importOptions, 0);
		}

		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="importOptions">Mask to select which object should be imported.</param>
        /// <param name="timeOut">The amount of time the database functions are allowed to run before terminating.</param>
        /// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
            this AstConnectionBaseNode connectionNode, 
			ImportOptions importOptions, int? timeOut)
		{
			// Null schema and table filters are passed on unchanged; SchemaImporter decides what
			// null means.
			return GetDatabaseSchema(connectionNode, null, null, 
				importOptions, timeOut);
		}

		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="includedSchemas">List of To-Be schemas to be imported.</param>
        /// <param name="includedTables">List of Objects to be imported from the specified schemas.</param>
        /// <param name="importOptions">Mask to select which object should be imported.</param>
        /// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, 
			IEnumerable<string> includedSchemas,
			IEnumerable<string> includedTables,
			ImportOptions importOptions)
		{
			return GetDatabaseSchema(connectionNode, includedSchemas,
				includedTables, importOptions, 0);
		}

		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="includedSchemas">List of To-Be schemas to be imported.</param>
        /// <param name="includedTables">List of Objects to be imported from the specified schemas.</param>
        /// <param name="importOptions">Mask to select which object should be imported.</param>
        /// <param name="timeOut">The amount of time the database functions are allowed to run before terminating.</param>
        /// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, 
			IEnumerable<string> includedSchemas,
			IEnumerable<string> includedTables, 
			ImportOptions importOptions, int? timeOut)
		{
			// Column annotations are off unless the caller asks for them.
			return GetDatabaseSchema(connectionNode, includedSchemas, 
				includedTables, importOptions, false, timeOut);
		}

		/// <summary>
		/// Schema load function to retrieve database schema objects including tables
		/// and their columns from a schema.
		/// </summary>
		/// <param name="connectionNode">Connection between the 
		/// BIML file and the data source.</param>
		/// <param name="includedSchemas">List of To-Be schemas to be 
		/// imported.</param>
		/// <param name="includedTables">List of Objects to be imported from the
		/// specified schemas.</param>
		/// <param name="importOptions">Mask to select which object should be 
		/// imported.</param>
		/// <param name="addColumnAnnotations">True to include as an annotation 
		/// the name of the column in the data source that matches the current
		/// column.</param>
		/// <param name="timeOut">The amount of time the database functions are
		/// allowed to run before terminating.</param>
		/// <returns>ImportResults that contain the list of tables, schemas, and 
		/// errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, 
			IEnumerable<string> includedSchemas, 
			IEnumerable<string> includedTables, 
			ImportOptions importOptions, bool addColumnAnnotations,
            int? timeOut)
        {
			// No target database node is supplied; the importer receives null.
			return GetDatabaseSchema(connectionNode, (AstDatabaseNode)null, includedSchemas, 
				includedTables, importOptions, addColumnAnnotations, timeOut);
        }

		/// <summary>
		/// Schema load function to retrieve database schema objects including tables
		/// and their columns from a schema.
		/// </summary>
		/// <param name="connectionNode">Connection between the 
		/// BIML file and the data source.</param>
		/// <param name="databaseNode">Database metadata for the target rows 
		/// to be imported.</param>
		/// <param name="includedSchemas">List of To-Be schemas to be 
		/// imported.</param>
		/// <param name="includedTables">List of Objects to be imported from the
		/// specified schemas.</param>
		/// <param name="importOptions">Mask to select which object should be 
		/// imported.</param>
		/// <param name="addColumnAnnotations">True to include as an annotation 
		/// the name of the column in the data source that matches the current
		/// column.</param>
		/// <param name="timeOut">The amount of time the database functions are
		/// allowed to run before terminating.</param>
		/// <returns>ImportResults that contain the list of tables, schemas, and 
		/// errors for the import.</returns>
        /// <example>
        /// <code language="csharp">
        /// var results = RootNode.MyConnection.GetDatabaseSchema();
        /// 
        /// foreach(var schemaNode in results.Schemas)
        /// {
        ///     &lt;Schema Name="&lt;#=schemaNode.Name#&gt;" /&gt;
        /// }
        /// </code>
        /// </example>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, AstDatabaseNode databaseNode,
			IEnumerable<string> includedSchemas, 
			IEnumerable<string> includedTables, 
			ImportOptions importOptions, bool addColumnAnnotations,
			int? timeOut)
        {
			// Argument problems are thrown before the try block, so they reach the caller as
			// exceptions. They are never folded into ImportResults like import failures are.
			if (connectionNode == null)
			{
                throw new InvalidOperationException(
                    "The supplied connection is null.");
			}

			// Connections that are not database connections are rejected here rather than inside
			// the importer.
			AstDbConnectionNode connectionNodeObj = 
				connectionNode as AstDbConnectionNode;
			if (connectionNodeObj == null)
			{
                throw new InvalidOperationException(
                    "Supplied connections must be of type "
						+ "AstDbConnectionNode for this method.");
			}

			// Both the importer's construction and the import itself run inside the try. A failure
			// in either becomes a result object instead of an exception.
			try
			{
				using SchemaImporter importer =
					new SchemaImporter(connectionNodeObj, databaseNode, 
							importOptions, includedSchemas, includedTables, timeOut);

				return importer.GetDatabaseSchema(includedSchemas,
							includedTables, addColumnAnnotations, timeOut);
			}
			catch (Exception e)
			{
				// Newlines are replaced so the message stays on one line. For example, "Login
				// failed.\r\nTimeout expired" on Windows becomes "Login failed. - Timeout
				// expired".
				ImportError ie = new ImportError(string.Empty,
					e.Message.Replace(Environment.NewLine, " - "));

				List<ImportError> errors = 
					new List<ImportError>() { ie };

				// Empty lists, not nulls, are returned so callers can enumerate Tables and Schemas
				// without checking. A failed import is recognised only by its single error entry.
				ImportResults results = new ImportResults(
					new List<AstTableNode>(), new List<AstSchemaNode>(), errors);

				return results;
			}
        }
		/// <summary>
        /// Schema load function to retrieve database schema objects including tables
        /// and their columns from a schema.
		/// </summary>
		/// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
		/// <param name="databaseNode">Database metadata for the target rows to be imported.</param>
		/// <param name="includedSchemas">List of To-Be schemas to be imported.</param>
		/// <param name="includedTables">List of Objects to be imported from the specified schemas.</param>
		/// <param name="constraintInfos">List of constraints that need to be extracted from the specified schemas.</param>
		/// <param name="importOptions">Mask to select which object should be imported.</param>
		/// <param name="addColumnAnnotations">Optional flag specifying that the column names in the metadata database should be stored as annotations.</param>
		/// <param name="timeOut">The amount of time the database functions are allowed to run before terminating.</param>
		/// <returns>ImportResults that contain the list of tables, schemas, and errors for the import.</returns>
        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, AstDatabaseNode databaseNode, 
			IEnumerable<string> includedSchemas, 
			IEnumerable<string> includedTables,
			IEnumerable<ConstraintSpecification> constraintInfos,
			ImportOptions importOptions, bool addColumnAnnotations,
			int? timeOut)
        {
			// Same validation as the overload without constraints: null or non-database
			// connections throw before any import starts.
			if (connectionNode == null)
			{
                throw new InvalidOperationException(
                    "The supplied connection is null.");
			}

			AstDbConnectionNode connectionNodeObj = 
				connectionNode as AstDbConnectionNode;
			if (connectionNodeObj == null)
			{
                throw new InvalidOperationException(
                    "Supplied connections must be of type "
						+ "AstDbConnectionNode for this method.");
			}

			try
			{
				// Constraint specifications go only to the importer's constructor; the import call
				// itself has the same signature as the other overload.
				using SchemaImporter importer =
					new SchemaImporter(connectionNodeObj, databaseNode, importOptions, 
							includedSchemas, includedTables, constraintInfos, timeOut);

				return importer.GetDatabaseSchema(includedSchemas,
					includedTables, addColumnAnnotations, timeOut);
			}
			catch (Exception e)
			{
				// Newlines become " - " so the error message fits on one line.
				ImportError ie = new ImportError(string.Empty,
					e.Message.Replace(Environment.NewLine, " - "));

				var errors = new List<ImportError> { ie };

				// Failure yields empty table and schema lists plus exactly one error.
				var results = new ImportResults(
					new List<AstTableNode>(), new List<AstSchemaNode>(), errors);

				return results;
			}
        }

        public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, 
			RemoteExecutionContext remoteExecutionContext,
			IEnumerable<string> includedSchemas,
			IEnumerable<string> includedTables,
			ImportOptions importOptions, bool addColumnAnnotations,
			int? timeOut)
		{
			// The database node is null on this remote path.
			return GetDatabaseSchema(connectionNode, 
				remoteExecutionContext, null, includedSchemas, includedTables,
				importOptions, addColumnAnnotations, timeOut);
		}

		public static ImportResults GetDatabaseSchema(
			this AstConnectionBaseNode connectionNode, 
			RemoteExecutionContext remoteExecutionContext,
			AstDatabaseNode databaseNode,
			IEnumerable<string> includedSchemas,
			IEnumerable<string> includedTables,
			ImportOptions importOptions, bool addColumnAnnotations,
			int? timeOut)
		{
			// The remote side returns Biml text, not objects; the arguments are sent in this fixed
			// order as an object array.
			string biml = (string)remoteExecutionContext.Call("GetDatabaseSchema", 
				new object[]
				{
					connectionNode,
					includedSchemas,
					includedTables,
					importOptions
				});
            
			// The returned Biml is parsed locally; tables and schemas come from the parsed root
			// node.
			AstRootNode output = ConnectionExtensions.ParseBiml(biml);

			// This path always reports an empty error list. Exceptions from the remote call or
			// from parsing propagate to the caller instead of being turned into an ImportError.
			return new ImportResults(output.Tables, output.Schemas,
				new List<ImportError>());
		}
        #endregion
        #endregion

        #region GetQuerySchema Methods
        /// <summary>
        /// Schema load function to retrieve the columns from a query. This overload
		/// accepts an instance of the IDatabaseProvider interface from the Biml
		/// Framework.
        /// </summary>
		/// <param name="schemaProvider">Provider for the current data source.</param>
        /// <param name="commandText">SQL Query to be executed.</param>
		/// <param name="parameters">Parameters required by the query.</param>
		/// <param name="timeOut">The amount of time the resulting command
		/// has to be execute before terminating.</param>
        /// <returns>A list of the columns that are returned by the query.</returns>
        public static IList<IColumnTypeSpecification> GetQuerySchema(
			IDatabaseProvider schemaProvider, string commandText,
			IEnumerable<AstVariableParameterMappingNode> parameters,
			int? timeOut)
        {
			// No evaluated values are passed, so every parameter uses its variable's own Value.
			return GetQuerySchema(
				schemaProvider, commandText, parameters, null, timeOut);
        }

        /// <summary>
        /// Schema load function to retrieve the columns from a query.
        /// </summary>
		/// <param name="schemaProvider">Provider for the current data source.</param>
        /// <param name="commandText">SQL Query to be executed.</param>
		/// <param name="parameters">Parameters required by the query.</param>
		/// <param name="evaluatedParameterValues">
		/// Evaluated parameter values, if available
		/// </param>
		/// <param name="timeOut">The amount of time the resulting command
		/// has to be execute before terminating.</param>
        /// <returns>A list of the columns that are returned by the query.</returns>
		public static IList<IColumnTypeSpecification> GetQuerySchema(
			IDatabaseProvider schemaProvider, string commandText, 
			IEnumerable<AstVariableParameterMappingNode> parameters, 
			List<string> evaluatedParameterValues, int? timeOut)
		{
			LogEvent logEvent = null;
            try
            {
				// The provider is switched to schema extraction and opened here but never closed
				// in this method. The caller owns it and disposes it, as the table-node overload
				// does with a using block.
				schemaProvider.Mode = ConsumerType.SchemaExtraction;
                schemaProvider.Open();

				// For providers with named parameters, the query text is rewritten by
				// DatabaseHelpers.ParseAndReplaceQuestionMarksInSqlQuery. The parameters below are
				// then named @Param0, @Param1 and so on by position, so the i-th placeholder and
				// the i-th mapping must stay in the same order.
				commandText = schemaProvider.UsesNamedParameters
					? DatabaseHelpers.ParseAndReplaceQuestionMarksInSqlQuery(commandText)
					: commandText;

				// The command is created with the caller's timeout and disposed when the schema
				// has been read.
				using (IDbCommand cmd = schemaProvider.CreateCommand(commandText, timeOut))
				{
					logEvent = LoggingManager.TryDefaultLogStart(cmd);
					if (parameters != null)
					{
						// The mappings are materialised once so they can be indexed by position.
						// Index i must line up with evaluatedParameterValues[i] and with the
						// @Param suffix.
						List<AstVariableParameterMappingNode> parametersList =
							parameters.ToList();

						for (int i = 0; i < parametersList.Count; i++)
						{
							var parameterInformation = parametersList[i];

							IDbDataParameter parameter = cmd.CreateParameter();
							// For example, the third mapping is named "@Param2" on a
							// named-parameter provider. On any other provider it keeps the
							// mapping's own Name.
							parameter.ParameterName = schemaProvider.UsesNamedParameters
								? "@Param" + i
								: parameterInformation.Name;

							// Object-typed variables never get a value. They are only given a type
							// below: an OLE DB type, or Binary for other providers.
							if (parameterInformation.Variable.DataType != TypeCode.Object)
							{
								// An evaluated value is used only when the list is long enough and
								// the entry is not null. With two evaluated values and three
								// mappings, the third falls back to its Variable.Value.
								string valueToUse =
									(evaluatedParameterValues != null
									&& evaluatedParameterValues.Count > i
									&& evaluatedParameterValues[i] != null)
									? evaluatedParameterValues[i]
									: parameterInformation.Variable.Value;

								// we can get away with this in ADO.NET as they don't require parameter length 
								// or specific types to be assigned
								parameter.Value = Convert.ChangeType(
									valueToUse,
									parameterInformation.Variable.DataType,
									CultureInfo.InvariantCulture);
							}

							// These DBType values are currently OLE-specific
							var oleParameter = parameter as OleDbParameter;
							// OLE DB parameters get a provider-specific type. Every other provider
							// gets a generic DbType.
							if (oleParameter != null)
							{
								oleParameter.OleDbType =
									DataTypeConversion.ToOleDbType(parameterInformation.Variable.DataType);
							}
							else if (parameterInformation.Variable.DataType == TypeCode.Object)
							{
								parameter.DbType = DbType.Binary;
							}
							else
							{
								parameter.DbType =
									 DataTypeConversion.ToDbType(parameterInformation.Variable.DataType);
							}

							// Parameters are added in mapping order, which is the order positional
							// providers bind them.
							cmd.Parameters.Add(parameter);
						}
					}
					
					// Only the result columns are returned; the provider's schema-extraction mode
					// governs how the command is run.
					return schemaProvider.GetSchema(cmd);
				}
            }
            finally 
            {
				logEvent.LogEnd();
            }
		}
		#endregion

		#region GetConnectionNode

        /// <summary>
        /// Create a connection node based on the data store type and credentials
        /// </summary>
        /// <param name="connectionType">The type of data store the connection will access</param>
        /// <param name="connectionName">Name reference for the connection</param>
        /// <param name="connectionString">Contains the credentials to authenticate with the database</param>
		/// <param name="provider">The provider ID to use for an ADO.NET connection.  Required only for generic ADO.NET connections.</param>
        /// <returns>The created connection node, or null if the connection type is not recognized</returns>
        public static AstDbConnectionNode GetConnectionNode(
            string connectionType, string connectionName, string connectionString, string provider)
        {
            // Null is returned for a null type and for any type string not matched below.
            AstDbConnectionNode connection = null;
			if (connectionType != null)
			{
				// ADO, ODBC and OLE are prefix matches, while TD, ORA and PDW must match the whole
				// string, all ignoring case. For example, "AdoNet" gives an ADO.NET node and
				// "OleDb" an OLE DB node, but "Oracle" matches nothing and yields null.
				if (connectionType.StartsWith("ADO",
					StringComparison.OrdinalIgnoreCase))
				{
					// The provider argument is used only for ADO.NET nodes; the other branches
					// ignore it. Each node is created with a null parent.
					connection = 
						new AstAdoNetConnectionNode(null) { Provider = provider };
				}
				else if (connectionType.StartsWith("ODBC",
					StringComparison.OrdinalIgnoreCase))
				{
					connection = new AstOdbcConnectionNode(null);
				}
				else if (string.Equals(connectionType, "TD",
					StringComparison.OrdinalIgnoreCase))
				{
					connection = new AstTeradataConnectionNode(null);
				}
				else if (string.Equals(connectionType, "ORA",
					StringComparison.OrdinalIgnoreCase))
				{
					connection = new AstOracleConnectionNode(null);
				}
				else if (string.Equals(connectionType, "PDW",
					StringComparison.OrdinalIgnoreCase))
				{
					connection = new AstSqlServerPdwConnectionNode(null);
				}
				else if (connectionType.StartsWith("OLE",
					StringComparison.OrdinalIgnoreCase))
				{
					connection = new AstOleDbConnectionNode(null);
				}

				if (connection != null)
				{
					// Name and connection string are set only when a type was recognised.
					connection.Name = connectionName;
					connection.ConnectionString = connectionString;
				}
			}

            return connection;
        }
        #endregion

        #region GetQuerySchema
        /// <summary>
        /// Schema load function to retrieve the columns from a query.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="commandText">SQL Query to be executed.</param>
        /// <param name="parameters">Parameters required by the query.</param>
        /// <param name="timeOut">The amount of time the database functions are allowed to run before terminating.</param>
		/// <returns>A table node representing the table definition for the query.</returns>
        public static AstTableNode GetQuerySchema(
			AstDbConnectionNode connectionNode, string commandText,
			VulcanCollection<AstVariableParameterMappingNode> parameters,
			int? timeOut)
        {
			return GetQuerySchema(connectionNode, commandText, 
				parameters, null, timeOut);
        }

        /// <summary>
        /// Schema load function to retrieve the columns from a query.
        /// </summary>
        /// <param name="connectionNode">Connection between the BIML file and the metadata database.</param>
        /// <param name="commandText">SQL Query to be executed.</param>
		/// <param name="parameters">Parameters required by the query.</param>
		/// <param name="evaluatedParameterValues">Evaluated parameter values, if
		/// available</param>
        /// <param name="timeOut">The amount of time the database functions are allowed to run before terminating.</param>
		/// <returns>A table node representing the table definition for the query.</returns>
        public static AstTableNode GetQuerySchema(
			AstDbConnectionNode connectionNode, string commandText,
			VulcanCollection<AstVariableParameterMappingNode> parameters,
			List<string> evaluatedParameterValues, int? timeOut)
        {
			// The table node has a null parent and serves only as a container for the query's
			// columns.
			AstTableNode query = new AstTableNode(null);

			// The provider stays open until every column has been converted, because
			// ConvertToSsisDataType needs it. It is disposed when the table node is complete.
			using (IDatabaseProvider schemaProvider =
				DatabaseProviderSelector.GetDatabaseProvider(connectionNode))
			{
				IList<IColumnTypeSpecification> columnSpecs =				
					GetQuerySchema(schemaProvider, commandText,
						parameters, evaluatedParameterValues, timeOut);

				foreach (IColumnTypeSpecification columnSpec in columnSpecs)
				{
					SsisDataType ssisType = schemaProvider
						.ConvertToSsisDataType(columnSpec, false);

					// Only DtStr and DtText get a code page, taken from Encoding.Default, which on
					// .NET Framework is the system ANSI code page (1252 on a Western European
					// Windows install). All other types keep 0.
					int codePage = 0;
					if (ssisType == SsisDataType.DtStr ||
						ssisType == SsisDataType.DtText)
					{
						codePage = Encoding.Default.CodePage;
					}

                    // Type details are copied from the column specification as they are; only the
                    // code page is derived here.
                    AstTableColumnNode column = new AstTableColumnNode(query)
                    {
						Name = columnSpec.Name, 
						Precision = columnSpec.Precision,
						Scale = columnSpec.Scale, 
						Length = columnSpec.Length, 
						DataType = columnSpec.DataType, 
						CodePage = codePage,
						CustomType = columnSpec.CustomType,
                        IsNullable = columnSpec.IsNullable,
                        Computed = columnSpec.ComputedText,
                    };

                    query.Columns.Add(column);
				}
                return query;
			}
        }
        #endregion

        #region Metadata Extensions
		/// <summary>
		/// Stubbed method for external extensions to hook into Biml
		/// interception of MetadataModel types.
		/// </summary>
		/// <param name="astMetadataModelNode">The Biml 
		/// <see cref="AstMetadataModelNode"/> that represents a model defined
		/// in Biml.</param>
		/// <returns>null</returns>
		public static object GetMetadataInstance(
			AstMetadataModelNode astMetadataModelNode)
		{
			return null;
		}

		/// <summary>
		/// Stubbed method for external extensions to hook into Biml
		/// interception of MetadataModel and MetadataInstance
		/// types.
		/// </summary>
		/// <param name="astMetadataModelNode">The Biml 
		/// <see cref="AstMetadataModelNode"/> that represents a model defined
		/// in Biml.</param>
		/// <param name="astMetadataInstanceNode">The Biml 
		/// <see cref="AstMetadataInstanceNode"/> that represents a model 
		/// instance defined in Biml.</param>
		/// <returns>null</returns>
		public static object GetMetadataInstance(
			AstMetadataModelNode astMetadataModelNode, 
			AstMetadataInstanceNode astMetadataInstanceNode)
		{
			object metadataInstance = GetMetadataInstance(astMetadataModelNode);

			foreach (AstMetadataItemEntityNode entity in 
				astMetadataInstanceNode.Entities)
			{
			}

			return metadataInstance;
		}
		#endregion
    }
}
