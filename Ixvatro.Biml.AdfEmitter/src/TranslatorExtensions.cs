using System.Collections.Generic;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Translators
{
    /// <summary>
    /// Adds Biml property values to the JSON property sets the translators build.
    /// </summary>
    internal static class TranslatorExtensions
    {
        /// <summary>
        /// Adds the value under the name unless it can be left out: a value equal to its default
        /// is left out, and so is an empty one (null or ""). With translateEvenIfEmpty the value is
        /// always written, an empty value falling back to the default (null when both are empty).
        /// </summary>
        internal static void AddSimple<T>(this PropertyCollection properties, string name, T value, T defaultValue = default(T), bool translateEvenIfEmpty = false)
        {
            object written = value;
            if (IsEmpty(value))
            {
                if (!translateEvenIfEmpty)
                {
                    return;
                }

                written = IsEmpty(defaultValue) ? null : (object)defaultValue;
            }
            else if (!translateEvenIfEmpty && EqualityComparer<T>.Default.Equals(value, defaultValue))
            {
                return;
            }

            properties.Add(new SimpleProperty(name, written));
        }

        internal static void AddSimple<T>(this PropertyCollection properties, Context context, string name, T value, T defaultValue, bool translateEvenIfEmpty = false)
        {
            properties.AddSimple(name, value, defaultValue, translateEvenIfEmpty);
        }

        /// <summary>
        /// Writes a secret given in the Biml as { "type": "SecureString", "value": ... }.
        /// </summary>
        internal static void AddSecureString(this PropertyCollection properties, Context context, string name, string value, bool translateEvenIfEmpty)
        {
            if (string.IsNullOrEmpty(value) && !translateEvenIfEmpty)
            {
                return;
            }

            var secureString = new NestedTypeProperty(name, "SecureString");
            secureString.Properties.Add(new SimpleProperty("value", value ?? string.Empty));
            properties.Add(secureString);
        }

        /// <summary>
        /// Writes a secret kept in Azure Key Vault as { "type": "AzureKeyVaultSecret", "store":
        /// reference to the key vault linked service, "secretName": ..., "secretVersion": ... }.
        /// Without a key vault secret node there is nothing to write.
        /// </summary>
        internal static void AddKeyVaultSecret(this PropertyCollection properties, Context context, string name, AstAdfKeyVaultSecretNode keyVaultSecret, bool translateEvenIfEmpty)
        {
            if (keyVaultSecret == null)
            {
                return;
            }

            var secret = new NestedTypeProperty(name, "AzureKeyVaultSecret");
            secret.Properties.Add(new SimpleProperty("store", GetReference(keyVaultSecret.LinkedService == null ? null : keyVaultSecret.LinkedService.Name, "LinkedServiceReference")));
            secret.Properties.AddSimple("secretName", keyVaultSecret.SecretName, translateEvenIfEmpty: translateEvenIfEmpty);
            secret.Properties.AddSimple("secretVersion", keyVaultSecret.SecretVersion);
            properties.Add(secret);
        }

        /// <summary>
        /// A reference to another resource of the factory, e.g. { "referenceName": "Blob", "type": "LinkedServiceReference" }.
        /// </summary>
        internal static JObject GetReference(string referenceName, string referenceType)
        {
            return new JObject { { "referenceName", referenceName }, { "type", referenceType } };
        }

        /// <summary>
        /// The Data Factory type of a node, read from its node type name: AstAdfAzureBlobDatasetNode
        /// gives AzureBlob with the suffix "Dataset", AstAdfAzureSqlSinkNode gives AzureSqlSink.
        /// A trailing "Legacy" names the older version of a connector, whose type is the plain name.
        /// </summary>
        internal static string GetAdfTypeName(object node, string suffix)
        {
            string name = node.GetType().Name;
            if (name.StartsWith("AstAdf"))
            {
                name = name.Substring("AstAdf".Length);
            }

            if (name.EndsWith("Node"))
            {
                name = name.Substring(0, name.Length - "Node".Length);
            }

            if (!string.IsNullOrEmpty(suffix) && name.EndsWith(suffix) && name.Length > suffix.Length)
            {
                name = name.Substring(0, name.Length - suffix.Length);
            }

            if (name.EndsWith("Legacy"))
            {
                name = name.Substring(0, name.Length - "Legacy".Length);
            }

            return name;
        }

        private static bool IsEmpty(object value)
        {
            return value == null || (value is string text && text.Length == 0);
        }
    }
}
