/*
 * Takes LicenseKey through four cases: no key, a saved serial, an asynchronous check and a licence
 * code. Each runs against the service the static constructor registers at
 * LicenseKey.LicenseServiceUrl. Every test builds its key over its own registry subkey under
 * HKEY_CURRENT_USER, which Dispose removes. The last test also checks that LicensedFeatureManager
 * keeps gated features off.
 */
namespace Ixvatro.Tests.Utility
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;

    using Ixvatro.Utility.AppDomain;
    using Ixvatro.Utility.LicenseKeys;
    using Ixvatro.Utility.Options;

    using Microsoft.Win32;

    using global::Stubs.LicensingServer;

    using Xunit;

    /// <summary>
    /// The key is built and handed to LicensedFeatureManager as 011 InstallationManager does, and
    /// checked as its CheckLicense / CheckLicenseAsync do. The licensing service is the refusing
    /// stand-in on this machine.
    /// </summary>
    public class LicensingTests : IDisposable
    {
        /// <summary>
        /// Passed to UpdateLicense in the last test, where it is refused as not valid for this
        /// machine.
        /// </summary>
        private const string LicenceCode = "AAEAAAD/////AQAAAAAAAAAMAgAAAE1TeXN0ZW0uRGF0YSwgVmVyc2lvbj00LjAuMC4w";

        /// <summary>
        /// xUnit makes a new instance for each test, so a new GUID gives every test an empty
        /// subkey.
        /// </summary>
        private readonly string _subKeyPath = @"Software\Ixvatro.Tests\" + Guid.NewGuid().ToString("N");

        static LicensingTests()
        {
            LicensingServerStandIn.Register(LicenseKey.LicenseServiceUrl);
        }

        public void Dispose()
        {
            // false keeps Dispose from throwing when the subkey was never written.
            Registry.CurrentUser.DeleteSubKeyTree(_subKeyPath, false);
        }

        private LicenseKey CreateLicenseKey()
        {
            var projectKeyStream = new MemoryStream(Encoding.UTF8.GetBytes("<project key>"));
            return new LicenseKey(projectKeyStream, @"HKEY_CURRENT_USER\" + _subKeyPath, GetType().Assembly.GetName(), new MemoryStream(), EncryptedUserSettingsManager.GetInstance(null), null);
        }

        [Fact]
        public void NoKeyEnteredIsUnlicensed()
        {
            var licenseKey = CreateLicenseKey();

            // With nothing saved under the subkey, the check finds no key and asks for one.
            licenseKey.UpdateLicense();

            Assert.True(licenseKey.IsLicenseNotEntered);
            Assert.True(licenseKey.HasError);
            Assert.False(licenseKey.IsValid);
            Assert.Equal("Please enter your product key.", licenseKey.Message);
        }

        [Fact]
        public void SavedSerialIsRefusedByTheLicensingService()
        {
            var licenseKey = CreateLicenseKey();
            // The serial is saved first, so the next UpdateLicense has a key to check and the
            // refusal comes from the service.
            licenseKey.SaveLicense("ABCD-EFGH-JKLM-NPQR");

            licenseKey.UpdateLicense();

            Assert.False(licenseKey.IsLicenseNotEntered);
            Assert.True(licenseKey.HasError);
            Assert.False(licenseKey.IsValid);
            Assert.Equal(LicensingServerStandIn.RefusalMessage, licenseKey.Message);
        }

        [Fact]
        public void AsyncCheckReportsTheServiceRefusal()
        {
            var licenseKey = CreateLicenseKey();
            var completed = new ManualResetEventSlim();

            licenseKey.UpdateLicenseAsync("ABCD-EFGH-JKLM-NPQR", ar => completed.Set());

            // The callback sets the event; Wait returns false after 30 seconds without it, which
            // fails the test instead of hanging.
            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(licenseKey.HasError);
            Assert.False(licenseKey.IsValid);
            Assert.Equal(LicensingServerStandIn.RefusalMessage, licenseKey.Message);
        }

        [Fact]
        public void LicenceCodeIsUnlicensedAndGatedFeaturesAreRefused()
        {
            var licenseKey = CreateLicenseKey();
            // Set before the update, so the feature flags read below come from this key's failed
            // check.
            LicensedFeatureManager.GetInstance().SetCustomLicenseKey(licenseKey);

            licenseKey.UpdateLicense(LicenceCode);

            Assert.True(licenseKey.HasError);
            Assert.False(licenseKey.IsValid);
            Assert.Equal("Product key is not valid for this machine.", licenseKey.Message);

            var features = LicensedFeatureManager.GetInstance();
            Assert.False(features.EnableThirdPartySsisTasksAndComponents);
            Assert.False(features.EnableMetadataModels);
            Assert.Equal(TimeSpan.FromHours(1), AppDomainLimits.BimlEngineDefault.TotalElapsedTime);
        }
    }
}
