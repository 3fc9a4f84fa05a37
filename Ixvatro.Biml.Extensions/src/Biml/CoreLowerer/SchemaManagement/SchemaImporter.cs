/*
 * Reads a live database's catalog through a provider picked from a connection node and turns it
 * into schema, table, column, key, index and view nodes. Each constructor opens the provider and
 * loads the constraint, index and view lists once; these lists are then shared by every later
 * table import. The callers add schemas first, then tables; each table is built from its column
 * list, and then its indexes, keys and view are attached from the cached lists. GetDatabaseSchema
 * instead reads all columns in one provider call and returns its own result lists. Most provider
 * failures are recorded in SchemaErrors and do not stop the import.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ixvatro.Flow.FlowFramework.Events.Specification;
using Ixvatro.Flow.FlowFramework.Events.Specification.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Utility.Core.Biml;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Database.Providers;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.Extensions;

#endregion Using Directives


namespace Ixvatro.Biml.CoreLowerer.SchemaManagement
{
    public class SchemaImporter : IDisposable
    {

        /// <summary>
        /// One row per constraint column, loaded in the constructor and read by ProcessKeys,
        /// ProcessForeignKey and ProcessAllIndexes; null when retrieval failed, which makes all
        /// three skip constraint handling.
        /// </summary>
        private readonly IEnumerable<ConstraintSpecification> _constraintInfos;
        /// <summary>
        /// Index rows cached for the whole importer; null when retrieval failed, in which case
        /// index processing returns at once.
        /// </summary>
        private readonly IEnumerable<IndexSpecification> _indexInfos;
        /// <summary>
        /// View definitions cached for the whole importer; null when retrieval failed or was
        /// unsupported, which disables view attachment.
        /// </summary>
        private readonly IEnumerable<ViewSpecification> _viewInfos;
        private readonly ImportOptions _importOptions;
        private readonly IDatabaseProvider _dbProvider;
        /// <summary>
        /// Schemas gathered so far; ImportTableNodes walks this set, so schemas must be imported
        /// before tables.
        /// </summary>
        private readonly HashSet<AstSchemaNode> _schemaNodes = new HashSet<AstSchemaNode>();
        /// <summary>
        /// Tables gathered across all ImportTableNodes and ImportTableNode calls; this set is
        /// returned through TableNodes and ImportResults.
        /// </summary>
        private readonly HashSet<AstTableNode> _tableNodes = new HashSet<AstTableNode>();
        private readonly AstDatabaseNode _databaseNode;

        /// <summary>
        /// Errors accumulate across the constructor and every later call, and the list is never
        /// cleared; ImportResults and GetDatabaseSchema hand back this same list.
        /// </summary>
        public IList<ImportError> SchemaErrors { get; private set; }
        /// <summary>
        /// Passed to every provider call except GetDatabaseSchema, which takes its own timeout
        /// argument.
        /// </summary>
        private readonly int? _timeOut;

        public SchemaImporter(AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, int? timeOut)
            : this(connectionNode, databaseNode, ImportOptions.None, timeOut)
        {
        }

        public SchemaImporter(AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, ImportOptions importOptions, int? timeOut)
        {
            // SchemaErrors must be created before the Get* calls below, because each of them
            // records its failures in that list instead of throwing.
            _timeOut = timeOut;

            _dbProvider = DatabaseProviderSelector.GetDatabaseProvider(connectionNode);
            _dbProvider.Mode = ConsumerType.Source;
            _dbProvider.Open();

            _importOptions = importOptions;
            _databaseNode = databaseNode;
            SchemaErrors = new List<ImportError>();

            // Passes null for both schema and table filters, leaving it to the provider how these
            // lists are scoped.
            _constraintInfos = GetConstraints(null, null);
            _indexInfos = GetIndexes(null, null);
            _viewInfos = GetViews(null, null);
        }

        /// <summary>
        /// Import Db based on provided schema and list of tables. If table list is null, all tables will be imported
        /// For most common flows use ImportDb instead for better performance.
        /// </summary>
        /// <param name="connectionNode"></param>
        /// <param name="databaseNode"></param>
        /// <param name="importOptions"></param>
        /// <param name="includedTables"></param>
        /// <param name="includedSchemas"></param>
        /// <param name="timeOut"></param>
        public SchemaImporter(AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, ImportOptions importOptions, IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, int? timeOut)
        {
            // Same setup as the previous constructor, but the cached constraint, index and view
            // lists are narrowed by the given schema and table names.
            _timeOut = timeOut;
            _dbProvider = DatabaseProviderSelector.GetDatabaseProvider(connectionNode);
            _dbProvider.Mode = ConsumerType.Source;
            _dbProvider.Open();

            _databaseNode = databaseNode;
            SchemaErrors = new List<ImportError>();

            // Run after SchemaErrors exists; _importOptions is set only afterwards, which is
            // harmless because none of these calls reads the options.
            _constraintInfos = GetConstraints(includedSchemas, includedTables);
            _indexInfos = GetIndexes(includedSchemas, includedTables);
            _viewInfos = GetViews(includedSchemas, includedTables);

            _importOptions = importOptions;
        }

        /// <summary>
        /// Import Db based on provided schema and list of tables. If table list is null, all tables will be imported
        /// For most common flows use ImportDb instead for better performance.
        /// </summary>
        /// <param name="connectionNode"></param>
        /// <param name="databaseNode"></param>
        /// <param name="importOptions"></param>
        /// <param name="includedTables"></param>
        /// <param name="includedSchemas"></param>
        /// <param name="constraintInfos"></param>
        /// <param name="timeOut"></param>
        public SchemaImporter(AstDbConnectionNode connectionNode, AstDatabaseNode databaseNode, ImportOptions importOptions, IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, IEnumerable<ConstraintSpecification> constraintInfos, int? timeOut)
        {
            _timeOut = timeOut;
            _dbProvider = DatabaseProviderSelector.GetDatabaseProvider(connectionNode);
            _dbProvider.Mode = ConsumerType.Source;
            _dbProvider.Open();

            _databaseNode = databaseNode;
            SchemaErrors = new List<ImportError>();

            // The caller supplies the constraints, so they are not fetched here; a null argument
            // disables key and foreign-key handling just as a failed retrieval would.
            _constraintInfos = constraintInfos;
            _indexInfos = GetIndexes(includedSchemas, includedTables);
            _viewInfos = GetViews(includedSchemas, includedTables);
            _importOptions = importOptions;
        }

        /// <summary>
        /// Closes the provider connection the constructor opened.
        /// </summary>
        public void Dispose()
        {
            // Closes the provider opened in the constructor; no later call that touches the
            // database will work after this.
            _dbProvider.Dispose();
        }

        public ImportResults ImportResults
        {
            get
            {
                // Builds a new result object on each read, wrapping the live sets and the error
                // list rather than a snapshot.
                return new ImportResults(TableNodes, SchemaNodes, SchemaErrors);
            }
        }
        public HashSet<AstSchemaNode> SchemaNodes
        {
            get
            {
                return _schemaNodes;
            }
        }

        public HashSet<AstTableNode> TableNodes
        {
            get
            {
                return _tableNodes;
            }
        }

        public void ImportDb(string schemaFilter, string tableFilter)
        {
            // Schemas must be loaded first, since the table import only looks inside schemas
            // already in SchemaNodes.
            ImportSchemaNodes(schemaFilter);
            ImportTableNodes(tableFilter);
        }

        public IList<Tuple<string, string, bool>> ImportTableSummary()
        {
            try
            {
                // Returns whatever the provider builds. When views are excluded, the provider is
                // told so via the flag.
                return _dbProvider.GetDatabaseSummary(HasImportOption(ImportOptions.ExcludeViews), _timeOut);
            }
            catch (DbException e)
            {
                // Newlines in the provider message become " - " so each error stays on one line.
                SchemaErrors.Add(new ImportError("TableList", "The schema and table list could not be retrieved. " +
                                                              e.Message.Replace(Environment.NewLine, " - ")));
            }

            // Reached only after a DbException; callers must handle a null result.
            return null;
        }

        public void ImportSchemaNodes(string schemaFilter)
        {
            // GetSchemaList returns null on a DbException, and the overload below treats that as
            // no schemas.
            var schemaList = GetSchemaList(schemaFilter);
            ImportSchemaNodes(schemaList);
        }

        public void ImportSchemaNodes(IEnumerable<string> schemaList)
        {
            // A null list, for example after a failed schema lookup, leaves SchemaNodes unchanged.
            if (schemaList != null)
            {
                // Each name gets a new node object from CreateSchemaNode.
                foreach (var schemaName in schemaList)
                {
                    // Remove Hidden schemas as they can clobber reference lookups
                    if (_dbProvider.HiddenSchemaNames.Contains(schemaName, StringComparer.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // The comparison is case-insensitive, so a schema listed with different casing
                    // is still skipped.
                    _schemaNodes.Add(CreateSchemaNode(schemaName));
                }
            }
        }

        public void ImportSchemaNode(string schemaName)
        {
            // Unlike ImportSchemaNodes, this does not filter out hidden schema names.
            _schemaNodes.Add(CreateSchemaNode(schemaName));
        }

        public void ImportTableNodes(string schema, string tableFilter)
        {
            // The new schema is added to the shared set, so the call below imports tables for
            // every schema in SchemaNodes, not only this one.
            _schemaNodes.Add(CreateSchemaNode(schema));
            ImportTableNodes(tableFilter);
        }

        public void ImportTableNodes(string tableFilter)
        {
            foreach (AstSchemaNode schemaNode in SchemaNodes)
            {
                // A failed table lookup yields an empty list, so that schema contributes nothing
                // and one error is recorded.
                var tables = GetTableList(schemaNode.Name, tableFilter);
                foreach (string tableName in tables)
                {
                    try
                    {
                        // Any exception from building one table is caught, so a single bad table
                        // does not stop the rest.
                        _tableNodes.Add(ImportTableNode(schemaNode, tableName));
                    }
                    catch (Exception ex)
                    {
                        // The error key is the schema node's string form, a dot, and the table
                        // name.
                        SchemaErrors.Add(new ImportError(String.Format(CultureInfo.CurrentCulture, @"{0}.{1}", schemaNode, tableName),
                                                         ex.Message.Replace(Environment.NewLine, " - ")));
                    }
                }
            }
        }

        public void ImportTableNodes(IEnumerable<string> tables)
        {
            foreach (AstSchemaNode schemaNode in SchemaNodes)
            {
                // Every name is tried in every schema in SchemaNodes; a table missing from one
                // schema shows up here only if the provider throws a DbException.
                foreach (string tableName in tables)
                {
                    try
                    {
                        _tableNodes.Add(ImportTableNode(schemaNode, tableName));
                    }
                    catch (DbException ex)
                    {
                        // Only DbException is caught here; any other exception ends the whole loop
                        // and reaches the caller.
                        SchemaErrors.Add(new ImportError(String.Format(CultureInfo.CurrentCulture, @"{0}.{1}", schemaNode, tableName), ex.Message));
                    }
                }
            }
        }

        public void ImportTableNodes()
        {
            foreach (AstSchemaNode schemaNode in SchemaNodes)
            {
                // No filter is passed, so the provider's full table list for the schema is used.
                var tables = GetTableList(schemaNode.Name);

                foreach (string tableName in tables)
                {
                    try
                    {
                        _tableNodes.Add(ImportTableNode(schemaNode, tableName));
                    }
                    catch (DbException ex)
                    {
                        SchemaErrors.Add(new ImportError(String.Format(CultureInfo.CurrentCulture, @"{0}.{1}", schemaNode, tableName),
                                                         ex.Message));
                    }
                }
            }
        }

        public void ImportTableNode(string tableName)
        {
            // The name is tried in each known schema, and a table node is added for each schema
            // whose import succeeds.
            foreach (AstSchemaNode schemaNode in SchemaNodes)
            {
                try
                {
                    _tableNodes.Add(ImportTableNode(schemaNode, tableName));
                }
                catch (DbException ex)
                {
                    SchemaErrors.Add(new ImportError(String.Format(CultureInfo.CurrentCulture, @"{0}.{1}", schemaNode, tableName),
                                                     ex.Message));
                }
                catch (NotSupportedException)
                {
                    // skip this type
                }
            }
        }

        public ImportResults GetDatabaseSchema(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            return GetDatabaseSchema(includedSchemas, includedTables, false, null);
        }

        public ImportResults GetDatabaseSchema(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool addColumnAnnotations, int? timeOut)
        {
            // A SAS local provider builds the whole result itself, so none of the logic below runs
            // for it.
            SasLocalOleDbProvider sas = _dbProvider as SasLocalOleDbProvider;

            if (sas != null)
            {
                return sas.GetDatabaseSchema(includedSchemas, includedTables, timeOut);
            }

            // Results go into local lists rather than SchemaNodes and TableNodes, so this call
            // leaves the importer's accumulated sets unchanged.
            List<AstSchemaNode> schemaNodes = new List<AstSchemaNode>();
            List<AstTableNode> tableNodes = new List<AstTableNode>();

            try
            {
                // One call brings back every schema, table and column, instead of one GetSchema
                // call per table as in the ImportTableNodes path.
                DatabaseSpecification dbSpec = _dbProvider.GetTableColumns(includedSchemas, includedTables, HasImportOption(ImportOptions.ExcludeViews), timeOut);
                

                foreach (SchemaSpecification schema in dbSpec.Schemas)
                {
                    // Built the same way as CreateSchemaNode, but with the schema name reported by
                    // the provider.
                    AstSchemaNode schemaNode = new AstSchemaNode(null) { Name = schema.Name, Database = _databaseNode, ForceDisableIncrementalChangeTracking = true};
                    schemaNodes.Add(schemaNode);

                    foreach (TableSpecification table in schema.Tables)
                    {
                        // Unlike CreateTableNode, this also copies the table's compression level.
                        AstTableNode tableNode = new AstTableNode(null) { Name = table.Name, Schema = schemaNode, ForceDisableIncrementalChangeTracking = true, CompressionType = table.CompressionLevel};
                        tableNodes.Add(tableNode);

                        foreach (IColumnTypeSpecification columnSpec in table.Columns)
                        {
                            // No defaults mapping is passed, so columns imported through this path
                            // never receive a Default value.
                            AstTableColumnBaseNode columnNode = GetTableColumn(schemaNode.Name, tableNode, columnSpec, null, addColumnAnnotations);
                            tableNode.Columns.Add(columnNode);

                            // Only the fact of auto-increment is known, so seed and increment are
                            // both set to 1 whatever the database actually uses; for example, an
                            // identity starting at 1000 by 10 still comes out as seed 1, increment
                            // 1.
                            if (columnSpec.IsAutoIncrement && !HasImportOption(ImportOptions.ExcludeIdentity))
                            {
                                columnNode.IdentityIncrement = 1;
                                columnNode.IdentitySeed = 1;
                            }
                        }

                        // Indexes are added first so that ProcessKeys can look among them for a
                        // clustered index; this path uses ProcessAllIndexes, which leaves out
                        // indexes that share their name with a primary or unique key.
                        ProcessAllIndexes(schemaNode, tableNode);
                        ProcessKeys(schemaNode, tableNode);
                        ProcessViews(schemaNode, tableNode);
                    }
                }
            }
            catch (DbException ex)
            {
                // Nodes built before the failure are kept and returned together with this error.
                SchemaErrors.Add(new ImportError("TableList", "The table list could not be retrieved. " + ex.Message.Replace(Environment.NewLine, " - ")));
            }

            return new ImportResults(tableNodes, schemaNodes, SchemaErrors);
        }

        public IEnumerable<ConstraintSpecification> GetConstraints(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            try
            {
                // Failures are recorded and yield null, which callers treat as "no constraint
                // data".
                return _dbProvider.RetrieveConstraintList(includedSchemas, includedTables, _timeOut);
            }
            catch (DbException ex)
            {
                SchemaErrors.Add(new ImportError("Constraints", "Constraints could not be retrieved. " + ex.Message));
            }
            catch (NotSupportedException ex)
            {
                SchemaErrors.Add(new ImportError("Constraints", "Constraints could not be retrieved. " + ex.Message));
            }

            return null;
        }


        public void ProcessAllIndexes(AstSchemaNode schemaNode, AstTableNode tableNode)
        {
            // Leaves the table without indexes when indexes are excluded or could not be loaded.
            if (HasImportOption(ImportOptions.ExcludeIndex) || _indexInfos == null)
            {
                return;
            }

            IEnumerable<IndexSpecification> indexesForTable = _indexInfos.Where(item => item.SchemaName == schemaNode.Name && item.TableName == tableNode.Name);
            foreach (IndexSpecification indexInfo in indexesForTable)
            {
                // An index of the same name already on the table is left as it is.
                AstTableIndexNode index = tableNode.Indexes.FirstOrDefault(item => item.Name == indexInfo.IndexName);
                if (index != null)
                {
                    continue;
                }

                // An index whose name matches a primary key or unique constraint of this table is
                // skipped, which keeps indexes from duplicating those keys when ProcessKeys later
                // adds them.
                if (_constraintInfos != null && _constraintInfos.Any(i =>
                        i.TableSchema == schemaNode.Name &&
                        i.TableName == tableNode.Name &&
                        i.ConstraintName == indexInfo.IndexName &&
                       (i.ConstraintType == "PRIMARY KEY" || i.ConstraintType == "UNIQUE")))
                {
                    continue;
                }


                index = new AstTableIndexNode(tableNode)
                {
                    Name = indexInfo.IndexName,
                    Clustered = indexInfo.IndexIsClustered,
                    FillFactor = indexInfo.IndexFillFactor,
                    IgnoreDupKey = indexInfo.IndexIgnoreDupKey,
                    Unique = indexInfo.IndexIsUnique,
                    FilterPredicate = indexInfo.FilterPredicate,
                    ForceDisableIncrementalChangeTracking = true
                };
                tableNode.Indexes.Add(index);

                // Index columns are fetched from the provider per index; a failure records an
                // error and yields an empty sequence, so the index is kept with no columns.
                foreach (IndexColumnTypeSpecification indexColumnTypeSpecification in
                    GetIndexColumns(schemaNode.Name, tableNode.Name, index.Name))
                {
                    // Included columns become leaf nodes under Includes; key columns go under
                    // Columns with their sort direction.
                    if (indexColumnTypeSpecification.IsIncluded)
                    {
                        AstTableIndexLeafNode indexLeafNode = new AstTableIndexLeafNode(index)
                        {
                            Column = tableNode.Columns.FirstOrDefault(item => item.Name == indexColumnTypeSpecification.ColumnName)
                        };
                        index.Includes.Add(indexLeafNode);
                    }
                    else
                    {
                        AstTableIndexColumnNode indexColumnNode = new AstTableIndexColumnNode(index)
                        {
                            Column = tableNode.Columns.FirstOrDefault(item => item.Name == indexColumnTypeSpecification.ColumnName),
                            SortOrder = indexColumnTypeSpecification.IsSortAscending ? SortOrder.Asc : SortOrder.Desc
                        };

                        index.Columns.Add(indexColumnNode);
                    }
                }
            }
        }

        private AstTableNode ImportTableNode(AstSchemaNode schemaNode, string tableName)
        {
            // The node starts detached (null parent) and is tied to the schema only through its
            // Schema property.
            AstTableNode tableNode = CreateTableNode(tableName, schemaNode);
            Dictionary<string, string> columnDefaultsMapping = null;

            try
            {
                // Defaults are optional. If the provider fails or does not support this lookup,
                // the mapping stays null and no column gets a Default.
                columnDefaultsMapping = _dbProvider.GetColumnsDefaultsMappings(schemaNode.Name, tableName, _timeOut);
            }
            catch (DbException) {}
            catch (NotSupportedException) {}
            
            // Exceptions from this column read are not caught here; they go to the calling
            // ImportTableNodes or ImportTableNode loop, which records or drops the table.
            foreach (IColumnTypeSpecification specification in _dbProvider.GetSchema(schemaNode.Name, tableNode.Name, _timeOut))
            {
                AstTableColumnBaseNode columnNode = GetTableColumn(schemaNode.Name, tableNode, specification, columnDefaultsMapping, false);
                tableNode.Columns.Add(columnNode);

                // Same rule as in GetDatabaseSchema: any auto-increment column gets seed 1 and
                // increment 1.
                if (specification.IsAutoIncrement && !HasImportOption(ImportOptions.ExcludeIdentity))
                {
                    columnNode.IdentityIncrement = 1;
                    columnNode.IdentitySeed = 1;
                }
            }

            // Unlike GetDatabaseSchema, this path uses ProcessIndexes, which also keeps indexes
            // named after primary or unique keys. Indexes must come before keys so the clustered
            // lookup in ProcessKeys can find them.
            ProcessIndexes(schemaNode, tableNode);
            ProcessKeys(schemaNode, tableNode);
            ProcessViews(schemaNode, tableNode);

            return tableNode;
        }

        private void ProcessKeys(AstSchemaNode schemaNode, AstTableNode tableNode)
        {
            if (_constraintInfos == null)
            {
                return;
            }

            // Constraint rows are per column, so a key spanning several columns appears once per
            // column and is merged by name below. Foreign keys are handled per column in
            // ProcessForeignKey instead.
            foreach (ConstraintSpecification localConstraint in _constraintInfos.Where
                                                                (item => item.TableSchema == schemaNode.Name &&
                                                                         item.TableName == tableNode.Name &&
                                                                         item.ConstraintType != "FOREIGN KEY"))
            {
                // A key of the same name found here came from an earlier row of the same
                // constraint.
                AstTableKeyBaseNode keyNode = tableNode.Keys.FirstOrDefault(item => item.Name == localConstraint.ConstraintName);
                // Takes the table's first clustered index, if any, to decide whether the key is
                // clustered.
                AstTableIndexNode autoIndex = tableNode.Indexes.FirstOrDefault(i => i.Clustered);
                
                switch (localConstraint.ConstraintType)
                {
                    case "PRIMARY KEY":
                        // For a primary key with rows (PK_A, Col1) and (PK_A, Col2), the first row
                        // creates the key and the second finds it by name, so both columns end up
                        // under one key.
                        if (!HasImportOption(ImportOptions.ExcludePrimaryKey) && keyNode == null)
                        {
                            keyNode = new AstTablePrimaryKeyNode(tableNode) { Name = localConstraint.ConstraintName, ForceDisableIncrementalChangeTracking = true };
                            // The key is marked clustered only when that clustered index has
                            // exactly the constraint's name.
                            keyNode.Clustered = autoIndex != null && autoIndex.Name == localConstraint.ConstraintName;
                            tableNode.Keys.Add(keyNode);
                        }
                        break;
                    case "UNIQUE":
                        if (!HasImportOption(ImportOptions.ExcludeUniqueKey) && keyNode == null)
                        {
                            keyNode = new AstTableUniqueKeyNode(tableNode) { Name = localConstraint.ConstraintName, ForceDisableIncrementalChangeTracking = true };
                            keyNode.Clustered = autoIndex != null && autoIndex.Name == localConstraint.ConstraintName;
                            tableNode.Keys.Add(keyNode);
                        }
                        break;
                    default:
                        break;
                }

                // A column already on the key is not added again, so duplicate rows for the same
                // column are ignored; this also runs when the key existed before this call.
                if (keyNode != null && !keyNode.Columns.Any(item => item.Column?.Name == localConstraint.ColumnName))
                {
                    keyNode.Columns.Add(new AstTableKeyColumnNode(keyNode){Column = tableNode.Columns[localConstraint.ColumnName], ForceDisableIncrementalChangeTracking = true});
                }

            }
        }

        private void ProcessIndexes(AstSchemaNode schemaNode, AstTableNode tableNode)
        {
            // Same early exit as ProcessAllIndexes: excluded indexes or a missing index list leave
            // the table without indexes.
            if (_indexInfos == null || HasImportOption(ImportOptions.ExcludeIndex))
            {
                return;
            }

            IEnumerable<IndexSpecification> indexesForTable = _indexInfos.Where(item => item.SchemaName == schemaNode.Name && item.TableName == tableNode.Name);
            foreach (IndexSpecification indexInfo in indexesForTable)
            {
                // Only indexes not yet on the table are built, so calling this twice for the same
                // table does not double them.
                AstTableIndexNode index = tableNode.Indexes.FirstOrDefault(item => item.Name == indexInfo.IndexName);
                if (index == null)
                {
                    index = new AstTableIndexNode(tableNode)
                    {
                        Name = indexInfo.IndexName,
                        Clustered = indexInfo.IndexIsClustered,
                        FillFactor = indexInfo.IndexFillFactor,
                        IgnoreDupKey = indexInfo.IndexIgnoreDupKey,
                        Unique = indexInfo.IndexIsUnique,
                        FilterPredicate = indexInfo.FilterPredicate,
                        ForceDisableIncrementalChangeTracking = true
                    };
                    tableNode.Indexes.Add(index);

                    // A failed column lookup records an error and returns an empty list, so the
                    // index is still added, with no columns.
                    foreach (IndexColumnTypeSpecification indexColumnTypeSpecification in GetIndexColumns(schemaNode.Name, tableNode.Name, index.Name))
                    {
                        if (indexColumnTypeSpecification.IsIncluded)
                        {
                            AstTableIndexLeafNode indexLeafNode = new AstTableIndexLeafNode(index)
                                                        {
                                                            Column = tableNode.Columns.FirstOrDefault(item => item.Name == indexColumnTypeSpecification.ColumnName)
                                                        };
                            index.Includes.Add(indexLeafNode);
                        }
                        else
                        {
                            AstTableIndexColumnNode indexColumnNode = new AstTableIndexColumnNode(index)
                                                        {
                                                            Column = tableNode.Columns.FirstOrDefault(item => item.Name == indexColumnTypeSpecification.ColumnName), 
                                                            SortOrder = indexColumnTypeSpecification.IsSortAscending ? SortOrder.Asc : SortOrder.Desc
                                                        };

                            index.Columns.Add(indexColumnNode);
                        }
                    }
                }
            }
        }

        private void ProcessViews(AstSchemaNode schemaNode, AstTableNode tableNode)
        {
            if (_viewInfos == null || HasImportOption(ImportOptions.ExcludeViews))
            {
                return;
            }

            // An existing view on the table is never replaced.
            if (tableNode.View == null)
            {
                // Matches on schema name and view name against the table name, so only tables that
                // are actually views get a view node.
                ViewSpecification viewInfo = _viewInfos.FirstOrDefault(item => item.SchemaName == schemaNode.Name && item.ViewName == tableNode.Name);
                if (viewInfo != null)
                {
                    var viewNode = new AstViewNode(tableNode)
                    {
                        EnableSchemaBinding = viewInfo.IsSchemaBound,
                        EnableCheckOption = viewInfo.WithCheckOption,
                        EnableViewMetadata = viewInfo.HasOpaqueMetadata,
                        SelectSql = RetrieveViewSelectStatement(viewInfo.Definition),
                    };
                    tableNode.View = viewNode;
                }
            }
        }

        private AstTableColumnBaseNode GetTableColumn(string schemaName, AstTableNode tableNode, IColumnTypeSpecification columnSpec, IDictionary<string, string> columnDefaultsMapping, bool addColumnAnnotations)
        {
            AstTableColumnBaseNode columnNode = null;

            // A foreign-key column comes back as a reference node; without one, or when foreign
            // keys are excluded, a plain column node is made below.
            if (!HasImportOption(ImportOptions.ExcludeForeignKey))
            {
                columnNode = ProcessForeignKey(schemaName, tableNode, columnSpec);
            }
            if (columnNode == null)
            {
                // Used both for ordinary columns and when foreign keys are excluded, so excluded
                // foreign keys still import as plain columns.
                columnNode = new AstTableColumnNode(tableNode) { ForceDisableIncrementalChangeTracking = true };
            }

            columnNode.Name = columnSpec.Name;
            columnNode.DataType = columnSpec.DataType;
            // For string types a reported length of 0 becomes -1, while any other length such as
            // 50 is copied; for non-string types, including a length of 0, the value is copied
            // unchanged.
            if (columnSpec.DataType == DbType.AnsiString || columnSpec.DataType == DbType.String)
            {
                if (columnSpec.Length == 0) columnNode.Length = -1;
                else columnNode.Length = columnSpec.Length;
            }
            else
            {
                 columnNode.Length = columnSpec.Length;
            }

            columnNode.Precision = columnSpec.Precision;
            columnNode.Scale = columnSpec.Scale;
            columnNode.IsNullable = columnSpec.IsNullable;
            columnNode.IsAutoGenerated = columnSpec.IsReadOnly;

            // An empty computed text leaves Computed as it was on the new node.
            if (!string.IsNullOrEmpty(columnSpec.ComputedText))
            {
                columnNode.Computed = columnSpec.ComputedText;
            }

            columnNode.CustomType = columnSpec.CustomType;

            // When the type maps only to DbType.Object and no custom type was given, the
            // provider's raw type name is kept as the custom type so the column still has a usable
            // type.
            if (columnNode.CustomType.IsNullOrWhiteSpace() && !columnSpec.RawDataType.IsNullOrWhiteSpace() && columnSpec.DataType == DbType.Object)
            {
                columnNode.CustomType = columnSpec.RawDataType;
            }

            // Raw provider metadata is stored as tag annotations, formatted with the invariant
            // culture so the text does not depend on locale.
            if (addColumnAnnotations)
            {
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode)
                {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.RawProviderType",
                    Text = columnSpec.ProviderType.ToString(CultureInfo.InvariantCulture)
                });
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode)
                {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.RawDataTypeId",
                    Text = columnSpec.RawDataTypeId.ToString(CultureInfo.InvariantCulture)
                });
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode)
                {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.RawDataType",
                    Text = columnSpec.RawDataType == null ? string.Empty : columnSpec.RawDataType.ToString(CultureInfo.InvariantCulture)
                });
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode) {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.RawLength",
                    Text = columnSpec.RawLength.ToString(CultureInfo.InvariantCulture)
                });
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode) {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.RawPrecision",
                    Text = columnSpec.RawPrecision.ToString(CultureInfo.InvariantCulture)
                });
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode) {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.RawScale",
                    Text = columnSpec.RawScale.ToString(CultureInfo.InvariantCulture)
                });
                columnNode.Annotations.Add(new AstAnnotationNode(columnNode) {
                    AnnotationType = AnnotationType.Tag,
                    Tag = "GetDatabaseSchema.SizeInBytes",
                    Text = columnSpec.SizeInBytes.ToString(CultureInfo.InvariantCulture)
                });
            }

            string defaultString;
            // A default is applied only when a mapping exists, defaults are not excluded, the
            // column name is a key in the mapping, and its value is non-empty.
            if (columnDefaultsMapping != null && !HasImportOption(ImportOptions.ExcludeColumnDefault) && columnDefaultsMapping.TryGetValue(columnSpec.Name, out defaultString) && !string.IsNullOrEmpty(defaultString))
            {
                columnNode.Default = defaultString;
            }

            return columnNode;
        }

        private AstTableColumnBaseNode ProcessForeignKey(string schemaName, AstTableNode tableNode, IColumnTypeSpecification columnSpec)
        {
            AstTableColumnBaseNode columnNode = null;

            // Without constraint data no column can be a reference, so the caller falls back to a
            // plain column.
            if (_constraintInfos == null)
            {
                return columnNode;
            }

            // Finds foreign-key rows on this exact column; if a column belongs to more than one
            // foreign key, each iteration overwrites columnNode and the last match wins.
            foreach (ConstraintSpecification localConstraintInfo in _constraintInfos.Where(item => item.ConstraintType == "FOREIGN KEY" && item.TableSchema == schemaName && item.TableName == tableNode.Name && item.ColumnName == columnSpec.Name))
            {
                // Finds the referenced key's row at the same ordinal position, which pairs the nth
                // foreign column with the nth referenced column.
                ConstraintSpecification foreignKeyColumnSpec = _constraintInfos.FirstOrDefault
                                                                    (item => item.ConstraintSchema == localConstraintInfo.UniqueConstraintSchema &&
                                                                             item.ConstraintName == localConstraintInfo.UniqueConstraintName &&
                                                                             item.OrdinalPosition == localConstraintInfo.OrdinalPosition);
                if (foreignKeyColumnSpec != null)
                {
                    // The referenced table and its schema are new, detached stub nodes carrying
                    // only names, not the table nodes this importer builds.
                    AstTableNode referencedTable = CreateTableNode(foreignKeyColumnSpec.TableName, CreateSchemaNode(foreignKeyColumnSpec.TableSchema));

                    // More than one foreign-key row under the same constraint name means a
                    // multi-column foreign key. For example, a key over two columns has two rows
                    // and takes this branch, while a single-column key has one row and takes the
                    // else branch.
                    if (_constraintInfos.Count(item => item.ConstraintSchema == localConstraintInfo.ConstraintSchema &&
                                                       item.ConstraintName == localConstraintInfo.ConstraintName &&
                                                       item.ConstraintType == "FOREIGN KEY") > 1)
                    {
                        // A stub column with the referenced column's name is added to the stub
                        // table so the reference can point at a specific column.
                        AstTableColumnNode foreignColumn = new AstTableColumnNode(referencedTable){Name = foreignKeyColumnSpec.ColumnName, ForceDisableIncrementalChangeTracking = true};
                        referencedTable.Columns.Add(foreignColumn);
                        AstMultipleColumnTableReferenceNode currentColumnNode = new AstMultipleColumnTableReferenceNode(tableNode)
                                                                                {
                                                                                    ForeignKeyNameOverride = localConstraintInfo.ConstraintName,
                                                                                    ForeignColumn = foreignColumn,
                                                                                    MultipleColumnTableReferenceGroupName = localConstraintInfo.ConstraintName,
                                                                                    ForceDisableIncrementalChangeTracking = true
                                                                                };

                        columnNode = currentColumnNode;
                    }
                    else
                    {
                        // A single-column reference points only at the referenced table, not at a
                        // named column.
                        AstTableColumnTableReferenceNode currentColumnNode = new AstTableColumnTableReferenceNode(tableNode)
                                                                             {
                                                                                 ForeignKeyNameOverride = localConstraintInfo.ConstraintName,
                                                                                 Table = referencedTable,
                                                                                 ForceDisableIncrementalChangeTracking = true
                                                                             };
                        columnNode = currentColumnNode;
                    }
                }
            }

            return columnNode;
        }

        private static string RetrieveViewSelectStatement(string sqlScript)
        {
            try
            {
                // Each pattern is an alternative in one regex; strings, double-quoted names and
                // bracketed names are matched so that their contents are consumed whole and cannot
                // be mistaken for a comment or a CREATE VIEW header.
                string blockComments = @"/\*(.*?)\*/";
                // A line comment only matches when a newline follows it.
                string lineComments = @"--(.*?)\r?\n";
                string strings = @"'((\\[^\n]|[^'\n])*)'";
                string stringsDblQuote = @"""((\\[^\n]|[^""\n])*)""";
                string bracketStrings = @"\[((\\[^\n]|[^\]\n])*)\]";
                // The lazy .*? stops at the first AS surrounded by whitespace, which ends the
                // header.
                string createViewStatement = @"CREATE\s+VIEW\s+.*?\s+AS\s+";

                bool foundCreate = false;

                string result = Regex.Replace(sqlScript,
                blockComments + "|" + lineComments + "|" + strings + "|" + stringsDblQuote + "|" + bracketStrings + "|" + createViewStatement,
                me =>
                {
                    // Before the header is found, comments are removed; after it is found, every
                    // match, comments included, is returned unchanged so the query body is kept as
                    // written.
                    if (!foundCreate)
                    {
                        if (me.Value.StartsWith("/*", StringComparison.OrdinalIgnoreCase) ||
                            me.Value.StartsWith("--", StringComparison.OrdinalIgnoreCase))
                            return me.Value.StartsWith("//", StringComparison.OrdinalIgnoreCase) ? Environment.NewLine : String.Empty;

                        if (me.Value.StartsWith("CREATE", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first header is replaced; any later CREATE VIEW text is
                            // kept because foundCreate is now true.
                            foundCreate = true;
                            return Environment.NewLine;
                        }
                    }

                    return me.Value;
                }, RegexOptions.Singleline | RegexOptions.IgnoreCase);

                // Without a recognised header, the trimmed result is discarded and the original
                // script is returned unchanged below, comments included.
                if (foundCreate)
                    return result.Trim();
            }
            catch
            {
                // ignored
            }

            // Also reached when the regex throws, for instance on null input, so the caller gets
            // the original definition back.
            return sqlScript;
        }

        private bool HasImportOption(ImportOptions importOption)
        {
            // Flag test that requires every bit of the argument; with options ExcludeViews |
            // ExcludeIndex, ExcludeIndex is true and ExcludeIdentity is false.
            return (_importOptions & importOption) == importOption;
        }

        private IEnumerable<IndexSpecification> GetIndexes(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            try
            {
                // Returns null after a failure; ProcessIndexes and ProcessAllIndexes check for
                // that.
                return _dbProvider.RetrieveIndexList(includedSchemas, includedTables, _timeOut);
            }
            catch (DbException ex)
            {
                SchemaErrors.Add(new ImportError("Indexes", "Indexes could not be retrieved. " + ex.Message));
            }
            catch (NotSupportedException ex)
            {
                SchemaErrors.Add(new ImportError("Indexes", "Indexes could not be retrieved. " + ex.Message));
            }

            return null;
        }

        private IEnumerable<IndexColumnTypeSpecification> GetIndexColumns(string schemaName, string tableName, string indexName)
        {
            try
            {
                // Called once per index while a table is processed, so a failure here affects only
                // that index's columns.
                return _dbProvider.RetrieveIndexColumnsList(schemaName, tableName, indexName, _timeOut);
            }
            catch (DbException ex)
            {
                SchemaErrors.Add(new ImportError("Index Columns", "Index columns could not be retrieved. " + ex.Message));
            }
            catch (NotSupportedException ex)
            {
                SchemaErrors.Add(new ImportError("Index Columns", "Index columns could not be retrieved. " + ex.Message));
            }
            catch (Exception ex)
            {
                SchemaErrors.Add(new ImportError("Index Columns", "Index columns could not be retrieved. " + ex.ToString()));
            }

            // An empty list rather than null lets the calling loops run without a null check.
            return new List<IndexColumnTypeSpecification>();
        }

        private IEnumerable<ViewSpecification> GetViews(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables)
        {
            try
            {
                // Returns null after a failure, which turns off view attachment in ProcessViews.
                return _dbProvider.RetrieveViewList(includedSchemas, includedTables, _timeOut);
            }
            catch (DbException ex)
            {
                SchemaErrors.Add(new ImportError("Views", "Views could not be retrieved. " + ex.Message));
            }
            catch (NotSupportedException ex)
            {
                SchemaErrors.Add(new ImportError("Views", "Views could not be retrieved. " + ex.Message));
            }

            return null;
        }

        internal static IEnumerable<string> GetSchemaList(AstDbConnectionNode connectionNode, int? timeOut)
        {
            // Builds its own provider from the connection node, separate from any importer
            // instance, and applies no schema filter.
            return DatabaseProviderSelector.GetDatabaseProvider(connectionNode).GetSchemaList(null, timeOut);
        }

        internal IEnumerable<string> GetSchemaList(string schemaFilter = null)
        {
            try
            {
                // Returns null after a DbException; ImportSchemaNodes accepts null and adds
                // nothing.
                return _dbProvider.GetSchemaList(schemaFilter, _timeOut);
            }
            catch (DbException ex)
            {
                SchemaErrors.Add(new ImportError("SchemaList", "The schema list could not be retrieved. " + ex.Message));
            }

            return null;
        }

        private IEnumerable<string> GetTableList(string schemaName, string tableFilter = null)
        {
            try
            {
                // Views are left out of the list when ExcludeViews is set.
                return _dbProvider.GetTableList(schemaName, tableFilter, HasImportOption(ImportOptions.ExcludeViews), _timeOut);
            }
            catch (DbException ex)
            {
                SchemaErrors.Add(new ImportError("TableList", "The table list could not be retrieved. " + ex.Message.Replace(Environment.NewLine, " - ")));
            }

            // An empty list means the failing schema is skipped by the table loops after one error
            // is recorded.
            return new List<string>();
        }

        private AstSchemaNode CreateSchemaNode(string schemaName)
        {
            // Each call makes a new detached node (null parent) tied to the database only through
            // its Database property.
            return new AstSchemaNode(null) { Name = schemaName, Database = _databaseNode, ForceDisableIncrementalChangeTracking = true };
        }

        private static AstTableNode CreateTableNode(string tableName, AstSchemaNode schemaNode)
        {
            // Each call makes a new detached node; callers set up its columns, indexes and keys
            // afterwards.
            return new AstTableNode(null) { Name = tableName, Schema = schemaNode, ForceDisableIncrementalChangeTracking = true };
        }
    }
}
