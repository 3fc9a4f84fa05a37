/*
 * Declares the calls made on one database provider: a caller sets Mode and ProviderFactory, calls
 * Open, then builds commands and reads schemas, table lists, columns, indexes, views and
 * constraints, and maps the resulting column specifications to DbType and SSIS types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Ixvatro.Utility.Database.Specification;

namespace Ixvatro.Utility.Database
{
    /// <summary>
    /// Reads schema information from one database connection and maps its column types.
    /// </summary>
    public interface IDatabaseProvider : IDisposable
    {
        /// <summary>
        /// Settable, so one provider instance can be switched to another ConsumerType between
        /// calls.
        /// </summary>
        ConsumerType Mode { get; set; }

        DbProviderFactory ProviderFactory { get; set; }

        bool UsesNamedParameters { get; }

        IList<string> HiddenSchemaNames { get; }

        void Open();

        /// <summary>
        /// Each method that queries by text or by name takes a nullable timeout as its last
        /// argument; the command overload of GetSchema takes none.
        /// </summary>
        IDbCommand CreateCommand(string query, int? timeOut);

        /// <summary>
        /// The three GetSchema overloads read columns by schema and table, by query text, or from a
        /// command such as one CreateCommand returns.
        /// </summary>
        IList<IColumnTypeSpecification> GetSchema(string schemaName, string tableName, int? timeOut);

        IList<IColumnTypeSpecification> GetSchema(string query, int? timeOut);

        IList<IColumnTypeSpecification> GetSchema(IDbCommand command);

        IEnumerable<string> GetSchemaList(string schemaFilter, int? timeOut);

        IEnumerable<string> GetTableList(string schemaName, string tableFilter, bool excludeViews, int? timeOut);

        DatabaseSpecification GetTableColumns(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, bool excludeViews, int? timeOut);

        IList<Tuple<string, string, bool>> GetDatabaseSummary(bool excludeViews, int? timeOut);

        Dictionary<string, string> GetColumnsDefaultsMappings(string schemaName, string tableName, int? timeOut);

        IEnumerable<IndexSpecification> RetrieveIndexList(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, int? timeOut);

        /// <summary>
        /// Names a single index, while the list methods filter by collections of schema and table
        /// names.
        /// </summary>
        IEnumerable<IndexColumnTypeSpecification> RetrieveIndexColumnsList(string schemaName, string tableName, string indexName, int? timeOut);

        IEnumerable<ViewSpecification> RetrieveViewList(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, int? timeOut);

        IEnumerable<ConstraintSpecification> RetrieveConstraintList(IEnumerable<string> includedSchemas, IEnumerable<string> includedTables, int? timeOut);

        DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification);

        Ixvatro.Utility.DataType.SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers);
    }
}
