/*
 * Maps a Biml connection node to the IDatabaseProvider that fits its database platform and client
 * technology. GetDatabaseProvider tests the node's concrete type in a fixed order. For OLE DB,
 * ODBC and ADO.NET nodes it then narrows the choice by one of three things: the provider name in
 * the connection string, the ADO.NET Provider property, or the driver registered for an ODBC DSN
 * in the Windows registry. Each branch builds a new provider from the node's connection string
 * with ConsumerType.TopLevel. When nothing more specific matches, it returns a generic provider
 * for that technology. The class keeps no state between calls.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.Win32;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Utility.Database;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Utility.Database
{
    public class DatabaseProviderSelector
    {
        /// <summary>
        /// True only for an OLE DB node whose rendered connection string contains the ACE provider
        /// name anywhere, ignoring case. For example, "Provider=Microsoft.ACE.OLEDB.12.0;Data
        /// Source=book.xlsx" gives true, while a null string or any other node type gives false.
        /// </summary>
        public static bool IsExcelOleDb(AstConnectionBaseNode connectionBaseNode)
        {
            var connNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstOleDbConnectionNode;

            return connNode != null && connNode.RenderedConnectionString != null && connNode.RenderedConnectionString.IndexOf("Microsoft.ACE.OLEDB", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The type tests run top to bottom and the first cast that succeeds decides the family.
        /// Moving a block therefore changes the result for any node type that passes more than one
        /// test. Nodes that match none of the tests fall through to GenericProvider, built from the
        /// rendered connection string.
        /// </summary>
        public static IDatabaseProvider GetDatabaseProvider(AstConnectionBaseNode connectionBaseNode)
        {
            var teradataConnNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstTeradataConnectionNode;
            if (teradataConnNode != null)
            {
                // Both outcomes build the same provider class and differ only in the connection
                // type name passed as the second argument. When GetTeradataConnectionType returns
                // null, OdbcConnection's assembly-qualified name is used instead.
                Type teradataType = Ixvatro.Languages.Biml.Connection.AstTeradataConnectionNode.GetTeradataConnectionType();
                if (teradataType != null)
                {
                    return new Ixvatro.Utility.Database.Providers.TeradataAttunityProvider(teradataConnNode.RenderedConnectionString,
                        teradataType.AssemblyQualifiedName, ConsumerType.TopLevel);
                }
                else
                {
                    return new Ixvatro.Utility.Database.Providers.TeradataAttunityProvider(teradataConnNode.RenderedConnectionString,
                        typeof (OdbcConnection).AssemblyQualifiedName, ConsumerType.TopLevel);
                }
            }

            var oracleConnNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstOracleConnectionNode;
            if (oracleConnNode != null)
            {
                // A non-null type selects OracleClientProvider with that type's name. A null type
                // switches to OracleOdpProvider bound to the managed ODP.NET OracleConnection
                // type. Both carry the node's IsDatabaseCharSetUnicode flag.
                Type oracleType = Ixvatro.Languages.Biml.Connection.AstOracleConnectionNode.GetOracleConnectionType();
                if (oracleType != null)
                {
                    return new Ixvatro.Utility.Database.Providers.OracleClientProvider(oracleConnNode.RenderedConnectionString,
                        oracleType.AssemblyQualifiedName, ConsumerType.TopLevel, oracleConnNode.IsDatabaseCharSetUnicode);
                }
                else
                {
                    return new Ixvatro.Utility.Database.Providers.OracleOdpProvider(oracleConnNode.RenderedConnectionString,
                        typeof (Oracle.ManagedDataAccess.Client.OracleConnection).AssemblyQualifiedName, ConsumerType.TopLevel, oracleConnNode.IsDatabaseCharSetUnicode);
                }
            }

            var pdwConnectionNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstSqlServerPdwConnectionNode;
            if (pdwConnectionNode != null)
            {
                // Built from the node's ConnectionString property, with no connection type name.
                return new Ixvatro.Utility.Database.Providers.SqlServerPdwOleDbProvider(pdwConnectionNode.ConnectionString, null, ConsumerType.TopLevel);
            }

            var oleDbConnectionNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstOleDbConnectionNode;
            if (oleDbConnectionNode != null)
            {
                // Only the connection string is passed on, so the choice depends solely on the
                // provider name found in it.
                return GetOleDbDatabaseProvider(oleDbConnectionNode.RenderedConnectionString);
            }

            var odbcConnectionNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstOdbcConnectionNode;
            if (odbcConnectionNode != null)
            {
                return GetOdbcDatabaseProvider(odbcConnectionNode);
            }

            var adoConnectionNode = connectionBaseNode as Ixvatro.Languages.Biml.Connection.AstAdoNetConnectionNode;
            if (adoConnectionNode != null)
            {
                // A missing Provider ends selection with an exception instead of reaching the SQL
                // Server default at the end of this block.
                if (adoConnectionNode.Provider == null)
                {
                    throw new NullReferenceException("ADO.Net requires a Provider");
                }

                // Each Provider test is a case-insensitive prefix match, tried in order, and the
                // first matching prefix wins.
                if (adoConnectionNode.Provider.StartsWith("MySql.Data.MySqlClient", StringComparison.OrdinalIgnoreCase) || adoConnectionNode.Provider.StartsWith("Devart.Data.MySql", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.MySqlAdoNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("System.Data.OracleClient", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.OracleMicrosoftNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("Oracle.DataAccess.Client", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.OracleOracleAdoNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("System.Data.SqlClient", StringComparison.OrdinalIgnoreCase) || adoConnectionNode.Provider.StartsWith("SQL", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SqlServerAdoNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("Microsoft.Data.SqlClient", StringComparison.OrdinalIgnoreCase) || adoConnectionNode.Provider.StartsWith("SQL", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SqlServerMdsAdoNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("Sybase.Data.AseClient", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SybaseAdoNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                // The full OdbcConnection type name is tested before the shorter
                // "System.Data.Odbc" prefix further down. "System.Data.Odbc.OdbcConnection" goes
                // straight to GenericOdbcProvider, while a name such as "System.Data.Odbc.Other"
                // reaches the DSN lookup in GetOdbcDatabaseProvider. Swapping the two tests would
                // send both through the lookup.
                if (adoConnectionNode.Provider.StartsWith("System.Data.Odbc.OdbcConnection", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.GenericOdbcProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("System.Data.OleDb", StringComparison.OrdinalIgnoreCase))
                {
                    return GetOleDbDatabaseProvider(adoConnectionNode.RenderedConnectionString);
                }
                if (adoConnectionNode.Provider.StartsWith("Ingres", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.IngresAdoNetProvider(adoConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }
                if (adoConnectionNode.Provider.StartsWith("System.Data.Odbc", StringComparison.OrdinalIgnoreCase))
                {
                    return GetOdbcDatabaseProvider(adoConnectionNode);
                }
                // Any Provider not recognised above falls back to the SQL Server ADO.NET provider.
                // This is the only ADO.NET branch that passes the Provider string through as its
                // second argument.
                return new Ixvatro.Utility.Database.Providers.SqlServerAdoNetProvider(adoConnectionNode.RenderedConnectionString, adoConnectionNode.Provider, ConsumerType.TopLevel);
            }

            return new Ixvatro.Utility.Database.Providers.GenericProvider(connectionBaseNode.RenderedConnectionString, null, ConsumerType.TopLevel);
        }

        /// <summary>
        /// Parses the rendered connection string to get its DSN, then looks up the driver name
        /// registered for that DSN. A string with no DSN, or a DSN absent from the registry, yields
        /// null and so GenericOdbcProvider. The AstDbConnectionNode parameter lets both ODBC nodes
        /// and ADO.NET nodes with an ODBC provider reach this method.
        /// </summary>
        private static IDatabaseProvider GetOdbcDatabaseProvider(AstDbConnectionNode dbConnectionNode)
        {
            var builder = new OdbcConnectionStringBuilder(dbConnectionNode.RenderedConnectionString);
            var odbcDsnPlatform = GetOdbcDsnPlatform(builder.Dsn);
            if (odbcDsnPlatform != null)
            {
                // The tests run against the driver name; for example, a DSN registered with
                // "Snowflake ODBC Driver" selects SnowflakeOdbcProvider. The Snowflake, Teradata
                // and MySql tests ignore case, while the Ingres and Progress tests use the default
                // case-sensitive comparison. The Oracle test matches anywhere in the lowercased
                // name rather than only as a prefix.
                if (odbcDsnPlatform.StartsWith("Snowflake", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SnowflakeOdbcProvider(dbConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }

                if (odbcDsnPlatform.StartsWith("Ingres"))
                {
                    return new Ixvatro.Utility.Database.Providers.IngresOdbcProvider(dbConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }

                if (odbcDsnPlatform.StartsWith("Progress"))
                {
                    return new Ixvatro.Utility.Database.Providers.OpenEdgeOdbcProvider(dbConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }

                if (odbcDsnPlatform.StartsWith("Teradata", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.TeradataOdbcProvider(dbConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }

                if (odbcDsnPlatform.StartsWith("MySql", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.MySqlOdbcProvider(dbConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
                }

                if (odbcDsnPlatform.ToLower().Contains("oracle"))
                {
                    // Only this ODBC branch passes a connection type name, OdbcConnection's
                    // assembly-qualified name.
                    return new Ixvatro.Utility.Database.Providers.OracleOdbcProvider(dbConnectionNode.RenderedConnectionString, typeof(System.Data.Odbc.OdbcConnection).AssemblyQualifiedName, ConsumerType.TopLevel);
                }

            }

            return new Ixvatro.Utility.Database.Providers.GenericOdbcProvider(dbConnectionNode.RenderedConnectionString, null, ConsumerType.TopLevel);
        }

        /// <summary>
        /// Chooses by the provider name that GetOleDbProvider takes from the connection string.
        /// Case-insensitive prefix tests let versioned names match their family: "SQLNCLI11"
        /// selects SqlServerOleDbNcliProvider and "MSOLEDBSQL19" selects SqlServerOleDbProvider. A
        /// null or unmatched provider name gives GenericOleDbProvider.
        /// </summary>
        private static IDatabaseProvider GetOleDbDatabaseProvider(string connectionString)
        {
            string provider = Ixvatro.Languages.Biml.Connection.AstOleDbConnectionNode.GetOleDbProvider(connectionString);

            if (provider != null)
            {
                if (provider.StartsWith("MSDAORA", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.OracleMsftOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("NZOLEDB", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.NetezzaOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("OraOLEDB", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.OracleOleDbOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("Intellisoft OLE DB Provider for PostgreSQL", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("PGNP.1", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.PostgreSqlOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("SQLOLEDB", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("MSOLEDBSQL", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SqlServerOleDbProvider(connectionString, (string) null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("SQLNCLI", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SqlServerOleDbNcliProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("ASEOLEDB", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SybaseOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("sas.LocalProvider", StringComparison.OrdinalIgnoreCase))
                {
                    return new Ixvatro.Utility.Database.Providers.SasLocalOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                // Any of these four provider prefixes leads to the same Db2MicrosoftOleDbProvider
                // class.
                if (provider.StartsWith("DB2OLEDB", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("IBMOLEDB.DB2", StringComparison.OrdinalIgnoreCase) ||
                    provider.StartsWith("IBMDADB2", StringComparison.OrdinalIgnoreCase) || provider.StartsWith("IBMOLEDB.IBMDBCL", StringComparison.OrdinalIgnoreCase))
                {
                    return new Utility.Database.Providers.Db2MicrosoftOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
                if (provider.StartsWith("Microsoft.ACE.OLEDB", StringComparison.OrdinalIgnoreCase))
                {
                    return new Utility.Database.Providers.MicrosoftAceOleDbProvider(connectionString, null, ConsumerType.TopLevel);
                }
            }

            return new Ixvatro.Utility.Database.Providers.GenericOleDbProvider(connectionString, null, ConsumerType.TopLevel);
        }

        /// <summary>
        /// Returns the driver name stored under the DSN's value in the ODBC Data Sources key. It
        /// returns null for a null, empty or whitespace name, or for a DSN found in none of the
        /// locations. The locations are tried in order: current user, local machine, then the
        /// Wow6432Node copy under each. The first non-null value wins, so a user DSN shadows a
        /// machine DSN of the same name.
        /// </summary>
        public static string GetOdbcDsnPlatform(string dsnName)
        {
            string platform = null;

            if (!dsnName.IsNullOrWhiteSpace())
            {
                string secondaryMachineLocation = @"SOFTWARE\Wow6432Node\ODBC\ODBC.INI\ODBC Data Sources";
                platform = GetRegistryKeyValue(Registry.CurrentUser, @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources", dsnName);

                if (platform == null)
                {
                    platform = GetRegistryKeyValue(Registry.LocalMachine, @"SOFTWARE\ODBC\ODBC.INI\ODBC Data Sources", dsnName);
                }
                if (platform == null)
                {
                    platform = GetRegistryKeyValue(Registry.CurrentUser, secondaryMachineLocation, dsnName);
                }
                if (platform == null)
                {
                    platform = GetRegistryKeyValue(Registry.LocalMachine, secondaryMachineLocation, dsnName);
                }
            }

            return platform;
        }

        /// <summary>
        /// Returns the named value only if its data is a string. A missing subkey, a missing value,
        /// non-string data or any exception while opening or reading all yield null, so the caller
        /// simply moves on to its next location.
        /// </summary>
        private static string GetRegistryKeyValue(RegistryKey baseKey, string keyName, string valueName)
        {
            try
            {
                using (baseKey)
                {
                    using (RegistryKey rk = baseKey.OpenSubKey(keyName))
                    {
                        if (rk != null)
                        {
                            return rk.GetValue(valueName) as string;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
