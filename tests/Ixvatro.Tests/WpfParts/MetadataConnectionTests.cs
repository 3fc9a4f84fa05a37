/*
 * Drives the metadata connection view model with an in-memory settings store. The view model loads
 * connection strings into server, user and authentication fields, writes the server back to the
 * store, and builds a connection string from its fields. The tests cover a SQL login whose
 * password appears only once RememberPassword is set, the mapping of authentication keywords, and
 * Windows authentication written as SSPI. A licence key is installed first, before the view model
 * is created.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using BimlFlexExcel.TaskPanes;
using Ixvatro.Biml.Extensions.Database.SqlServerAuthentication;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Options;
using Ixvatro.Windows.Controls.Biml.MetadataConnection;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 001: the metadata connection task pane reads a connection string into its fields and builds one from them.
    /// </summary>
    public class MetadataConnectionTests
    {
        /// <summary>
        /// Keeps values in a public dictionary, so tests can seed "Database" before construction
        /// and read "Server" afterwards; Get returns null for a missing key.
        /// </summary>
        private class SettingsProvider : IMetadataConnectionSettingsProvider
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public event PropertyChangedEventHandler SettingChanged;

            public object Get(string key)
            {
                return Values.TryGetValue(key, out object value) ? value : null;
            }

            public void Set(string key, object value)
            {
                Values[key] = value;
            }

            public string GetConnectionString(bool serverLevel)
            {
                return null;
            }
        }

        private static MetadataConnectionInfoViewModel CreateViewModel(SettingsProvider provider)
        {
            // The task pane watches the product's licence key, so one must be set (never validated here).
            if (LicensedFeatureManager.GetInstance().LicenseKey == null)
            {
                // The check above means the key is installed at most once per process, through the
                // manager reached by GetInstance, and later calls reuse it.
                LicensedFeatureManager.GetInstance().SetCustomLicenseKey(new LicenseKey(new MemoryStream(Encoding.UTF8.GetBytes("<project key>")),
                    @"HKEY_CURRENT_USER\Software\Ixvatro.Tests\WpfParts", typeof(MetadataConnectionTests).Assembly.GetName(), new MemoryStream(), EncryptedUserSettingsManager.GetInstance(null), null));
            }

            return new MetadataConnectionInfoViewModel(provider, null, Path.GetTempPath(), false, false);
        }

        [Fact]
        public void ParsesASqlLoginAndBuildsItBackWithoutTheUnrememberedPassword()
        {
            var provider = new SettingsProvider();
            // "Database" is seeded in the store, and "Metadata" is also passed when loading, which
            // matches the Initial Catalog expected below.
            provider.Values["Database"] = "Metadata";
            var viewModel = CreateViewModel(provider);

            // The string uses the Uid and Pwd aliases and Integrated Security=false; these must
            // come out as the user name, the password and SQL Server authentication.
            viewModel.LoadValuesFromConnectionString("Server=db01;Uid=loader;Pwd=secret;Integrated Security=false", "Metadata");

            Assert.Equal("db01", viewModel.Server);
            Assert.Equal("loader", viewModel.UserName);
            Assert.Equal(SqlServerAuthenticationType.SqlServerAuthentication, viewModel.Authentication);
            // Loading also writes the parsed server into the provider's store.
            Assert.Equal("db01", provider.Values["Server"]);
            // Keys come out in long form, with Server written as Data Source and Uid as User ID;
            // no Integrated Security is written for a SQL login, and the password is left out
            // while RememberPassword is false.
            Assert.Equal("Data Source=db01;Initial Catalog=Metadata;User ID=loader", viewModel.GetConnectionString());

            viewModel.RememberPassword = true;
            // Once remembering is on, the password read from the loaded string is appended.
            Assert.Equal("Data Source=db01;Initial Catalog=Metadata;User ID=loader;Password=secret", viewModel.GetConnectionString());
        }

        [Fact]
        public void MapsAuthenticationValuesAndWritesWindowsAuthenticationAsSspi()
        {
            var provider = new SettingsProvider();
            provider.Values["Database"] = "Metadata";
            var viewModel = CreateViewModel(provider);

            // Keywords are given in lower case: "active directory password" maps to AAD password
            // authentication, and "false" maps to SQL Server authentication.
            Assert.Equal(SqlServerAuthenticationType.AadPasswordAuthentication, viewModel.GetSqlAuthTypeFromConnectionStringPropertyValue("active directory password"));
            Assert.Equal(SqlServerAuthenticationType.SqlServerAuthentication, viewModel.GetSqlAuthTypeFromConnectionStringPropertyValue("false"));

            // Trusted_Connection=yes must be read as Windows authentication, which is then written
            // back as Integrated Security=SSPI.
            viewModel.LoadValuesFromConnectionString("Data Source=db02;Trusted_Connection=yes", "Metadata");

            Assert.Equal(SqlServerAuthenticationType.WindowsAuthentication, viewModel.Authentication);
            Assert.Equal("Data Source=db02;Initial Catalog=Metadata;Integrated Security=SSPI", viewModel.GetConnectionString());
        }
    }
}
