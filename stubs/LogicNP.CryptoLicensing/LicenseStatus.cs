// Stand-in for the LicenseStatus flags of the commercial LogicNP.CryptoLicensing library,
// written from the callers in 006 LicenseKeys (they test Valid, NotLoaded and InvalidUserData).
namespace LogicNP.CryptoLicensing
{
    using System;

    [Flags]
    public enum LicenseStatus
    {
        Valid = 0,

        /// <summary>
        /// No licence code has been given.
        /// </summary>
        NotLoaded = 1,

        InvalidUserData = 2,

        /// <summary>
        /// A licence code was given but could not be verified. The stand-in holds no verification
        /// scheme, so every code given ends here.
        /// </summary>
        InvalidSignature = 4
    }
}
