// Stand-in for the LicenseStorageMode enum of the commercial LogicNP.CryptoLicensing library,
// written from the callers in 006 LicenseKeys. Only the member the callers use.
namespace LogicNP.CryptoLicensing
{
    /// <summary>
    /// Where a CryptoLicense keeps its licence code between runs.
    /// </summary>
    public enum LicenseStorageMode
    {
        /// <summary>
        /// The storage path names a registry value as "HIVE\Sub\Key@ValueName".
        /// </summary>
        Custom
    }
}
