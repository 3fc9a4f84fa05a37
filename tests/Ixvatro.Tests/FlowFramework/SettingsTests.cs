/*
 * Round-trips two settings formats. One is a Configuration of typed settings, parsed, changed and
 * serialized. The other is a ConfigurationFile made from its initial text, given wildcard paths
 * and a post-build command, saved and reopened from disk.
 */
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Settings;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class SettingsTests
    {
        private const string SettingsNamespace = "http://schemas.ixvatro.com/Settings.xsd";

        [Fact]
        public void ConfigurationReadsAndWritesItsSettings()
        {
            const string xml =
                "<Configuration xmlns=\"" + SettingsNamespace + "\"><Settings>" +
                "<StringSetting Name=\"Server\">localhost</StringSetting>" +
                "<Int32Setting Name=\"Timeout\">30</Int32Setting>" +
                "<BooleanSetting Name=\"Trace\">true</BooleanSetting>" +
                "</Settings></Configuration>";

            var configuration = (Configuration)AstParser.Parse(xml, SettingsNamespace, typeof(Configuration), true);

            Assert.Equal(new[] { "Server", "Timeout", "Trace" }, configuration.Settings.Select(i => i.Name));
            // Settings keep document order, so index 1 is the Int32Setting, and its text 30 is
            // read as the number 30.
            Assert.Equal(30, ((Int32Setting)configuration.Settings[1]).Value);

            ((StringSetting)configuration.Settings[0]).Value = "db01";
            // Serialize must write the changed string value and keep the untouched boolean for the
            // reparse to match.
            var reparsed = (Configuration)AstParser.Parse(configuration.Serialize(), SettingsNamespace, typeof(Configuration), true);
            Assert.Equal("db01", ((StringSetting)reparsed.Settings[0]).Value);
            Assert.True(((BooleanSetting)reparsed.Settings[2]).Value);
        }

        [Fact]
        public void ConfigurationFileWritesAndReadsItsPaths()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, ConfigurationFile.GetInitialText());

            var configurationFile = new ConfigurationFile(path);
            configurationFile.BimlWildcardPaths.Add(new BimlWildcardPath("Sources", @"src\*.biml"));
            configurationFile.BimlWildcardPaths.Add(new BimlWildcardPath("Includes", @"inc\*.biml"));
            configurationFile.PostBuildEventCommandLine = "echo done";
            // The model changes are written into the file's text before Save persists it.
            configurationFile.UpdateTextFromModel();
            configurationFile.Save();

            var reopened = new ConfigurationFile(path);
            // Paths are compared after sorting, so the test doesn't depend on the order in which
            // the file stores them.
            Assert.Equal(new[] { @"inc\*.biml", @"src\*.biml" }, reopened.BimlWildcardPaths.Select(i => i.WildcardPath).OrderBy(i => i));
            Assert.Equal("echo done", reopened.PostBuildEventCommandLine);
            // A freshly opened file reports no unsaved changes.
            Assert.False(reopened.IsDirty);
        }
    }
}
