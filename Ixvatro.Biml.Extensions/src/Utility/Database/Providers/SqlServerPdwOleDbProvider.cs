/*
 * Provides SQL Server PDW metadata through Microsoft.Data.SqlClient commands and derives each
 * column's SSIS type from the .NET type in the schema table. Two parallel static arrays map a .NET
 * type to an SSIS buffer type, and unmapped types raise InvalidOperationException.
 * ParseCommandSchemaTable fills length, precision and scale from each row through the DataRow
 * overload of ExtractMetadataFromMetaTableRow. It also stores the raw size, precision and scale,
 * which ConvertToSsisDataType later feeds into the value overload. CleanUpLengthPrecisionScale
 * does nothing, so schema-table values reach callers unchanged.
 */
#pragma warning disable 1591
namespace Ixvatro.Utility.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Microsoft.Data.SqlClient;
    using Ixvatro.Utility.Database.Providers;
    using Ixvatro.Utility.Database.Specification;
    using Ixvatro.Utility.DataType;

    [DbProviderAttribute("System.Data.OleDb.OleDbConnection", "SQLNCLI", ProviderType.AdoNet)]
    [DbProviderAttribute("System_Data_OleDb", "SQLOLEDB", ProviderType.Any)]
    [DbProviderAttribute("System.Data.OleDb.OleDbConnection", "SQLOLEDB", ProviderType.Any)]
    public sealed class SqlServerPdwOleDbProvider : SqlServerOleDbProvider
    {
        /// <summary>
        /// Passed as the second InitializeConnection argument, next to the caller's adoNetProvider.
        /// </summary>
        private const string InvariantName = "System.Data.SqlClient";

        public SqlServerPdwOleDbProvider(string connectionString, string adoNetProvider, ConsumerType dataTypeTarget)
            : base(connectionString, adoNetProvider, dataTypeTarget, false)
        {
            this.InitializeConnection(adoNetProvider, InvariantName);
        }

        /// <summary>
        /// Leaves length, precision and scale exactly as the schema table reported them.
        /// </summary>
        protected override void CleanUpLengthPrecisionScale(IColumnTypeSpecification column)
        {
        }

        public override DbType? GetColumnDbType(IColumnTypeSpecification columnTypeSpecification)
        {
            // Legacy support doesn't have the RawDataType property populated because the column is backed by
            // a SqlDbType primitive.
            if (!string.IsNullOrEmpty(columnTypeSpecification.RawDataType))
            {
                string dataTypeName;
                // The type name produced as the out value is not used here.
                return DataTypeConversion.ToDbTypeFromSqlRawDataType(columnTypeSpecification.RawDataType, out dataTypeName);
            }
            return DataTypeConversion.ToDbType((SqlDbType)columnTypeSpecification.ProviderType);
        }

        /// <summary>
        /// The command is bound to the provider's current connection after CheckConnection. The
        /// timeout is set only when one is given, so otherwise SqlCommand keeps its default. The
        /// caller disposes the command.
        /// </summary>
        public override IDbCommand CreateCommand(string query, int? timeOut)
        {
            this.CheckConnection();

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = this.Connection as SqlConnection;
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = query;

            if (timeOut.HasValue)
            {
                cmd.CommandTimeout = timeOut.Value;
            }

            return cmd;
        }

        /// <summary>
        /// Only the mapped SSIS type is returned. The length, precision and scale locals are
        /// computed from the raw values but then discarded, and the column is not changed. On
        /// failure the column's .NET type is added to the exception's data before it is rethrown.
        /// </summary>
        public override SsisDataType ConvertToSsisDataType(IColumnTypeSpecification column, bool useRawDataTypeModifiers)
        {
            SsisDataType dataType = SsisDataType.DT_EMPTY;
            try
            {
                int length = column.Length;
                int precision = column.Precision;
                int scale = column.Scale;
                ExtractMetadataFromMetaTableRow(column.DotNetType, column.RawLength, column.RawPrecision, column.RawScale, ref length, ref precision, ref scale, ref dataType);
            }
            catch (Exception ex)
            {
                ex.Data["SqlDbType"] = column.DotNetType;
                throw ex;
            }
            return dataType;
        }

        /// <summary>
        /// The locals are passed by ref and overwritten per row. The name, precision and scale
        /// passed to the specification are always refreshed, but length is assigned only for
        /// string, binary, text and timestamp types.
        /// </summary>
        protected override IList<IColumnTypeSpecification> ParseCommandSchemaTable(DataTable schemaTable, int? timeOut)
        {
            var retVal = new List<IColumnTypeSpecification>();

            // Cut down the number of field lookups that need to happen per-column
            // by instantiating this stuff up out here. Just makes
            // the upcoming Column Creation code more readable to boot.
            string name = string.Empty;
            int length = 0;
            int precision = 0;
            int scale = 0;
            SsisDataType dtsType = SsisDataType.DT_EMPTY;

            /*
             * The schema table type that is being iterated over is:
             * The System.Data.DataTable RETURNED by
             * the System.Data.SqlClient.SqlDataReader.GetSchemaTable() method.
             *
             * The DataColumns inside of this DataTable include:
             * AllowDBNull, ColumnName, ColumnOrdinal, ColumnSize,
             * DataType, IsAliased, IsKey, IsReadOnly, IsUnique, NumericPrecision
             * NumericScale, ProviderType, BaseColumnName
             *
             * For more information about information that is included in these
             * columns, please see Microsoft's SqlDataReader Reference page at
             * http://msdn.microsoft.com/en-us/library/System.Data.SqlClient.SqlDataReader.aspx
             */
            int numRows = schemaTable.Rows.Count;
            for (int i = 0; i < numRows; i++)
            {
                DataRow currRow = schemaTable.Rows[i];
                // The meta table row information has been converted into the variables.
                ExtractMetadataFromMetaTableRow(
                    currRow,
                    ref name,
                    ref length,
                    ref precision,
                    ref scale,
                    ref dtsType);

                ColumnTypeSpecification columnSpec = new ColumnTypeSpecification(
                    this,
                    name,
                    (int)currRow["ColumnOrdinal"],
                    (Type)currRow["DataType"],
                    currRow.IsNull("ProviderType") ? -1 : DatabaseHelpers.SafeConvertInt32(currRow["ProviderType"]),
                    !currRow.IsNull("IsLong") && DatabaseHelpers.SafeConvertBoolean(currRow["IsLong"]),
                    length,
                    precision,
                    scale,
                    currRow.IsNull("AllowDBNull") || DatabaseHelpers.SafeConvertBoolean(currRow["AllowDBNull"]),
                    !currRow.IsNull("IsRowVersion") && DatabaseHelpers.SafeConvertBoolean(currRow["IsRowVersion"]),
                    !currRow.IsNull("IsUnique") && DatabaseHelpers.SafeConvertBoolean(currRow["IsUnique"]),
                    !currRow.IsNull("IsKey") && DatabaseHelpers.SafeConvertBoolean(currRow["IsKey"]),
                    !currRow.IsNull("IsReadOnly") && DatabaseHelpers.SafeConvertBoolean(currRow["IsReadOnly"]),
                    false,
                    !currRow.IsNull("IsAutoIncrement") && DatabaseHelpers.SafeConvertBoolean(currRow["IsAutoIncrement"]),
                    string.Empty,
                    null);

                // The raw values default to 0 when null, not -1. They keep the schema table's own
                // size, precision and scale for ConvertToSsisDataType.
                columnSpec.RawLength = currRow.IsNull("ColumnSize") ? 0 : (int)currRow["ColumnSize"];
                columnSpec.RawPrecision = currRow.IsNull("NumericPrecision") ? 0 : (short)currRow["NumericPrecision"];
                columnSpec.RawScale = currRow.IsNull("NumericScale") ? 0 : (short)currRow["NumericScale"];

                retVal.Add(columnSpec);
            }

            return retVal;
        }

        /// <summary>
        /// Maps the row's DataType to an SSIS type. For string, binary, text and timestamp types it
        /// copies ColumnSize into length. Precision and scale are read as short, with 0 when null.
        /// A DT_DBTIMESTAMP with length 4 and precision other than 16 becomes DT_DBDATE. For
        /// example, size 4 with precision 10 gives DT_DBDATE, while precision 16 keeps
        /// DT_DBTIMESTAMP. ColumnName, DataType and ProviderType must be present, because they are
        /// cast without null checks.
        /// </summary>
        public static void ExtractMetadataFromMetaTableRow(
            System.Data.DataRow currRow,
            ref string name,
            ref int length,
            ref int precision,
            ref int scale,
            ref SsisDataType dtsType)
        {
            name = (string)currRow["ColumnName"];
            Type type = (Type)currRow["DataType"];
            SqlDbType sqlDbType = (SqlDbType)((int)currRow["ProviderType"]);

            try
            {
                // This is going to get us a .NET type, not an explicit SqlDbType
                // type, because this is the schematable that was returned when
                // the initial query was run. Because of that, we're going to grab
                // the type from the appropriate place.
                dtsType = DataRecordTypeToBufferType(type);
            }
            catch (Exception ex)
            {
                ex.Data.Add("SqlDbType", type);
                throw ex;
            }

            if (dtsType == SsisDataType.DT_WSTR ||
                dtsType == SsisDataType.DT_STR ||
                dtsType == SsisDataType.DT_BYTES ||
                dtsType == SsisDataType.DT_NTEXT ||
                dtsType == SsisDataType.DT_IMAGE ||
                dtsType == SsisDataType.DT_TEXT ||
                dtsType == SsisDataType.DT_DBTIMESTAMP ||
                dtsType == SsisDataType.DT_DBTIMESTAMP2)
            {
                length = (int)currRow["ColumnSize"];
            }

            precision = (currRow.IsNull("NumericPrecision")) ? 0 : (short)currRow["NumericPrecision"];
            scale = (currRow.IsNull("NumericScale")) ? 0 : (short)currRow["NumericScale"];
            if (dtsType == SsisDataType.DT_DBTIMESTAMP && length == 4 && precision != 16)
            {
                dtsType = SsisDataType.DT_DBDATE;
            }
        }

        /// <summary>
        /// Same rules as the DataRow overload, using values the caller supplies. Precision and
        /// scale are copied as given, and length is changed only for the listed types.
        /// </summary>
        public static void ExtractMetadataFromMetaTableRow(
            Type type,
            int columnSize,
            int numericPrecision,
            int numericScale,
            ref int length,
            ref int precision,
            ref int scale,
            ref SsisDataType dtsType)
        {
            try
            {
                // This is going to get us a .NET type, not an explicit SqlDbType
                // type, because this is the schematable that was returned when
                // the initial query was run. Because of that, we're going to grab
                // the type from the appropriate place.
                dtsType = DataRecordTypeToBufferType(type);
            }
            catch (Exception ex)
            {
                ex.Data.Add("SqlDbType", type);
                throw ex;
            }

            if (dtsType == SsisDataType.DT_WSTR ||
                dtsType == SsisDataType.DT_STR ||
                dtsType == SsisDataType.DT_BYTES ||
                dtsType == SsisDataType.DT_NTEXT ||
                dtsType == SsisDataType.DT_IMAGE ||
                dtsType == SsisDataType.DT_TEXT ||
                dtsType == SsisDataType.DT_DBTIMESTAMP ||
                dtsType == SsisDataType.DT_DBTIMESTAMP2)
            {
                length = columnSize;
            }

            precision = numericPrecision;
            scale = numericScale;
            if (dtsType == SsisDataType.DT_DBTIMESTAMP && length == 4 && precision != 16)
            {
                dtsType = SsisDataType.DT_DBDATE;
            }
        }

        /// <summary>
        /// Index i here is the SSIS type for DataRecordTypes[i]. Both arrays hold 18 entries in
        /// matching order, so adding or moving an entry in one needs the same change in the other.
        /// </summary>
        private static SsisDataType[] BufferTypes = new SsisDataType[] {
            SsisDataType.DT_WSTR,
            SsisDataType.DT_BYTES,
            SsisDataType.DT_DBTIMESTAMP,
            SsisDataType.DT_DBTIMESTAMPOFFSET,
            SsisDataType.DT_DBTIME2,
            SsisDataType.DT_NUMERIC,
            SsisDataType.DT_GUID,
            SsisDataType.DT_I1,
            SsisDataType.DT_I2,
            SsisDataType.DT_I4,
            SsisDataType.DT_I8,
            SsisDataType.DT_BOOL,
            SsisDataType.DT_R4,
            SsisDataType.DT_R8,
            SsisDataType.DT_UI1,
            SsisDataType.DT_UI2,
            SsisDataType.DT_UI4,
            SsisDataType.DT_UI8
        };

        private static Type[] DataRecordTypes = new Type[] {
            typeof(string),
            typeof(byte[]),
            typeof(System.DateTime),
            typeof(System.DateTimeOffset),
            typeof(System.TimeSpan),
            typeof(System.Decimal),
            typeof(System.Guid),
            typeof(SByte),
            typeof(Int16),
            typeof(Int32),
            typeof(Int64),
            typeof(Boolean),
            typeof(System.Single),
            typeof(System.Double),
            typeof(System.Byte),
            typeof(UInt16),
            typeof(UInt32),
            typeof(UInt64),
        };

        private static SsisDataType DataRecordTypeToBufferType(Type type)
        {
            // For example, typeof(TimeSpan) is found at index 4 and maps to DT_DBTIME2.
            return BufferTypes[idxOfDataRecordType(type)];
        }

        /// <summary>
        /// Compares by exact Type equality in a linear scan, so a type that is not listed, such as
        /// a nullable wrapper, throws instead of matching.
        /// </summary>
        private static int idxOfDataRecordType(Type type)
        {
            for (int i = 0; i < DataRecordTypes.Length; i++)
            {
                if (type == DataRecordTypes[i])
                {
                    return i;
                }
            }
            throw new InvalidOperationException("Could not locate Microsoft PDW type: " + type.ToString());
        }
    }
}
#pragma warning restore 1591
