/*
 * Builds a SqlClient connection string from an OLE DB one that names a SQL Server Native Client
 * provider, copying each setting whose OLE DB key corresponds to a SqlClient key. The keys are
 * found by walking the SqlClient builder's own key list and translating each name; server is
 * applied last.
 */
namespace Ixvatro.Utility.Database
{
    using System.Data.Common;
    using Microsoft.Data.SqlClient;

    public static class ConnectionTranslators
    {
        public static SqlConnectionStringBuilder TranslateOleDbConnectionToSqlConnection(DbConnectionStringBuilder oleDbBuilder)
        {
            object provider;
            // A missing Provider key, or one whose text lacks SQLNCLI in an ordinal,
            // case-sensitive check, returns null instead of a builder.
            if (!oleDbBuilder.TryGetValue("Provider", out provider) || !provider.ToString().Contains("SQLNCLI"))
                return null;

            var sqlBuilder = new SqlConnectionStringBuilder();

            foreach (var sqlKey in sqlBuilder.Keys)
            {
                SafeCopyKey(SafeTranslateSqlNativeClientToOleDb((string)sqlKey), oleDbBuilder, (string)sqlKey, sqlBuilder);
            }

            // This runs after the loop, so an OLE DB string containing both Data Source=a and
            // server=b ends up with Data Source b.
            SafeCopyKey("server", oleDbBuilder, "Data Source", sqlBuilder);

            return sqlBuilder;
        }

        private static void SafeCopyKey(string fromKeyName, System.Data.Common.DbConnectionStringBuilder from, string toKeyName, System.Data.Common.DbConnectionStringBuilder to)
        {
            // Keys absent from the source are skipped, leaving the target's default value in
            // place.
            if (from.ContainsKey(fromKeyName))
            {
                to[toKeyName] = from[fromKeyName];
            }
        }

        private static string SafeTranslateSqlNativeClientToOleDb(string sqlKey)
        {
            // Most names are identical in both formats; three SqlClient names map to different OLE
            // DB names, and any other name maps to string.Empty.
            switch (sqlKey)
            {
                case "Application Name":
                case "Current Language":
                case "Workstation ID":
                case "AttachDbFilename":
                case "Connect Timeout":
                case "Data Source":
                case "Failover Partner":
                case "Network Library":
                case "Initial Catalog":
                case "Integrated Security":
                case "Persist Security Info":
                case "User ID":
                case "Password":
                case "Packet Size":
                case "Replication":
                case "User Instance":
                case "Context Connection":
                case "Transaction Binding":
                case "Enlist":
                case "Pooling":
                case "Min Pool Size":
                case "Max Pool Size":
                case "Asynchronous Processing":
                case "Connection Reset":
                case "Load Balance Timeout":
                case "Type System Version":
                    return sqlKey;
                case "MultipleActiveResultSets":
                    return "MARS Connection";
                case "Encrypt":
                    return "Use Encryption for Data";
                case "TrustServerCertificate":
                    return "Trust Server Certificate";
                default:
                    return string.Empty;
            }
        }
    }
}
