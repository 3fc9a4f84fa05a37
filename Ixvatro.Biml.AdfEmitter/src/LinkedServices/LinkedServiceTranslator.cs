/*
 * Turns a linked service node into a LinkedService by the first matching type test. The
 * access-token and connection-string branches start from the base translator's name and type, then
 * add their secret entries.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
    /// <summary>
    /// Picks the translator of a linked service node by its type, most derived first.
    /// </summary>
    internal static class LinkedServiceTranslator
    {
        internal static LinkedService GetLinkedService(Context context, AstAdfLinkedServiceBaseNode linkedServiceNode)
        {
            if (linkedServiceNode is AstAdfSnowflakeLegacyLinkedServiceNode snowflakeLegacy) return SnowflakeLegacyLinkedServiceTranslator.GetLinkedService(context, snowflakeLegacy);
            if (linkedServiceNode is AstAdfMagnetoLinkedServiceNode magneto) return MagnetoLinkedServiceTranslator.GetLinkedService(context, magneto);
            // The token is added first as a secure string, then as a Key Vault secret under the
            // same key; since PropertyCollection replaces an entry of the same name in place, when
            // both are set only the Key Vault form is written.
            if (linkedServiceNode is AstAdfAccessTokenRetailLinkedServiceBaseNode accessTokenRetail) return AccessTokenRetailLinkedServiceBaseTranslator.GetLinkedService(context, accessTokenRetail);
            // Same order as above: a Key Vault connection string replaces a plain one given
            // alongside it.
            if (linkedServiceNode is AstAdfConnectionStringLinkedServiceBaseNode connectionString) return ConnectionStringLinkedServiceBaseTranslator.GetLinkedService(context, connectionString);
            // Here the resource gets only its name and type, and with no typeProperties entries
            // the "typeProperties" object is left out.
            return LinkedServiceBaseTranslator.GetLinkedService(context, linkedServiceNode);
        }
    }
}
