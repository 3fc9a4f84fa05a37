/*
 * Builds small schemas on live PostgreSQL and MariaDB servers with the Npgsql and MySqlConnector
 * drivers, then imports them back through a connection node's GetDatabaseSchema and checks the
 * table nodes that come out. Setting reads each host, user and password from the environment, and
 * Run executes setup statements on a connection it opens and disposes. AssertImported holds the
 * checks that both engines' full imports must pass. Each database test drops and recreates its own
 * database before it imports, so no test depends on what an earlier run left behind. The last
 * tests check which provider the registry picks and how a failed connection is reported.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Ixvatro.Biml.CoreLowerer.SchemaManagement;
using Ixvatro.Biml.Extensions;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Providers;
using MySqlConnector;
using Npgsql;
using Xunit;

namespace Ixvatro.Tests.BimlExtensions
{
    /// <summary>
    /// Imports databases that the tests create on the PostgreSQL and MariaDB servers of this
    /// machine (.ci/run starts them). Host, user and password come from IXVATRO_PG_* and
    /// IXVATRO_MARIADB_* when set.
    /// </summary>
    public class SchemaImportTests
    {
        /// <summary>
        /// Shared database name. The other PostgreSQL tests add a suffix to it, so each of them
        /// works in a database of its own.
        /// </summary>
        private const string Database = "ixvatro_import";

        /// <summary>
        /// customer has a non-null int key, a required varchar(50) and a nullable varchar(200),
        /// which AssertImported checks column by column.
        /// </summary>
        private const string CreateCustomer = "CREATE TABLE customer (id int PRIMARY KEY, name varchar(50) NOT NULL, note varchar(200))";

        /// <summary>
        /// orders has a foreign key to customer, so it must be created after customer.
        /// AssertImported expects customer_id to come back as a table-reference column.
        /// </summary>
        private const string CreateOrders = "CREATE TABLE orders (id bigint PRIMARY KEY, customer_id int NOT NULL, amount decimal(10,2), FOREIGN KEY (customer_id) REFERENCES customer(id))";

        /// <summary>
        /// AssertImported looks this index up by its name.
        /// </summary>
        private const string CreateOrdersIndex = "CREATE INDEX ix_orders_customer ON orders (customer_id)";

        private static string Setting(string name, string fallback)
        {
            // Only an unset variable falls back. A variable that is set to an empty string is
            // returned as empty.
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        private static void Run(DbConnection connection, params string[] statements)
        {
            // Disposing the connection here means each call needs a fresh connection object, and
            // callers never reuse one after Run.
            using (connection)
            {
                connection.Open();
                foreach (var statement in statements)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        // Statements run in order on one connection and no transaction is opened
                        // here, so a statement that throws stops the ones after it.
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static void AssertImported(ImportResults results, string schemaName)
        {
            // Import errors are checked first, so a failed import shows its errors rather than a
            // missing table.
            Assert.Empty(results.ImportErrors);
            // Single fails if the table is absent or appears more than once.
            var customer = results.TableNodes.Single(item => item.Name == "customer");
            var orders = results.TableNodes.Single(item => item.Name == "orders");
            // The expected schema is whatever was passed in: public for PostgreSQL, and the
            // database name for MariaDB.
            Assert.Equal(schemaName, customer.Schema.Name);

            // Columns must keep their definition order, because the checks below index them by
            // position.
            Assert.Equal(new[] { "id", "name", "note" }, customer.Columns.Select(item => item.Name));
            Assert.Equal(DbType.Int32, customer.Columns[0].DataType);
            Assert.False(customer.Columns[0].IsNullable);
            Assert.Equal(DbType.String, customer.Columns[1].DataType);
            Assert.Equal(50, customer.Columns[1].Length);
            Assert.False(customer.Columns[1].IsNullable);
            Assert.True(customer.Columns[2].IsNullable);
            // The only key must be a primary key node whose single column is id.
            Assert.Equal("id", Assert.IsType<AstTablePrimaryKeyNode>(Assert.Single(customer.Keys)).Columns.Single().Column.Name);

            Assert.Equal(DbType.Int64, orders.Columns[0].DataType);
            Assert.Equal(DbType.Decimal, orders.Columns[2].DataType);
            Assert.Equal(10, orders.Columns[2].Precision);
            Assert.Equal(2, orders.Columns[2].Scale);
            // A foreign-key column is imported as a table-reference column node, and its Table
            // must be the imported customer.
            var reference = Assert.IsType<AstTableColumnTableReferenceNode>(orders.Columns[1]);
            Assert.Equal("customer_id", reference.Name);
            Assert.Equal("customer", reference.Table.Name);
            var index = orders.Indexes.Single(item => item.Name == "ix_orders_customer");
            Assert.Equal(new[] { "customer_id" }, index.Columns.Select(item => item.Column.Name));
        }

        [Fact]
        public void ImportsAPostgreSqlDatabaseIntoTableNodes()
        {
            // The defaults suit a local server. The same values are reused in the OLE DB
            // connection string below.
            string host = Setting("IXVATRO_PG_HOST", "localhost"), user = Setting("IXVATRO_PG_USER", "postgres"), password = Setting("IXVATRO_PG_PASSWORD", "postgres");
            string server = string.Format("Host={0};Username={1};Password={2}", host, user, password);
            // Both statements run from the postgres database, because a database can't be dropped
            // while the connection is in it. WITH (FORCE) ends any other sessions still in the
            // database.
            Run(new NpgsqlConnection(server + ";Database=postgres"), "DROP DATABASE IF EXISTS " + Database + " WITH (FORCE)", "CREATE DATABASE " + Database);
            // Creation order matters here: orders references customer, and the index needs orders.
            Run(new NpgsqlConnection(server + ";Database=" + Database), CreateCustomer, CreateOrders, CreateOrdersIndex);

            // The import goes through an OLE DB connection node with its own provider string, not
            // through the Npgsql connection used for setup.
            var connection = new AstOleDbConnectionNode(null)
            {
                Name = "Pg",
                ConnectionString = string.Format("Provider=PGNP.1;Data Source={0};User ID={1};Password={2};Initial Catalog={3}", host, user, password, Database),
            };

            // Only the public schema is imported.
            AssertImported(connection.GetDatabaseSchema(new[] { "public" }, null, ImportOptions.None), "public");
        }

        [Fact]
        public void LeavesPostgreSqlViewsOutWhenViewsAreExcluded()
        {
            // A database of its own: dropping it WITH (FORCE) would end the pooled connections
            // of the other PostgreSQL test.
            string host = Setting("IXVATRO_PG_HOST", "localhost"), user = Setting("IXVATRO_PG_USER", "postgres"), password = Setting("IXVATRO_PG_PASSWORD", "postgres");
            // The _views suffix gives this test the database of its own that the comment above
            // calls for.
            string server = string.Format("Host={0};Username={1};Password={2}", host, user, password), database = Database + "_views";
            Run(new NpgsqlConnection(server + ";Database=postgres"), "DROP DATABASE IF EXISTS " + database + " WITH (FORCE)", "CREATE DATABASE " + database);
            // The view reads from customer, so the import has a view on hand to leave out.
            Run(new NpgsqlConnection(server + ";Database=" + database), CreateCustomer, "CREATE VIEW customer_name AS SELECT id, name FROM customer");

            var connection = new AstOleDbConnectionNode(null)
            {
                Name = "Pg",
                ConnectionString = string.Format("Provider=PGNP.1;Data Source={0};User ID={1};Password={2};Initial Catalog={3}", host, user, password, database),
            };

            ImportResults results = connection.GetDatabaseSchema(new[] { "public" }, null, ImportOptions.ExcludeViews);

            Assert.Empty(results.ImportErrors);
            // With ExcludeViews set, customer must be the only table node.
            Assert.Equal("customer", Assert.Single(results.TableNodes).Name);
        }

        [Fact]
        public void APostgreSqlImportLeavesNoConnectionOpen()
        {
            // Unpooled, so a closed connection ends its server session; DROP DATABASE without
            // FORCE fails while a session is still in the database.
            string host = Setting("IXVATRO_PG_HOST", "localhost"), user = Setting("IXVATRO_PG_USER", "postgres"), password = Setting("IXVATRO_PG_PASSWORD", "postgres");
            // The _close suffix keeps this test's database apart from the other tests' databases.
            string server = string.Format("Host={0};Username={1};Password={2}", host, user, password), database = Database + "_close";
            Run(new NpgsqlConnection(server + ";Database=postgres"), "DROP DATABASE IF EXISTS " + database + " WITH (FORCE)", "CREATE DATABASE " + database);
            // Without pooling, the setup session ends when Run disposes its connection, so it
            // can't block the drop at the end.
            Run(new NpgsqlConnection(server + ";Pooling=false;Database=" + database), CreateCustomer);
            // The import's connection string asks for no pooling too.
            var connection = new AstOleDbConnectionNode(null)
            {
                Name = "Pg",
                ConnectionString = string.Format("Provider=PGNP.1;Data Source={0};User ID={1};Password={2};Initial Catalog={3};Pooling=false", host, user, password, database),
            };

            // A full import and a single-table GenerateTableNode call both run before the drop, so
            // each of them must close what it opened.
            Assert.Empty(connection.GetDatabaseSchema(new[] { "public" }, null, ImportOptions.None).ImportErrors);
            Assert.Equal("customer", connection.GenerateTableNode(null, "public", "customer").Name);

            // A plain DROP DATABASE throws while any session from the two calls above is still
            // connected. That exception is what fails the test.
            Run(new NpgsqlConnection(server + ";Database=postgres"), "DROP DATABASE " + database);
        }

        [Fact]
        public void ImportsAMariaDbDatabaseIntoTableNodes()
        {
            // MariaDB has its own variables and defaults.
            string host = Setting("IXVATRO_MARIADB_HOST", "localhost"), user = Setting("IXVATRO_MARIADB_USER", "ixvatro"), password = Setting("IXVATRO_MARIADB_PASSWORD", "ixvatro");
            string server = string.Format("Server={0};User ID={1};Password={2}", host, user, password);
            // This connection names no database, so it can drop and recreate the target database.
            // No FORCE is used.
            Run(new MySqlConnection(server), "DROP DATABASE IF EXISTS " + Database, "CREATE DATABASE " + Database);
            // As with PostgreSQL, customer is created before orders so the foreign key can
            // resolve.
            Run(new MySqlConnection(server + ";Database=" + Database), CreateCustomer, CreateOrders, CreateOrdersIndex);

            // The provider name is the invariant name the MySQL provider is registered under (the
            // test project's App.config registers MySqlConnector's factory for it).
            var connection = new AstAdoNetConnectionNode(null)
            {
                Name = "Maria",
                Provider = "MySql.Data.MySqlClient",
                ConnectionString = server + ";Database=" + Database,
            };

            // The database name is passed both as the schema to import and as the schema name
            // AssertImported expects.
            AssertImported(connection.GetDatabaseSchema(new[] { Database }, null, ImportOptions.None), Database);
        }

        [Fact]
        public void TheProviderRegistryPicksTheAceProviderForAnAceOleDbConnection()
        {
            // Given the OleDb invariant name, the ACE provider name and the OleDb provider type,
            // the factory must return a MicrosoftAceOleDbProvider.
            Assert.IsType<MicrosoftAceOleDbProvider>(SchemaProviderFactory.GetDatabasePlugin("System.Data.OleDb", "Microsoft.ACE.OLEDB.12.0", string.Empty, ProviderType.OleDb, ConsumerType.Source));
        }

        [Fact]
        public void ABadConnectionStringEndsInOneImportError()
        {
            // The connection string points at port 1 with Timeout=2, and connecting to it is
            // expected to fail within seconds.
            var connection = new AstOleDbConnectionNode(null)
            {
                Name = "Nowhere",
                ConnectionString = "Provider=PGNP.1;Data Source=localhost;Port=1;User ID=nobody;Password=none;Initial Catalog=none;Timeout=2",
            };

            // This overload takes only the options, with no schema list.
            ImportResults results = connection.GetDatabaseSchema(ImportOptions.None);

            // A connection failure must come back as exactly one import error rather than as a
            // thrown exception.
            ImportError error = Assert.Single(results.ImportErrors);
            // The error belongs to no object, so its ObjectName is empty.
            Assert.Equal(string.Empty, error.ObjectName);
            Assert.Contains("Failed to connect", error.ErrorMessage);
            // No table nodes are returned after a failed connection.
            Assert.Empty(results.TableNodes);
        }
    }
}
