using System;
using System.Data.Common;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstOleDbConnectionNode
    {
        /// <summary>
        /// The Provider keyword of an OLE DB connection string, or null when it names none or the
        /// text is not a connection string. A general builder reads it, so no OLE DB runtime is
        /// needed.
        /// </summary>
        public static string GetOleDbProvider(string connectionString)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? string.Empty };
                object provider;
                return builder.TryGetValue("Provider", out provider) ? Convert.ToString(provider, System.Globalization.CultureInfo.InvariantCulture) : null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    public partial class AstOracleConnectionNode
    {
        /// <summary>
        /// The Oracle client connection type when an Oracle client assembly is present: the
        /// managed client first, then the unmanaged one; null when neither loads.
        /// </summary>
        public static Type GetOracleConnectionType()
        {
            return Type.GetType("Oracle.ManagedDataAccess.Client.OracleConnection, Oracle.ManagedDataAccess", false)
                ?? Type.GetType("Oracle.DataAccess.Client.OracleConnection, Oracle.DataAccess", false);
        }
    }

    public partial class AstTeradataConnectionNode
    {
        /// <summary>
        /// The Teradata .NET provider's connection type when its assembly is present, else null.
        /// </summary>
        public static Type GetTeradataConnectionType()
        {
            return Type.GetType("Teradata.Client.Provider.TdConnection, Teradata.Client.Provider", false);
        }
    }
}
