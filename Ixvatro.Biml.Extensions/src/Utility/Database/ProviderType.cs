/*
 * Lists provider kinds as plain zero-based enum values, with Any first and Generic last.
 */
using System.Data.Common;
using System.Data.SqlClient;
using Ixvatro.Utility.Database.Specification;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;

namespace Ixvatro.Utility.Database
{
    public enum ProviderType
    {
        Any,
        OleDb,
        AdoNet,
        Odbc,
        OracleClient,
        Generic
    }
}
