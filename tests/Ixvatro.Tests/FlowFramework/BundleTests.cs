using System.IO;
using System.Linq;
using Ionic.Zip;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Files;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class BundleTests
    {
        private const string Manifest =
            "<Bundle xmlns=\"http://schemas.ixvatro.com/Bundle.xsd\" MetadataModelName=\"Model\">" +
            "<Files><File Name=\"Scripts/Load.biml\" FileEntryVisibility=\"Visible\" /><File Name=\"Code/Helper.cs\" FileEntryVisibility=\"Hidden\" /></Files>" +
            "<SettingCategories><Category Name=\"Connection\"><Settings>" +
            "<StringSetting Name=\"Server\">localhost</StringSetting>" +
            "<StringSetting Name=\"Schema\">dbo</StringSetting>" +
            "</Settings></Category></SettingCategories>" +
            "</Bundle>";

        private static string BuildBundle()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bimlb");
            using (var zip = new ZipFile())
            {
                zip.AddEntry(BundleFile.DefaultManifestFileName, Manifest);
                zip.AddEntry("Scripts/Load.biml", "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\" />");
                zip.AddEntry("Code/Helper.cs", "class Helper {}");
                zip.AddEntry("bundle.5.2.1.version", string.Empty);
                zip.Save(path);
            }

            return path;
        }

        [Fact]
        public void OpensManifestFilesAndSettings()
        {
            var bundle = new BundleFile(BuildBundle());

            Assert.Equal("Model", bundle.MetadataModelName);
            Assert.Equal("5.2.1.0", bundle.Version);
            Assert.Equal(2, bundle.Files.Count);
            // Only the visible entry is listed among the Biml files.
            var bimlFile = Assert.Single(bundle.BimlFiles);
            Assert.Contains("<Biml", bimlFile.Text);
            Assert.Equal("class Helper {}", ((GenericFile)bundle.GetFile(bundle.BundleRoot.Files.Last())).StaticText);
            Assert.Equal(new[] { "Server", "Schema" }, bundle.Settings.Select(i => i.Name));
        }

        [Fact]
        public void SavesItsSettingsAsJson()
        {
            var bundle = new BundleFile(BuildBundle());
            ((BundleStringSetting)bundle.Settings[1]).Value = "stage";

            bundle.SettingsFilePath = Path.GetTempFileName();
            bundle.SaveSettings();

            var saved = File.ReadAllText(bundle.SettingsFilePath);
            Assert.Contains("\"Name\": \"Schema\",", saved);
            Assert.Contains("\"Value\": \"stage\"", saved);
        }
    }
}
