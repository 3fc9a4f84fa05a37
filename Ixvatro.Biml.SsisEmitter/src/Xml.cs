using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Ixvatro.Biml.SsisEmitter
{
    /// <summary>
    /// Encryption of package XML for the SSIS protection levels: with a password (the element's
    /// content becomes an XML Encryption EncryptedData element) or with the current user's key
    /// (the content becomes base64 text protected by the platform's data protection API).
    /// </summary>
    internal static class Xml
    {
        private static readonly XNamespace EncryptionNamespace = "http://www.w3.org/2001/04/xmlenc#";

        /// <summary>
        /// Returns a copy of the element that keeps its name and attributes and holds, instead of
        /// its content, an EncryptedData element: the content (as UTF-16 XML text) encrypted with
        /// Triple DES in CBC mode, under a key derived from the password and a random salt. The salt
        /// and IV are written as attributes, the ciphertext as base64.
        /// </summary>
        public static XElement EncryptWithPassword(this XElement element, string password)
        {
            byte[] salt = new byte[8];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            byte[] plainText = Encoding.Unicode.GetBytes(string.Concat(element.Nodes().Select(node => node.ToString(SaveOptions.DisableFormatting))));

            using (var keyDerivation = new Rfc2898DeriveBytes(password ?? string.Empty, salt, 1000))
            using (var tripleDes = TripleDES.Create())
            {
                tripleDes.Mode = CipherMode.CBC;
                tripleDes.Padding = PaddingMode.PKCS7;
                tripleDes.Key = keyDerivation.GetBytes(24);
                tripleDes.GenerateIV();

                byte[] cipherText;
                using (var encryptor = tripleDes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainText, 0, plainText.Length);
                    }

                    cipherText = output.ToArray();
                }

                return new XElement(
                    element.Name,
                    element.Attributes(),
                    new XElement(
                        EncryptionNamespace + "EncryptedData",
                        new XAttribute("Type", "http://www.w3.org/2001/04/xmlenc#Element"),
                        new XAttribute("Salt", Convert.ToBase64String(salt)),
                        new XAttribute("IV", Convert.ToBase64String(tripleDes.IV)),
                        new XElement(EncryptionNamespace + "EncryptionMethod", new XAttribute("Algorithm", "http://www.w3.org/2001/04/xmlenc#tripledes-cbc")),
                        new XElement(EncryptionNamespace + "CipherData", new XElement(EncryptionNamespace + "CipherValue", Convert.ToBase64String(cipherText)))));
            }
        }

        /// <summary>
        /// Protects the element's XML text (the whole element, or only its content) for the current
        /// user and returns it as base64.
        /// </summary>
        public static string EncryptWithUserKey(this XElement element, Encoding encoding, bool includeElement)
        {
            string text = includeElement
                ? element.ToString(SaveOptions.DisableFormatting)
                : string.Concat(element.Nodes().Select(node => node.ToString(SaveOptions.DisableFormatting)));

            byte[] protectedBytes = ProtectedData.Protect(encoding.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Replaces the element's content by its user-key protected form (see EncryptWithUserKey);
        /// the name and attributes stay.
        /// </summary>
        public static void EncryptValueWithUserKey(this XElement element, Encoding encoding, bool includeElement)
        {
            element.SetValue(EncryptWithUserKey(element, encoding, includeElement));
        }
    }
}
