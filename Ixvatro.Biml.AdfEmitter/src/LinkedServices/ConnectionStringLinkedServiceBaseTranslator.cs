using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
    /// <summary>
    /// Linked services that connect through a connection string, given in the Biml or kept in
    /// Key Vault; both are written under "connectionString".
    /// </summary>
    internal static class ConnectionStringLinkedServiceBaseTranslator
    {
        internal static LinkedService GetLinkedService(Context context, AstAdfConnectionStringLinkedServiceBaseNode linkedServiceNode)
        {
            var linkedService = LinkedServiceBaseTranslator.GetLinkedService(context, linkedServiceNode);
            linkedService.Properties.TypeProperties.AddSimple(context, "connectionString", linkedServiceNode.ConnectionString, null);
            linkedService.Properties.TypeProperties.AddKeyVaultSecret(context, "connectionString", linkedServiceNode.ConnectionStringKVS, false);
            return linkedService;
        }
    }
}
