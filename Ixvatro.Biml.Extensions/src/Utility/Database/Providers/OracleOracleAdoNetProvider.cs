namespace Ixvatro.Utility.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Permissions;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.Extensions;

    /// <summary>
    /// An ADO.NET provider for Oracle using the Oracle.DataAccess.Client ADO.NET data provider
    /// </summary>
    [DbProviderAttribute("Oracle.DataAccess.Client")]
    public sealed class OracleOracleAdoNetProvider : OracleProviderBase
    {
        /// <summary>
        /// Invariant name passed to InitializeConnection with the caller's provider name. It
        /// matches the DbProviderAttribute value on this class.
        /// </summary>
        private const string InvariantName = "Oracle.DataAccess.Client";

        /// <summary>
        /// Initializes a new instance of the <see cref="OracleOracleAdoNetProvider"/> class.
        /// Create a new OracleOracleAdoNetProvider
        /// </summary>
        /// <param name="connectionString">Connection String</param>
        /// <param name="adoNetProvider">ADO .NET DB Provider</param>
        /// <param name="dataTypeTarget">Target Consumer</param>
        public OracleOracleAdoNetProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget, Ixvatro.Languages.Biml.AutomaticBoolean.False)
        {
            this.InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Parses a schema table and returns a IList of ColumnDefinitions
        /// </summary>
        /// <param name="schemaTable">A DataTable representation of schema</param>
        /// <param name="timeOut">Time out for query execution</param>
        /// <returns>IList of parsed columns</returns>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            var columns = new List<IColumnTypeSpecification>();

            // Builds one specification per schema-table row, in row order. Null size, precision,
            // scale and provider type become -1. Null flags become false, except AllowDBNull,
            // which defaults to true. ColumnName, ColumnOrdinal and DataType are cast directly, so
            // those fields must be present and non-null.
            columns.AddRange(schemaTable.Rows.Cast<DataRow>().Select(row => new ColumnTypeSpecification(
                this,
                (string)row["ColumnName"],
                (int)row["ColumnOrdinal"],
                (Type)row["DataType"],
                row.IsNull("ProviderType") ? -1 : row["ProviderType"].SafeConvertInt32(),
                !row.IsNull("IsLong") && row["IsLong"].SafeConvertBoolean(),
                row.IsNull("ColumnSize") ? -1 : row["ColumnSize"].SafeConvertInt32(),
                row.IsNull("NumericPrecision") ? -1 : row["NumericPrecision"].SafeConvertInt32(),
                row.IsNull("NumericScale") ? -1 : row["NumericScale"].SafeConvertInt32(),
                row.IsNull("AllowDBNull") || row["AllowDBNull"].SafeConvertBoolean(),
                !row.IsNull("IsRowID") && row["IsRowID"].SafeConvertBoolean(),
                !row.IsNull("IsUnique") && row["IsUnique"].SafeConvertBoolean(),
                !row.IsNull("IsKey") && row["IsKey"].SafeConvertBoolean(),
                !row.IsNull("IsReadOnly") && row["IsReadOnly"].SafeConvertBoolean(),
                false,
                false,
                string.Empty,
                null)));

            return columns;
        }
    }
}
