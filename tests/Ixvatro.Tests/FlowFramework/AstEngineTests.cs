using System.IO;
using System.Linq;
using System.Threading;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Settings;
using Ixvatro.Flow.FlowFramework.Validation;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    /// <summary>
    /// The engine listens to the property changes of every node in the process, so its tests run
    /// alone rather than beside tests that parse their own documents.
    /// </summary>
    [CollectionDefinition("AstEngine", DisableParallelization = true)]
    public class AstEngineCollection
    {
    }

    [Collection("AstEngine")]
    public class AstEngineTests
    {
        private const string SettingsNamespace = "http://schemas.ixvatro.com/Settings.xsd";

        private static string SettingsFile(string settings)
        {
            return "<Configuration xmlns=\"" + SettingsNamespace + "\"><Settings>" + settings + "</Settings></Configuration>";
        }

        [Fact]
        public void EngineOpensFilesAndFollowsAChangeToOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string first = Path.Combine(folder, "first.xml");
            string second = Path.Combine(folder, "second.xml");
            File.WriteAllText(first, SettingsFile("<BooleanSetting Name=\"Verbose\">true</BooleanSetting>"));
            File.WriteAllText(second, SettingsFile("<Int32Setting Name=\"Retries\">3</Int32Setting>"));

            // The validator is run by the test itself rather than by the engine's worker thread.
            var validator = new AstValidator();
            var engine = new AstEngine();
            validator.AstEngine = engine;
            AstEngine.AstValidator = validator;
            try
            {
                engine.Initialize(null, SettingsNamespace, null, typeof(AstNode), typeof(Configuration));
                engine.CreateNewBimlFileManager(Thread.CurrentThread, null, new[] { first, second }, null, null, null);
                var manager = engine.BimlFileManager;
                manager.Suspend = true;
                manager.RefreshAll();
                manager.ProcessParserQueue();

                var root = (Configuration)engine.RootItem;
                Assert.Equal(new[] { "Retries", "Verbose" }, root.Settings.Select(setting => setting.Name).OrderBy(name => name));

                var secondFile = manager.BimlFiles.Single(file => file.FilePath == second);
                secondFile.Text = SettingsFile("<Int32Setting Name=\"Timeout\">30</Int32Setting>");
                manager.ProcessParserQueue();
                validator.ValidateAll();

                Assert.Equal(new[] { "Timeout", "Verbose" }, root.Settings.Select(setting => setting.Name).OrderBy(name => name));
                Assert.Empty(validator.ValidationItems);

                // A setting added to the tree without its required value is reported on that item.
                var added = new Int32Setting(root) { Name = "Limit" };
                root.Settings.Add(added);
                validator.ValidateAll();

                var error = Assert.Single(validator.ValidationItems);
                Assert.Same(added, error.InvalidItem);
                Assert.Equal(ValidationCode.ErrorRequiredPropertyNotSpecified, error.ValidationCode);
            }
            finally
            {
                engine.Shutdown();
                engine.RemoveValidatorAndEventHandlers();
                AstEngine.AstValidator = null;
                Directory.Delete(folder, true);
            }
        }
    }
}
