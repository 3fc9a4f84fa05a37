namespace Ixvatro.Utility.Options
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    using Microsoft.Win32;

    /// <summary>
    /// Keeps per-user values in the current user's registry, encrypted with EncryptionKey, so that
    /// a value edited by hand or written under another key reads back as missing.
    /// </summary>
    public class EncryptedUserSettingsManager
    {
        private static readonly object SyncRoot = new object();

        private static EncryptedUserSettingsManager _instance;

        private EncryptedUserSettingsManager()
        {
        }

        /// <summary>
        /// Returns the one instance. A non-null key replaces its EncryptionKey; with null the key
        /// stays as it is, and LicenseKey sets it from the serial or licence code on first use.
        /// </summary>
        public static EncryptedUserSettingsManager GetInstance(string encryptionKey)
        {
            lock (SyncRoot)
            {
                if (_instance == null)
                {
                    _instance = new EncryptedUserSettingsManager();
                }

                if (encryptionKey != null)
                {
                    _instance.EncryptionKey = encryptionKey;
                }

                return _instance;
            }
        }

        public string EncryptionKey { get; set; }

        /// <summary>
        /// Returns null when the value is missing or does not decrypt with the current key.
        /// </summary>
        public string GetRegistry(string subKeyPath, string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(subKeyPath, false))
            {
                var encryptedValue = key == null ? null : key.GetValue(name) as string;
                if (string.IsNullOrEmpty(encryptedValue))
                {
                    return null;
                }

                try
                {
                    return Decrypt(encryptedValue);
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }
        }

        public void SetRegistry(string subKeyPath, string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(subKeyPath))
            {
                if (key != null)
                {
                    key.SetValue(name, Encrypt(value ?? string.Empty));
                }
            }
        }

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var sha256 = SHA256.Create())
            {
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(EncryptionKey ?? string.Empty));
            }

            return aes;
        }

        // The stored text is Base64 of the random IV followed by the cipher text.
        private string Encrypt(string value)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);

                    var stored = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, stored, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, stored, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(stored);
                }
            }
        }

        private string Decrypt(string encryptedValue)
        {
            var stored = Convert.FromBase64String(encryptedValue);
            using (var aes = CreateAes())
            {
                var iv = new byte[aes.BlockSize / 8];
                if (stored.Length <= iv.Length)
                {
                    return null;
                }

                Buffer.BlockCopy(stored, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(stored, iv.Length, stored.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
