/*
 * Describes one column as read from a database schema: its name and position, .NET type, provider
 * type code, size, nullability and key flags, plus a free-form key/value bag. The constructor
 * copies length, precision and scale into Raw counterparts, so the working values can be changed
 * later while the values first read stay available. The DbType is worked out on first use by
 * asking the owning IDatabaseProvider and then cached, unless a caller sets it first.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// Object that defines the specification of a column
    /// </summary>
    public class ColumnTypeSpecification : IColumnTypeSpecification
    {
        /// <summary>
        /// Stays null until DataType is first read or set; once it holds a value, the provider is
        /// not asked again.
        /// </summary>
        private DbType? _dbType;

        /// <summary>
        /// CustomType starts as null and KeyValuePairs starts empty; with this overload
        /// RawDataType, SizeInBytes and RawDataTypeId keep their defaults of null, 0 and 0.
        /// </summary>
        public ColumnTypeSpecification(IDatabaseProvider databaseProvider, string name, int ordinal, Type dotNetType, int providerType, bool isLong, int length, int precision, int scale, bool isNullable, bool isRowVersion, bool isUnique, bool isKey, bool isReadOnly, bool isByteSemantic, bool isAutoIncrement, string computedText, string defaultExpression)
        {
            DatabaseProvider = databaseProvider;
            Name = name;
            Ordinal = ordinal;
            DotNetType = dotNetType;
            ProviderType = providerType;
            IsLong = isLong;
            Length = length;
            RawLength = length;
            Precision = precision;
            RawPrecision = precision;
            Scale = scale;
            RawScale = scale;
            IsNullable = isNullable;
            IsRowVersion = isRowVersion;
            IsUnique = isUnique;
            IsKey = isKey;
            IsReadOnly = isReadOnly;
            IsByteSemantic = isByteSemantic;
            IsAutoIncrement = isAutoIncrement;
            ComputedText = computedText;
            DefaultExpression = defaultExpression;
            CustomType = null;
            KeyValuePairs = new Dictionary<string, object>();
        }

        /// <summary>
        /// Runs the first constructor, then records the raw data type name.
        /// </summary>
        public ColumnTypeSpecification(IDatabaseProvider databaseProvider, string name, int ordinal, Type dotNetType, int providerType, bool isLong, int length, int precision, int scale, bool isNullable, bool isRowVersion, bool isUnique, bool isKey, bool isReadOnly, bool isByteSemantic, bool isAutoIncrement, string computedText, string defaultExpression, string rawDataType)
            : this(databaseProvider, name, ordinal, dotNetType, providerType, isLong, length, precision, scale, isNullable, isRowVersion, isUnique, isKey, isReadOnly, isByteSemantic, isAutoIncrement, computedText, defaultExpression)
        {
            RawDataType = rawDataType;
        }

        #region IColumnTypeSpecification Members

        public Dictionary<string, object> KeyValuePairs { get; private set; }

        public bool DoNotEmitOutputColumn { get; set; }

        public Type DotNetType { get; private set; }

        public bool IsAutoIncrement { get; private set; }

        public bool IsByteSemantic { get; private set; }

        public bool IsKey { get; private set; }

        /// <summary>
        /// IsNullable, Length, Precision, ProviderType and Scale can still be set after
        /// construction, unlike the name and flag properties, whose setters are private.
        /// </summary>
        public bool IsNullable { get; set; }

        public bool IsRowVersion { get; private set; }

        public IDatabaseProvider DatabaseProvider { get; private set; }

        public bool IsUnique { get; private set; }

        public bool IsLong { get; private set; }

        public int Length { get; set; }

        public string Name { get; private set; }

        public int Ordinal { get; private set; }

        public int Precision { get; set; }

        public int ProviderType { get; set; }

        public int Scale { get; set; }

        public bool IsReadOnly { get; private set; }

        public string CustomType { get; set; }

        public string ComputedText { get; private set; }

        public string DefaultExpression { get; private set; }

        public int SizeInBytes { get; set; }

        public int RawDataTypeId { get; set; }

        public string RawDataType { get; set; }

        public int RawPrecision { get; set; }

        public int RawScale { get; set; }

        public int RawLength { get; set; }

        /// <summary>
        /// The DbType is fixed at the first read, so later changes to ProviderType, Length or other
        /// properties do not change it unless DataType is set again.
        /// </summary>
        public DbType DataType
        {
            get
            {
                if (!_dbType.HasValue)
                {
                    // Passes this column to the provider so it can map the provider type and size
                    // to a DbType; if DatabaseProvider is null, this line throws
                    // NullReferenceException.
                    _dbType = DatabaseProvider.GetColumnDbType(this);
                }
                return _dbType.Value;
            }
            set
            {
                // A value set here replaces any provider lookup, both the one already cached and
                // any still to come.
                _dbType = value;
            }
        }
        #endregion
    }
}
