using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
    /// <summary>
    /// Retail store connectors that sign in with an access token, given in the Biml as a secure
    /// string or kept in Key Vault; both are written under "accessToken".
    /// </summary>
    internal static class AccessTokenRetailLinkedServiceBaseTranslator
    {
        internal static LinkedService GetLinkedService(Context context, AstAdfAccessTokenRetailLinkedServiceBaseNode linkedServiceNode)
        {
            var linkedService = LinkedServiceBaseTranslator.GetLinkedService(context, linkedServiceNode);
            linkedService.Properties.TypeProperties.AddSecureString(context, "accessToken", linkedServiceNode.AccessToken, false);
            linkedService.Properties.TypeProperties.AddKeyVaultSecret(context, "accessToken", linkedServiceNode.AccessTokenKVS, false);
            return linkedService;
        }
    }
}
