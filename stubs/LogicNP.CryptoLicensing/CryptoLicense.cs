// Stand-in for CryptoLicense of the commercial LogicNP.CryptoLicensing library, written from the
// callers in 006 LicenseKeys. It has only the members they call. It makes and accepts no key: it
// holds no signature scheme, so no licence code it is given ever loads as valid, it carries no user
// data and no feature, and no evaluation is ever running.
namespace LogicNP.CryptoLicensing
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    using Microsoft.Win32;

    public class CryptoLicense
    {
        private static readonly Regex SerialPattern = new Regex("^[A-Za-z0-9]{4,}(-[A-Za-z0-9]{4,})+$");

        private readonly LicenseStorageMode _storageMode;

        private readonly string _storagePath;

        private string _licenseCode;

        /// <param name="validationKey">The key that would verify licence codes; the stand-in verifies none.</param>
        public CryptoLicense(LicenseStorageMode storageMode, string storagePath, string validationKey)
        {
            _storageMode = storageMode;
            _storagePath = storagePath;
            Status = LicenseStatus.NotLoaded;
        }

        /// <summary>
        /// Setting a code never makes it valid: an empty code is NotLoaded, any other code is
        /// InvalidSignature.
        /// </summary>
        public string LicenseCode
        {
            get
            {
                return _licenseCode;
            }

            set
            {
                _licenseCode = value;
                Status = string.IsNullOrWhiteSpace(value) ? LicenseStatus.NotLoaded : LicenseStatus.InvalidSignature;
            }
        }

        /// <summary>
        /// The data signed into a licence code. No code is ever verified, so there is none.
        /// </summary>
        public string UserData
        {
            get
            {
                return null;
            }
        }

        public LicenseStatus Status { get; private set; }

        /// <summary>
        /// A serial is short groups of letters and digits joined by dashes; anything else is taken
        /// as a licence code.
        /// </summary>
        public static bool IsSerial(string text)
        {
            return text != null && SerialPattern.IsMatch(text.Trim());
        }

        /// <summary>
        /// Reads the stored licence code, if any, from the registry value the storage path names.
        /// </summary>
        public void Load()
        {
            string keyName;
            string valueName;
            if (TrySplitStoragePath(out keyName, out valueName))
            {
                LicenseCode = Registry.GetValue(keyName, valueName, null) as string;
            }
        }

        /// <summary>
        /// Stores the current licence code in the registry value the storage path names.
        /// </summary>
        public void Save()
        {
            string keyName;
            string valueName;
            if (TrySplitStoragePath(out keyName, out valueName))
            {
                Registry.SetValue(keyName, valueName, LicenseCode ?? string.Empty);
            }
        }

        public bool IsEvaluationExpired()
        {
            return Status != LicenseStatus.Valid;
        }

        public bool IsEvaluationTampered()
        {
            return false;
        }

        public bool IsFeaturePresentEx(int featureIndex)
        {
            return false;
        }

        /// <summary>
        /// 24 characters derived from the machine name.
        /// </summary>
        public string GetLocalMachineCodeAsString()
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()));
                return Convert.ToBase64String(hash, 0, 18);
            }
        }

        private bool TrySplitStoragePath(out string keyName, out string valueName)
        {
            keyName = null;
            valueName = null;

            int indexOfAt = _storagePath == null ? -1 : _storagePath.LastIndexOf('@');
            if (_storageMode != LicenseStorageMode.Custom || indexOfAt <= 0 || indexOfAt == _storagePath.Length - 1)
            {
                return false;
            }

            keyName = _storagePath.Substring(0, indexOfAt);
            valueName = _storagePath.Substring(indexOfAt + 1);
            return true;
        }
    }
}
