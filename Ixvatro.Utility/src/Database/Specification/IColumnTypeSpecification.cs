/*
 * Describes one column as its provider reports it: name and ordinal, nullability, key and
 * uniqueness flags, the .NET type and DbType, and size figures kept in two sets, Length, Precision
 * and Scale and their Raw-prefixed counterparts.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Ixvatro.Utility.Database.Specification
{
    /// <summary>
    /// The specification of a column as a database provider reports it.
    /// </summary>
    public interface IColumnTypeSpecification
    {
        Dictionary<string, object> KeyValuePairs { get; }
        bool DoNotEmitOutputColumn { get; set; }
        Type DotNetType { get; }
        bool IsAutoIncrement { get; }
        bool IsByteSemantic { get; }
        bool IsKey { get; }
        bool IsNullable { get; set; }
        bool IsRowVersion { get; }
        /// <summary>
        /// Holds the provider that reported the column; IDatabaseProvider.GetColumnDbType and
        /// ConvertToSsisDataType take columns of this type.
        /// </summary>
        IDatabaseProvider DatabaseProvider { get; }
        bool IsUnique { get; }
        bool IsLong { get; }
        int Length { get; set; }
        string Name { get; }
        int Ordinal { get; }
        int Precision { get; set; }
        int ProviderType { get; set; }
        int Scale { get; set; }
        bool IsReadOnly { get; }
        string CustomType { get; set; }
        string ComputedText { get; }
        string DefaultExpression { get; }
        int SizeInBytes { get; set; }
        int RawDataTypeId { get; set; }
        string RawDataType { get; set; }
        int RawPrecision { get; set; }
        int RawScale { get; set; }
        int RawLength { get; set; }
        DbType DataType { get; set; }
    }
}
