// Stand-in for Oracle.ManagedDataAccess.Client.OracleDbType of the Oracle managed ADO.NET driver.
// Only the members that 002's OracleOdpProvider and OracleClientProvider switch on. The numbers follow
// the codes that 002's OracleProviderBase.ToDbTypeFromOracleDbType names in its comments; the others
// are distinct so that the providers' switches compile.
namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// The provider type of a column as the Oracle driver reports it in a schema table.
    /// </summary>
    public enum OracleDbType
    {
        BFile = 101,
        Blob = 102,
        Byte = 103,
        Char = 104,
        Clob = 105,
        Date = 106,
        Double = 108,
        Long = 109,
        IntervalDS = 110,
        Int16 = 111,
        Int32 = 112,
        Int64 = 113,
        LongRaw = 114,
        Raw = 115,
        NClob = 116,
        NChar = 117,
        NVarchar2 = 119,
        RefCursor = 121,
        TimeStamp = 123,
        TimeStampLTZ = 124,
        TimeStampTZ = 125,
        Varchar2 = 126,
        XmlType = 127,
        Array = 128,
        Object = 129,
        Ref = 130,
        BinaryDouble = 132,
        BinaryFloat = 133,
        IntervalYM = 134,
    }
}
