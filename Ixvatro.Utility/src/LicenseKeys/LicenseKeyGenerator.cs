/*
 * Produces license codes from a CryptoLicensing project loaded from a file path or stream.
 * GenerateLicense selects a profile, attaches the user data and returns the generated code.
 */
namespace Ixvatro.Utility.LicenseKeys
{
    using System.IO;

    using LogicNP.CryptoLicensing;

    public class LicenseKeyGenerator
    {
        private readonly CryptoLicenseGenerator _cryptoLicenseGenerator;

        public LicenseKeyGenerator(string licenseProjectFilePath)
        {
            _cryptoLicenseGenerator = new CryptoLicenseGenerator(licenseProjectFilePath);
        }

        public LicenseKeyGenerator(Stream licenseProjectStream)
        {
            _cryptoLicenseGenerator = new CryptoLicenseGenerator();
            _cryptoLicenseGenerator.LoadProject(licenseProjectStream);
        }

        /// <summary>
        /// Returns null for an empty profile name. The profile and user data remain set on the
        /// generator for later calls.
        /// </summary>
        public string GenerateLicense(string profileName, string userData)
        {
            if (!string.IsNullOrEmpty(profileName))
            {
                _cryptoLicenseGenerator.SetActiveProfile(profileName);

                _cryptoLicenseGenerator.UserData = userData;

                return _cryptoLicenseGenerator.Generate();
            }

            return null;
        }
    }
}
