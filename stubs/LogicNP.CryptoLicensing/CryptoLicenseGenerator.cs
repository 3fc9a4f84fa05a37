// Stand-in for CryptoLicenseGenerator of the commercial LogicNP.CryptoLicensing library, written
// from the caller 006 LicenseKeys/LicenseKeyGenerator. It has only the members that caller uses and
// generates no licence code: Generate always refuses.
namespace LogicNP.CryptoLicensing
{
    using System;
    using System.IO;

    public class CryptoLicenseGenerator
    {
        public CryptoLicenseGenerator()
        {
        }

        public CryptoLicenseGenerator(string licenseProjectFilePath)
        {
            using (var licenseProjectStream = File.OpenRead(licenseProjectFilePath))
            {
                LoadProject(licenseProjectStream);
            }
        }

        public string UserData { get; set; }

        private string _activeProfile;

        public void LoadProject(Stream licenseProjectStream)
        {
            if (licenseProjectStream == null)
            {
                throw new ArgumentNullException("licenseProjectStream");
            }
        }

        public void SetActiveProfile(string profileName)
        {
            _activeProfile = profileName;
        }

        public string Generate()
        {
            throw new NotSupportedException("This stand-in for the licence library generates no licence codes.");
        }
    }
}
