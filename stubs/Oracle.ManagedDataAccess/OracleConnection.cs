// Stand-in for Oracle.ManagedDataAccess.Client.OracleConnection of the Oracle managed ADO.NET driver.
// 002's DatabaseProviderSelector names only its type (for the assembly-qualified provider name). It is
// no IDbConnection, so a provider built on it gets no connection and reports that it could not create
// one: no Oracle server runs here.
namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection
    {
    }
}
