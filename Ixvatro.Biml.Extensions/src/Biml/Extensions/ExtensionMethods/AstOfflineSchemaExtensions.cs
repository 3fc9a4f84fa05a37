/*
 * Links an offline schema item to the live data source it describes. A query is derived from the
 * item's source, either its direct text or SELECT * over a table. That query is run through a
 * database provider chosen from the item's connection, and each reported column becomes an offline
 * column node. The sync check and the reload both fetch columns with a null timeout and treat a
 * null result as an unreadable source. The check compares columns by name and structure; the
 * reload replaces the stored columns.
 */
namespace Ixvatro.Biml.Extensions.ExtensionMethods
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Globalization;
    using System.Linq;
    using Ixvatro.Biml.Extensions.Database;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Connection;
    using Ixvatro.Languages.Biml.Metadata;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Utility.Database;
    using Ixvatro.Utility.Database.Specification;

    public static class AstOfflineSchemaExtensions
    {
        /// <summary>
        /// Compares a connection and command against the Offline Table definition.
        /// </summary>
        /// <param name="node">The offline table.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="command">The command.</param>
        public static bool IsMatch(this AstOfflineSchemaItemNode node, AstDbConnectionNode connection, string command)
        {
            // The command must equal the derived query exactly, because string == is ordinal and
            // case-sensitive, so "select * from t" does not match a generated "SELECT * FROM t".
            return node.Connection == connection && command == node.GetQuery();
        }

        /// <summary>
        /// Compares the offline table columns against the actual output columns from the source data.
        /// </summary>
        /// <param name="node">The offline table.</param>
        public static bool? IsSynchronizedWithDataSource(this AstOfflineSchemaItemNode node)
        {
            var remoteColumns = node.GetColumns(null);
            // A null result, meaning the columns could not be read, is passed on rather than
            // reported as out of sync.
            if (remoteColumns == null) return null;

            // The result is true only when the counts are equal and every remote name finds a
            // local column that StructureEquals it; three local and three remote columns with one
            // remote name missing locally returns false.
            if (node.Columns.Count != remoteColumns.Count) return false;

            foreach (var remoteColumn in remoteColumns)
            {
                var column = node.Columns.FirstOrDefault(i => i.Name == remoteColumn.Name);
                if (column == null || !column.StructureEquals(remoteColumn)) return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the offline table columns with the actual output columns from the source data.
        /// </summary>
        /// <param name="node">The offline table.</param>
        public static bool ReloadColumns(this AstOfflineSchemaItemNode node)
        {
            var remoteColumns = node.GetColumns(null);
            // The stored columns are cleared only after a successful fetch, so a failure leaves
            // them untouched; an item whose source yields no query gets an empty fetch and ends up
            // with no columns.
            if (remoteColumns == null) return false;
            node.Columns.Clear();
            foreach (var column in remoteColumns) node.Columns.Add(column);
            return true;
        }

        /// <summary>
        /// Gets the offline table columns with the actual output columns from the source data.
        /// </summary>
        /// <param name="node">The offline table.</param>
        /// <param name="timeOut">The query timeout.</param>
        public static IList<AstOfflineSchemaColumnNode> GetColumns(this AstOfflineSchemaItemNode node, int? timeOut)
        {
            var columns = new List<AstOfflineSchemaColumnNode>();
            // Without a connection there is nothing to query; null, not an empty list, is what
            // signals failure to callers.
            if (node.Connection == null) return null;

            try
            {
                var command = node.GetQuery();

                // A null query, from a source type GetQuery does not handle, returns the empty
                // list rather than null.
                if (command != null)
                {
                    using (var database = DatabaseProviderSelector.GetDatabaseProvider(node.Connection))
                    {
                        var properties = ExternalDataAccess.GetQuerySchema(database, command, null, timeOut);

                        foreach (var property in properties)
                        {
                            // The auto-increment flag becomes an IdentityIncrement of 1 when set
                            // and 0 otherwise; the other properties are copied across by name.
                            columns.Add(new AstOfflineSchemaColumnNode(node)
                            {
                                Name = property.Name,
                                Computed = property.ComputedText,
                                CustomType = property.CustomType,
                                DataType = property.DataType,
                                Default = property.DefaultExpression,
                                DoNotEmitOutputColumn = property.DoNotEmitOutputColumn,
                                IdentityIncrement = property.IsAutoIncrement ? 1 : 0,
                                IsKey = property.IsKey,
                                IsLong = property.IsLong,
                                IsNullable = property.IsNullable,
                                IsReadOnly = property.IsReadOnly,
                                IsRowVersion = property.IsRowVersion,
                                IsUnique = property.IsUnique,
                                Length = property.Length,
                                Ordinal = property.Ordinal,
                                Precision = property.Precision,
                                ProviderType = property.ProviderType,
                                RawDataType = property.RawDataType,
                                RawDataTypeId = property.RawDataTypeId,
                                RawLength = property.RawLength,
                                RawPrecision = property.RawPrecision,
                                RawScale = property.RawScale,
                                Scale = property.Scale,
                                SizeInBytes = property.SizeInBytes
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, whether from provider selection, the schema query or column
                // creation, becomes null, so callers see the same result as for a missing
                // connection.
                return null;
            }

            return columns;
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        /// <param name="node">The offline table to get the query from.</param>
        static string GetQuery(this AstOfflineSchemaItemNode node)
        {
            // Each source type is tested in turn and a later match overwrites the query; a source
            // of none of these types, or a table resource with no table, yields null.
            string query = null;

            var resourceNode = node.Source as AstDirectResourceNode;
            if(resourceNode != null)
            {
                query = resourceNode.Body;
            }

            var tableResourceNode = node.Source as AstTableResourceNode;
            if (tableResourceNode != null && tableResourceNode.Table != null)
            {
                query = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", tableResourceNode.Table.SchemaQualifiedName);
            }

            var astUnmanagedTableResourceNode = node.Source as AstUnmanagedTableResourceNode;
            if (astUnmanagedTableResourceNode != null && astUnmanagedTableResourceNode.Table != null)
            {
                var table = astUnmanagedTableResourceNode.Table;
                // The unmanaged table value is inserted in its string form, whereas the managed
                // table uses its SchemaQualifiedName.
                query = string.Format(CultureInfo.InvariantCulture, "SELECT * FROM {0}", table);
            }

            return query;
        }
    }
}
