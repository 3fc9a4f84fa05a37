/*
 * Builds small table, database and static-source models in code and checks the T-SQL text that the
 * table and database lowerers emit for them. Customer and Orders build new node trees on each
 * call, so each test has its own model and may change it, as the indexed-view test does with the
 * View property of Orders. Most assertions look for fragments with Contains rather than whole
 * scripts, so whitespace and statement order are left free except where StartsWith or Equal pins
 * them.
 */
using System.Data;
using Ixvatro.Biml.CoreLowerer.Capabilities;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.Database.Specification;
using Xunit;

namespace Ixvatro.Tests.BimlExtensions
{
    public class TSqlEmitterTests
    {
        /// <summary>
        /// Customer is built on the schema it is given, so the referenced table shares the dbo
        /// schema of Orders; the table script test expects the foreign key to name [dbo].[Customer]
        /// and this primary-key column as the referenced column.
        /// </summary>
        private static AstTableNode Customer(AstSchemaNode schema)
        {
            var table = new AstTableNode(null) { Name = "Customer", Schema = schema };
            var id = new AstTableColumnNode(null) { Name = "CustomerId", DataType = DbType.Int32 };
            table.Columns.Add(id);
            var key = new AstTablePrimaryKeyNode(null) { Name = "PK_Customer", Clustered = true };
            key.Columns.Add(new AstTableKeyColumnNode(null) { Column = id });
            table.Keys.Add(key);
            return table;
        }

        /// <summary>
        /// Orders holds one of each feature the scripts must render: a seeded identity, a defaulted
        /// fixed-length ANSI column, a max-length nullable Unicode column, a table-reference
        /// column, page compression, and a filtered unique index with a descending key and an
        /// included column.
        /// </summary>
        private static AstTableNode Orders()
        {
            var schema = new AstSchemaNode(null) { Name = "dbo" };
            var table = new AstTableNode(null) { Name = "Orders", Schema = schema, CompressionType = TableCompressionType.Page };
            // Only the seed is set; the table script test expects IDENTITY(100,1), so the
            // increment comes out as 1.
            var id = new AstTableColumnNode(null) { Name = "OrderId", DataType = DbType.Int64, IdentitySeed = 100 };
            var status = new AstTableColumnNode(null) { Name = "Status", DataType = DbType.AnsiString, Length = 10, Default = "'New'" };
            // A Length of -1 is what the table script test expects to come out as nvarchar(max).
            var note = new AstTableColumnNode(null) { Name = "Note", DataType = DbType.String, Length = -1, IsNullable = true };
            // This reference column sets no DataType; the test expects int NOT NULL, the type of
            // the Customer key column, and a constraint named FK_Orders_Customer_CustomerId.
            var customer = new AstTableColumnTableReferenceNode(null) { Name = "CustomerId", Table = Customer(schema) };
            table.Columns.Add(id);
            table.Columns.Add(status);
            table.Columns.Add(note);
            table.Columns.Add(customer);

            // The key is an identity node rather than a primary-key node, yet the expected script
            // declares PK_Orders as PRIMARY KEY CLUSTERED on OrderId ASC.
            var identity = new AstTableIdentityNode(null) { Name = "PK_Orders", Clustered = true };
            identity.Columns.Add(new AstTableKeyColumnNode(null) { Column = id });
            table.Keys.Add(identity);

            // The filter predicate and the table's page compression are the two options the
            // Sql2005 test expects to vanish; under Sql2016 they appear after INCLUDE and after ON
            // "default".
            var index = new AstTableIndexNode(null) { Name = "IX_Orders_Status", Unique = true, FilterPredicate = "[Note] IS NULL" };
            index.Columns.Add(new AstTableIndexColumnNode(null) { Column = status, SortOrder = SortOrder.Desc });
            index.Includes.Add(new AstTableIndexLeafNode(null) { Column = note });
            table.Indexes.Add(index);
            return table;
        }

        [Fact]
        public void TableScriptCreatesTheTableWithItsKeysIdentityDefaultsForeignKeysAndIndexes()
        {
            string script = TableToPackageLowerer.EmitTableScript(Orders(), SqlServerVersion.Sql2016);

            Assert.Contains("CREATE TABLE [dbo].[Orders]", script);
            Assert.Contains("[OrderId] bigint IDENTITY(100,1) NOT NULL,", script);
            Assert.Contains("[Note] nvarchar(max) NULL,", script);
            Assert.Contains("[CustomerId] int NOT NULL", script);
            Assert.Contains("CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([OrderId] ASC)", script);
            Assert.Contains(") ON \"default\" WITH (DATA_COMPRESSION = PAGE)", script);
            // The default is expected as its own ALTER TABLE statement named DF_<table>_<column>,
            // which is why the creation-only script checked next contains no DEFAULT text.
            Assert.Contains("ALTER TABLE [dbo].[Orders] ADD CONSTRAINT [DF_Orders_Status] DEFAULT ('New') FOR [Status]", script);
            Assert.Contains("ALTER TABLE [dbo].[Orders] WITH CHECK ADD CONSTRAINT [FK_Orders_Customer_CustomerId] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customer] ([CustomerId])", script);
            Assert.Contains("CREATE UNIQUE NONCLUSTERED INDEX [IX_Orders_Status] ON [dbo].[Orders]", script);
            Assert.Contains("[Status] DESC", script);
            Assert.Contains(") INCLUDE ([Note]) WHERE [Note] IS NULL", script);
        }

        [Fact]
        public void CreationScriptLeavesOutDefaultsAndForeignKeysAndSql2005GetsNoCompressionOrFilter()
        {
            // The DoesNotContain checks cover both what this creation script leaves out (defaults,
            // foreign keys) and what the Sql2005 version drops (compression, the index WHERE
            // filter); the primary key must still be there.
            string script = TableToPackageLowerer.EmitTableCreationScript(Orders(), SqlServerVersion.Sql2005);

            Assert.DoesNotContain("DEFAULT", script);
            Assert.DoesNotContain("FOREIGN KEY", script);
            Assert.DoesNotContain("DATA_COMPRESSION", script);
            Assert.DoesNotContain("WHERE", script);
            Assert.Contains("CONSTRAINT [PK_Orders] PRIMARY KEY", script);
        }

        [Fact]
        public void OnlyStaticSourceRowsThatGiveTheIdentityGoBetweenIdentityInsertSwitches()
        {
            var table = Orders();
            var source = new AstTableStaticSourceNode(null) { Name = "Seed" };
            var row = new AstTableStaticSourceRowNode(null);
            // Columns[1] is Status, so this row gives no identity value and is expected as a plain
            // INSERT before any IDENTITY_INSERT switch.
            row.ColumnValues.Add(new AstTableStaticSourceColumnValueNode(null) { Column = table.Columns[1], Value = "'New'" });
            source.Rows.Add(row);
            row = new AstTableStaticSourceRowNode(null);
            // Columns[0] is OrderId, the identity column, so only this second row is expected
            // between SET IDENTITY_INSERT ON and OFF.
            row.ColumnValues.Add(new AstTableStaticSourceColumnValueNode(null) { Column = table.Columns[0], Value = "1" });
            row.ColumnValues.Add(new AstTableStaticSourceColumnValueNode(null) { Column = table.Columns[1], Value = "'Open'" });
            source.Rows.Add(row);

            string script = TableToPackageLowerer.GetStaticSourceInsertStatements(table.SchemaQualifiedName, true, source);

            Assert.Equal(
                "INSERT INTO [dbo].[Orders] ([Status]) VALUES ('New')\r\n" +
                "\r\nSET IDENTITY_INSERT [dbo].[Orders] ON\r\n" +
                "INSERT INTO [dbo].[Orders] ([OrderId],[Status]) VALUES (1,'Open')\r\n" +
                "\r\nSET IDENTITY_INSERT [dbo].[Orders] OFF\r\n",
                script.Replace(System.Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void IndexedViewIsScriptedAsAViewFollowedByItsIndex()
        {
            var table = Orders();
            // Setting an Indexed view on the same Orders model turns the script into a view: it
            // must start with CREATE VIEW ... WITH SCHEMABINDING and still carry the table's
            // unique index.
            table.View = new AstViewNode(null) { ViewType = ViewType.Indexed, SelectSql = "SELECT OrderId FROM dbo.OrderBase", EnableSchemaBinding = true };

            string script = TableToPackageLowerer.EmitTableScript(table, SqlServerVersion.Sql2016);

            Assert.StartsWith("CREATE VIEW [dbo].[Orders] WITH SCHEMABINDING", script);
            // Line endings are normalised to \n so the break between AS and the SELECT text
            // matches on any platform.
            Assert.Contains("AS\nSELECT OrderId FROM dbo.OrderBase", script.Replace("\r\n", "\n"));
            Assert.Contains("CREATE UNIQUE NONCLUSTERED INDEX [IX_Orders_Status] ON [dbo].[Orders]", script);
        }

        [Fact]
        public void DatabaseScriptHasItsFileGroupsThenPartitionFunctionsAndSchemes()
        {
            var database = new AstDatabaseNode(null) { Name = "Sales" };
            var primary = new AstDatabaseFileGroupNode(null) { Name = "PRIMARY" };
            primary.Files.Add(new AstDatabaseFileNode(null) { Name = "Sales_Data", FilePath = "/data/sales.mdf", Size = "50MB", MaximumSize = "UNLIMITED", FileGrowth = "10%" });
            database.FileGroups.Add(primary);
            var function = new AstPartitionFunctionNode(null) { Name = "pfYear", DataType = DbType.Int32, BoundarySide = BoundarySide.Right };
            function.BoundaryValues.Add(new AstPartitionFunctionBoundaryValueNode(null) { Value = "2020" });
            function.BoundaryValues.Add(new AstPartitionFunctionBoundaryValueNode(null) { Value = "2021" });
            database.PartitionFunctions.Add(function);
            // SingleFilegroup is set, and the expected text is ALL TO ([PRIMARY]), the filegroup
            // string used as given, brackets included.
            var scheme = new AstPartitionSchemeNode(null) { Name = "psYear", PartitionFunction = function, SingleFilegroup = true };
            scheme.Filegroups.Add(new AstPartitionSchemeFileGroupNode(null) { FileGroup = "[PRIMARY]" });
            database.PartitionSchemes.Add(scheme);

            string script = DatabaseToPackageLowerer.EmitDatabaseScript(database).Replace("\r\n", "\n");

            // StartsWith pins the CREATE DATABASE block to the start of the script, each file
            // option on its own comma-led line in the order NAME, FILENAME, SIZE, MAXSIZE,
            // FILEGROWTH.
            Assert.StartsWith("CREATE DATABASE Sales\nON PRIMARY\n( NAME='Sales_Data'\n,FILENAME='/data/sales.mdf'\n,SIZE=50MB\n,MAXSIZE=UNLIMITED\n,FILEGROWTH=10%\n )\n", script);
            Assert.Contains("CREATE PARTITION SCHEME psYear AS PARTITION pfYear ALL TO ([PRIMARY])", script);
            // The two boundary values are expected comma-joined in the order they were added, with
            // DbType.Int32 written as int.
            Assert.Contains("CREATE PARTITION FUNCTION pfYear(int) AS RANGE RIGHT FOR VALUES (2020,2021)", script);
        }
    }
}
