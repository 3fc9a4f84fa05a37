/*
 * Adds extension methods to a database connection node that read schema and table metadata into
 * Biml schema and table nodes. Most overloads fill in defaults, such as ImportOptions.None or a
 * null time-out, and forward to a fuller overload. The real work happens in a few methods that
 * each create a SchemaImporter, run its import steps and read the result before the importer is
 * disposed. Methods that return tables import the schema node or nodes first and then the tables,
 * while ImportDb and ImportTableNodes return an ImportResults that also carries errors. Schema
 * names come from SchemaImporter.GetSchemaList or from the connection's database provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility;
using Ixvatro.Utility.Database;

namespace Ixvatro.Biml.CoreLowerer.SchemaManagement
{
    public static class ConnectionExtensions
    {
        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, IEnumerable<string> tableNames)
        {
            return GenerateTableNodes(connectionNode, databaseNode, schemaName, tableNames, (int?)null);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, IEnumerable<string> tableNames, int? timeOut)
        {
            return GenerateTableNodes(connectionNode, databaseNode, schemaName, tableNames, ImportOptions.None, timeOut);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName)
        {
            // The cast makes null pick the int? time-out overload; a bare null would also fit the
            // IEnumerable<string> tableNames overload with the same parameter count, and the call
            // would be ambiguous.
            return GenerateTableNodes(connectionNode, databaseNode, schemaName, (int?)null);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, int? timeOut)
        {
            // This overload takes no ImportOptions and uses the three-argument importer
            // constructor; the using declaration disposes the importer as the method returns,
            // after TableNodes has been read.
            using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, timeOut);

            // The named schema is imported first and then the parameterless ImportTableNodes runs;
            // every table-returning overload here keeps this schema-then-tables order.
            schemaImporter.ImportSchemaNode(schemaName);
            schemaImporter.ImportTableNodes();

            return schemaImporter.TableNodes;
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, IEnumerable<string> tableNames, ImportOptions importOptions)
        {
            return GenerateTableNodes(connectionNode, databaseNode, schemaName, tableNames, importOptions, (int?)null);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, IEnumerable<string> tableNames, ImportOptions importOptions, int? timeOut)
        {
            using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, importOptions, timeOut);

            schemaImporter.ImportSchemaNode(schemaName);
            // Passes the caller's table names instead of calling the parameterless
            // ImportTableNodes used by the schema-only overloads.
            schemaImporter.ImportTableNodes(tableNames);

            return schemaImporter.TableNodes;
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode)
        {
            return GenerateTableNodes(connectionNode, databaseNode, (int?)null);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, int? timeOut)
        {
            // Reads every schema name from the connection first, then imports tables for all of
            // them through the schema-list overload, with the same time-out for both steps.
            var schemas = SchemaImporter.GetSchemaList(connectionNode, timeOut);

            return GenerateTableNodes(connectionNode, databaseNode, schemas, timeOut);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, IEnumerable<string> schemaNames)
        {
            return GenerateTableNodes(connectionNode, databaseNode, schemaNames, (int?)null);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, IEnumerable<string> schemaNames, int? timeOut)
        {
            return GenerateTableNodes(connectionNode, databaseNode, schemaNames, ImportOptions.None, timeOut);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, IEnumerable<string> schemaNames, ImportOptions importOptions)
        {
            return GenerateTableNodes(connectionNode, databaseNode, schemaNames, importOptions, (int?)null);
        }

        public static IEnumerable<AstTableNode> GenerateTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, IEnumerable<string> schemaNames, ImportOptions importOptions, int? timeOut)
        {
            using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, importOptions, timeOut);

            // All listed schemas are imported before any tables are imported.
            schemaImporter.ImportSchemaNodes(schemaNames);
            schemaImporter.ImportTableNodes();

            return schemaImporter.TableNodes;
        }

        public static ImportResults ImportDb(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode)
        {
            return ImportDb(connectionNode, databaseNode, (int?)null);
        }

        public static ImportResults ImportDb(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, int? timeOut)
        {
            // Forwards empty strings as both filters; what they select is decided inside
            // SchemaImporter.ImportDb.
            return ImportDb(connectionNode, databaseNode, string.Empty, string.Empty, timeOut);
        }

        public static ImportResults ImportDb(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaFilter, string tableFilter)
        {
            return ImportDb(connectionNode, databaseNode, schemaFilter, tableFilter, (int?)null);
        }

        public static ImportResults ImportDb(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaFilter, string tableFilter, int? timeOut)
        {
            // Any exception from building the importer or importing is caught and turned into an
            // ImportResults, so this overload and the three that forward to it return errors as
            // data instead of throwing.
            try
            {
                using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, timeOut);

                schemaImporter.ImportDb(schemaFilter, tableFilter);

                return schemaImporter.ImportResults;
            }
            catch (Exception ex)
            {
                // Newlines in the message become " - " so the error stays on one line, e.g. "Login
                // failed" + NewLine + "Timeout" gives "Login failed - Timeout"; the object name is
                // left empty.
                var error = new ImportError(string.Empty, ex.Message.Replace(Environment.NewLine, " - "));
                var errors = new List<ImportError> { error };
                // Pairs the single error with empty table and schema lists, so enumerating
                // ImportedSchemas on this result yields nothing.
                return new ImportResults(new List<AstTableNode>(), new List<AstSchemaNode>(), errors);
            }
        }

        public static ImportResults ImportDb(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaFilter, string tableFilter, ImportOptions importOptions)
        {
            return ImportDb(connectionNode, databaseNode, schemaFilter, tableFilter, importOptions, (int?)null);
        }

        /// <summary>
        /// This overload has no try/catch, unlike the one without ImportOptions, so exceptions from
        /// the importer reach the caller.
        /// </summary>
        public static ImportResults ImportDb(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaFilter, string tableFilter, ImportOptions importOptions, int? timeOut)
        {
            using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, importOptions, timeOut);

            schemaImporter.ImportDb(schemaFilter, tableFilter);

            return schemaImporter.ImportResults;
        }

        public static ImportResults ImportTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schema, string tableFilter)
        {
            return ImportTableNodes(connectionNode, databaseNode, schema, tableFilter, (int?)null);
        }

        public static ImportResults ImportTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schema, string tableFilter, int? timeOut)
        {
            return ImportTableNodes(connectionNode, databaseNode, schema, tableFilter, ImportOptions.None, timeOut);
        }

        public static ImportResults ImportTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schema, string tableFilter, ImportOptions importOptions)
        {
            return ImportTableNodes(connectionNode, databaseNode, schema, tableFilter, importOptions, (int?)null);
        }

        public static ImportResults ImportTableNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schema, string tableFilter, ImportOptions importOptions, int? timeOut)
        {
            // Imports tables of one schema through the importer's filtered ImportTableNodes with
            // no separate schema-node step, and returns the importer's full ImportResults rather
            // than just the table nodes.
            using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, importOptions, timeOut);

            schemaImporter.ImportTableNodes(schema, tableFilter);

            return schemaImporter.ImportResults;
        }

        public static AstTableNode GenerateTableNode(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, string tableName)
        {
            return GenerateTableNode(connectionNode, databaseNode, schemaName, tableName, (int?)null);
        }

        public static AstTableNode GenerateTableNode(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, string tableName, int? timeOut)
        {
            return GenerateTableNode(connectionNode, databaseNode, schemaName, tableName, ImportOptions.None, timeOut);
        }

        public static AstTableNode GenerateTableNode(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, string tableName, ImportOptions importOptions)
        {
            return GenerateTableNode(connectionNode, databaseNode, schemaName, tableName, importOptions, (int?)null);
        }

        public static AstTableNode GenerateTableNode(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName, string tableName, ImportOptions importOptions, int? timeOut)
        {
            using var schemaImporter = new SchemaImporter(connectionNode, databaseNode, importOptions, timeOut);

            schemaImporter.ImportSchemaNode(schemaName);
            schemaImporter.ImportTableNode(tableName);

            // First throws InvalidOperationException if TableNodes is empty; if several nodes are
            // present, only the first is returned.
            return schemaImporter.TableNodes.First();
        }

        /// <summary>
        /// Builds the node in memory only: the connection is not used, null is passed as the
        /// constructor argument, and only Name and Database are set.
        /// </summary>
        public static AstSchemaNode GenerateSchemaNode(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, string schemaName)
        {
            var schemaNode = new AstSchemaNode(null)
            {
                Name = schemaName,
                Database = databaseNode
            };

            return schemaNode;
        }

        /// <summary>
        /// An iterator, so no node is built until the result is enumerated; each enumeration builds
        /// fresh schema nodes, one per name in input order, duplicates included.
        /// </summary>
        public static IEnumerable<AstSchemaNode> GenerateSchemaNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, IEnumerable<string> schemaNames)
        {
            foreach (var schemaName in schemaNames)
            {
                yield return GenerateSchemaNode(connectionNode, databaseNode, schemaName);
            }
        }

        public static IEnumerable<AstSchemaNode> GenerateSchemaNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode)
        {
            return GenerateSchemaNodes(connectionNode, databaseNode, (int?)null);
        }

        public static IEnumerable<AstSchemaNode> GenerateSchemaNodes(this AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, int? timeOut)
        {
            // The schema list is fetched from the database when this method runs, while the nodes
            // themselves are built lazily by the iterator overload.
            var schemas = SchemaImporter.GetSchemaList(connectionNode, timeOut);

            return GenerateSchemaNodes(connectionNode, databaseNode, schemas);
        }

        public static IEnumerable<string> GetSchemaList(this AstDbConnectionNode connectionNode)
        {
            return GetSchemaList(connectionNode, (int?)null);
        }

        public static IEnumerable<string> GetSchemaList(this AstDbConnectionNode connectionNode, int? timeOut)
        {
            // Asks the provider chosen for this connection for its schema names, passing null as
            // the first argument and the time-out unchanged.
            return DatabaseProviderSelector.GetDatabaseProvider(connectionNode).GetSchemaList(null, timeOut);
        }
    }
}
