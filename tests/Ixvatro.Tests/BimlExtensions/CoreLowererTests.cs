/*
 * The tests build a Biml tree in code, without parsing, wrap it in an AstIR, and run the core
 * lowering phase on it. They then inspect the packages the phase adds to the root. One package per
 * table creates the table and inserts its static rows, and one package per database creates the
 * database over a connection that has no database in it. The theory runs the database case with
 * both an OLE DB and an ADO.NET SqlClient connection string.
 */
using System.Data;
using System.Linq;
using Ixvatro.Biml.CoreLowerer;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;
using Xunit;

namespace Ixvatro.Tests.BimlExtensions
{
    public class CoreLowererTests
    {
        [Fact]
        public void TheLowererAddsPackagesThatCreateTheDatabaseAndTheTableAndLoadItsStaticRows()
        {
            // Each node is created with a null parent and then added to its collection, so the
            // tree is linked only through these collections and properties.
            var root = new AstRootNode(null);
            // ODBC, since Mono has no OLE DB.
            var connection = new AstOdbcConnectionNode(null) { Name = "Sales", ConnectionString = "Driver={ODBC Driver 18 for SQL Server};Server=localhost;Database=Sales;Trusted_Connection=yes" };
            root.Connections.Add(connection);
            var database = new AstDatabaseNode(null) { Name = "Sales", Connection = connection };
            var function = new AstPartitionFunctionNode(null) { Name = "pfYear", DataType = DbType.Int32 };
            // The boundary value is given as text, and the function's Int32 type applies to it.
            function.BoundaryValues.Add(new AstPartitionFunctionBoundaryValueNode(null) { Value = "2020" });
            database.PartitionFunctions.Add(function);
            root.Databases.Add(database);
            var schema = new AstSchemaNode(null) { Name = "dbo", Database = database };
            root.Schemas.Add(schema);
            var table = new AstTableNode(null) { Name = "Region", Schema = schema };
            var id = new AstTableColumnNode(null) { Name = "RegionId", DataType = DbType.Int32 };
            table.Columns.Add(id);
            var source = new AstTableStaticSourceNode(null) { Name = "Regions" };
            var row = new AstTableStaticSourceRowNode(null);
            // The row's value is bound to the column object itself, not to its name.
            row.ColumnValues.Add(new AstTableStaticSourceColumnValueNode(null) { Column = id, Value = "1" });
            source.Rows.Add(row);
            table.StaticSources.Add(source);
            root.Tables.Add(table);
            // The phase reads and changes only the root set here. The XmlIR and the other
            // arguments are left empty.
            var ir = new AstIR(new XmlIR(null, null), typeof(AstNode), typeof(AstRootNode), null, null, null) { RootItem = root };

            // Execute changes the root in place, adding packages and also a new connection.
            new CoreLowererPhase("Lower", null).Execute(ir);

            // Named after the database too, so dbo.Region of another database gets its own package.
            var tablePackage = root.Packages.Single(item => item.Name == "Sales_dbo_Region");
            // Linear mode makes the Load task run after the Create task.
            Assert.Equal(ContainerConstraintMode.Linear, tablePackage.ConstraintMode);
            var tasks = tablePackage.Tasks.Cast<AstExecuteSqlTaskNode>().ToList();
            Assert.Equal(new[] { "Create Region", "Load Regions" }, tasks.Select(item => item.Name));
            Assert.Same(connection, tasks[0].Connection);
            Assert.Same(connection, tablePackage.Connections.Single().Connection);
            Assert.StartsWith("CREATE TABLE [dbo].[Region]", tasks[0].DirectInput);
            // The Int32 value "1" appears unquoted in the generated INSERT.
            Assert.Contains("INSERT INTO [dbo].[Region] ([RegionId]) VALUES (1)", tasks[1].DirectInput);

            // The database package is named after the database alone, and its first task creates
            // the database.
            var databaseTasks = root.Packages.Single(item => item.Name == "Sales").Tasks.Cast<AstExecuteSqlTaskNode>().ToList();
            var createDatabase = databaseTasks[0];
            Assert.StartsWith("CREATE DATABASE Sales", createDatabase.DirectInput);
            var serverConnection = (AstDbConnectionNode)createDatabase.Connection;
            // The database package's connection string must not contain a Database part, but must
            // still contain Server=localhost. Lowercasing both sides makes the checks ignore case.
            Assert.DoesNotContain("database", serverConnection.ConnectionString.ToLowerInvariant());
            Assert.Contains("server=localhost", serverConnection.ConnectionString.ToLowerInvariant());
            // The derived server connection is added to the root, so it is part of the tree like
            // the other connections.
            Assert.Contains(root.Connections, item => item == serverConnection);

            // The partition function is made in the new database, on its own connection.
            Assert.DoesNotContain("PARTITION", createDatabase.DirectInput);
            // The partition function is created by the second task, over the original connection.
            Assert.Same(connection, databaseTasks[1].Connection);
            Assert.StartsWith("CREATE PARTITION FUNCTION pfYear", databaseTasks[1].DirectInput);
        }

        [Theory]
        [InlineData(true, "Provider=SQLNCLI11;Data Source=localhost;Initial Catalog=Dw;Integrated Security=SSPI;")]
        [InlineData(false, "Data Source=localhost;Initial Catalog=Dw;Integrated Security=True;")]
        public void AnOleDbOrAdoNetSqlServerDatabaseGetsItsPackageUnderMono(bool oleDb, string connectionString)
        {
            var root = new AstRootNode(null);
            // Both branches name the database Dw, so only the connection type and the string's
            // format vary. The OLE DB form names the server with Data Source and the database with
            // Initial Catalog.
            AstDbConnectionNode connection = oleDb
                ? (AstDbConnectionNode)new AstOleDbConnectionNode(null) { Name = "Dw", ConnectionString = connectionString }
                : new AstAdoNetConnectionNode(null) { Name = "Dw", Provider = "System.Data.SqlClient", ConnectionString = connectionString };
            root.Connections.Add(connection);
            root.Databases.Add(new AstDatabaseNode(null) { Name = "Dw", Connection = connection });
            var ir = new AstIR(new XmlIR(null, null), typeof(AstNode), typeof(AstRootNode), null, null, null) { RootItem = root };

            new CoreLowererPhase("Lower", null).Execute(ir);

            // With no partition functions, the Dw package holds one task, and that task's
            // connection is the derived server connection.
            var serverConnection = (AstDbConnectionNode)((AstExecuteSqlTaskNode)root.Packages.Single(item => item.Name == "Dw").Tasks.Single()).Connection;
            // "Initial Catalog" must be gone while "Data Source=localhost" stays, for both string
            // formats.
            Assert.DoesNotContain("catalog", serverConnection.ConnectionString.ToLowerInvariant());
            Assert.Contains("data source=localhost", serverConnection.ConnectionString.ToLowerInvariant());
        }
    }
}
