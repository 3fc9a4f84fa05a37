/*
 * Writes a minimal bundle archive to disk, opens it, wires its settings editor view model to a
 * recording browser host, and loads the settings page. The first executed script must hand the
 * page the category and its two settings as JSON, and the last must signal host initialization. A
 * notifyServer event from the page must write the new value back into the bundle's first setting.
 */
using System.IO;
using Ionic.Zip;
using Ixvatro.BimlStudio.ViewModels.Bundles;
using Ixvatro.BimlStudio.ViewModels.LogicalView;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 005: the bundle settings editor sends a bundle's settings to its page as JSON and applies the page's edits.
    /// </summary>
    public class BundleSettingsEditorTests
    {
        /// <summary>
        /// One category holding a string setting and a boolean setting; the string "dbo" and the
        /// boolean false reappear as typed JSON values in the assertions.
        /// </summary>
        private const string Manifest =
            "<Bundle xmlns=\"http://schemas.ixvatro.com/Bundle.xsd\" MetadataModelName=\"Model\">" +
            "<SettingCategories><Category Name=\"Connection\"><Settings>" +
            "<StringSetting Name=\"Schema\">dbo</StringSetting>" +
            "<BooleanSetting Name=\"UseSsl\">false</BooleanSetting>" +
            "</Settings></Category></SettingCategories>" +
            "</Bundle>";

        private static BundleFile OpenBundle()
        {
            // A random file name in the temp folder gives each run its own archive path.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bimlb");
            using (var zip = new ZipFile())
            {
                zip.AddEntry(BundleFile.DefaultManifestFileName, Manifest);
                zip.AddEntry("bundle.5.2.1.version", string.Empty);
                zip.Save(path);
            }

            // The zip has been saved and disposed by the using block before BundleFile opens the
            // same path.
            return new BundleFile(path);
        }

        [Fact]
        public void SendsTheSettingsAndAppliesThePagesEdits()
        {
            var bundle = OpenBundle();
            var viewModel = new BundleSettingsEditorViewModel(new BundleFileViewModel(bundle, null));
            var browser = new WpfBrowserHost();
            viewModel.InitializeForWebBrowser(new EventListenerHost(browser));

            browser.Load("http://WebComponentHost/FlexSettings.html");

            // Only fragments are matched, because each setting also carries properties such as
            // DisplayName whose values are not fixed by this test.
            Assert.Contains("GlobalEnvironment.Settings.setInitialData([{\"Name\":\"Connection\",\"Collapsed\":false,\"Categories\":[],\"Settings\":[" +
                "{\"Name\":\"Schema\",\"DisplayName\":", browser.ExecutedScripts[0]);
            Assert.Contains("\"Type\":\"string\",\"Value\":\"dbo\",\"Options\":null}", browser.ExecutedScripts[0]);
            Assert.Contains("\"Type\":\"boolean\",\"Value\":false,", browser.ExecutedScripts[0]);
            Assert.Equal("GlobalEnvironment.onHostInitialization();", browser.ExecutedScripts[browser.ExecutedScripts.Count - 1]);

            // The event names "schema" in lower case while the setting is "Schema", and the
            // assertion still expects the first setting to receive "stage".
            browser.RaiseJavascriptEvent("GlobalEnvironment.Settings.model", "notifyServer", "{\"Name\":\"schema\",\"Value\":\"stage\"}");

            Assert.Equal("stage", ((BundleStringSetting)bundle.Settings[0]).Value);
        }
    }
}
