using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Ixvatro.Biml.Validator;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Settings;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Task;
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
        private const string BimlNamespace = "http://schemas.ixvatro.com/biml.xsd";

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

        private static string ConnectionsFile(string connectionName)
        {
            return "<Biml xmlns=\"" + BimlNamespace + "\"><Connections><OleDbConnection Name=\"" + connectionName + "\" ConnectionString=\"Provider=SQLNCLI11;Server=.;\" /></Connections></Biml>";
        }

        private static string PackagesFile(string packageName, string connectionName)
        {
            return "<Biml xmlns=\"" + BimlNamespace + "\"><Packages><Package Name=\"" + packageName + "\"><Tasks>" +
                "<ExecuteSQL Name=\"Run\" ConnectionName=\"" + connectionName + "\"><DirectInput>SELECT 1</DirectInput></ExecuteSQL></Tasks></Package></Packages></Biml>";
        }

        /// <summary>
        /// The engine on two Biml files (the connection in one, the package that uses it in the
        /// other) with 003's validator, as the editor runs them: the files' nodes are merged into
        /// its root, an edit is followed, a connection renamed in its file leaves the reference to
        /// its old name unbound, and a property set on a node is written into its element.
        /// </summary>
        [Fact]
        public void EngineMergesTwoBimlFilesAndFollowsAnEditToOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string connections = Path.Combine(folder, "connections.biml");
            string packages = Path.Combine(folder, "packages.biml");
            File.WriteAllText(connections, ConnectionsFile("Src"));
            File.WriteAllText(packages, PackagesFile("Load", "Src"));

            var validator = new BimlValidator();
            var engine = new AstEngine();
            validator.AstEngine = engine;
            AstEngine.AstValidator = validator;
            try
            {
                engine.Initialize(null, BimlNamespace, null, typeof(Ixvatro.Languages.Biml.AstNode), typeof(Ixvatro.Languages.Biml.AstRootNode));
                engine.CreateNewBimlFileManager(Thread.CurrentThread, null, new[] { connections, packages }, null, null, null);
                var manager = engine.BimlFileManager;
                manager.Suspend = true;
                manager.RefreshAll();
                manager.ProcessParserQueue();
                validator.ValidateAll();

                var root = (Ixvatro.Languages.Biml.AstRootNode)engine.RootItem;
                var package = Assert.Single(root.Packages);
                var task = (AstExecuteSqlTaskNode)Assert.Single(package.Tasks);
                Assert.Same(Assert.Single(root.Connections), task.Connection);
                Assert.Empty(validator.ValidationItems);

                // The package is renamed (a new node of the new name takes its place) and the task
                // points at a connection no file defines.
                var packagesFile = manager.BimlFiles.Single(file => file.FilePath == packages);
                packagesFile.Text = PackagesFile("Stage", "Missing");
                manager.ProcessParserQueue();
                validator.ValidateAll();

                package = Assert.Single(root.Packages);
                task = (AstExecuteSqlTaskNode)Assert.Single(package.Tasks);
                Assert.Equal("Stage", package.Name);
                Assert.Null(task.Connection);
                Assert.Contains(validator.ValidationItems, item => item.InvalidItem == task && item.ValidationCode == ValidationCode.ErrorCouldNotResolveReference);

                // A BimlScript error is reported once the file is saved; undoing the edits clears
                // the reports.
                packagesFile.Text = "<#@ template #><# int count = \"none\"; #>" + PackagesFile("Load", "Src");
                packagesFile.Save();
                manager.ProcessParserQueue();
                validator.ValidateAll();
                Assert.Contains(validator.ValidationItems, item => item.Severity == Severity.Error && item.FilePath == packages && item.InvalidItem == null);

                packagesFile.Text = PackagesFile("Load", "Src");
                manager.ProcessParserQueue();
                validator.ValidateAll();
                package = Assert.Single(root.Packages);
                task = (AstExecuteSqlTaskNode)Assert.Single(package.Tasks);
                Assert.Equal("Load", package.Name);
                Assert.Same(root.Connections[0], task.Connection);
                Assert.Empty(validator.ValidationItems);

                // A connection renamed in its file is a new node: the task that still names the old
                // one is reported unbound, as the compiler reports it, and binds once the name is back.
                var connectionsFile = manager.BimlFiles.Single(file => file.FilePath == connections);
                connectionsFile.Text = ConnectionsFile("Stage");
                manager.ProcessParserQueue();
                validator.ValidateAll();
                Assert.Equal("Stage", Assert.Single(root.Connections).Name);
                Assert.Null(task.Connection);
                Assert.Equal(1, manager.UnboundReferences.Count);
                Assert.Contains(validator.ValidationItems, item => item.InvalidItem == task && item.ValidationCode == ValidationCode.ErrorCouldNotResolveReference && item.Message.Contains("'Src'"));

                connectionsFile.Text = ConnectionsFile("Src");
                manager.ProcessParserQueue();
                validator.ValidateAll();
                Assert.Same(Assert.Single(root.Connections), task.Connection);
                Assert.Empty(validator.ValidationItems);

                // A rename through the node itself keeps it bound and rewrites the reference.
                root.Connections[0].Name = "Renamed";
                manager.ProcessParserQueue();
                validator.ValidateAll();
                Assert.Same(root.Connections[0], task.Connection);
                Assert.Empty(validator.ValidationItems);
                Assert.Equal("Renamed", packagesFile.XDocument.Descendants(XName.Get("ExecuteSQL", BimlNamespace)).Single().Attribute("ConnectionName").Value);

                // The editor's change to a node is written back into the element it came from.
                task.Disabled = true;
                Assert.Equal("true", packagesFile.XDocument.Descendants(XName.Get("ExecuteSQL", BimlNamespace)).Single().Attribute("Disabled").Value);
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
