/*
 * Builds bundle archives with DotNetZip and checks how BundleFile reads them: the manifest's model
 * name, the version taken from a version entry, its file entries and typed settings, and the JSON
 * written when settings are saved. The theory runs a two-phase workflow, an XML parse phase
 * feeding a framework transformer phase, against a bundle whose settings file is either listed or
 * internal. It checks that the transformer script takes effect only in the listed case, and that
 * the internal case yields a load error instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class BundleTests
    {
        /// <summary>
        /// The manifest lists two files, the second with Internal visibility, and five settings in
        /// one category; MaxRows holds 5000000000, beyond the Int32 range, so the Int64 setting
        /// must keep the full value.
        /// </summary>
        private const string Manifest =
            "<Bundle xmlns=\"http://schemas.ixvatro.com/Bundle.xsd\" MetadataModelName=\"Model\">" +
            "<Files><File Name=\"Scripts/Load.biml\" /><File Name=\"Code/Helper.cs\" FileEntryVisibility=\"Internal\" /></Files>" +
            "<SettingCategories><Category Name=\"Connection\"><Settings>" +
            "<StringSetting Name=\"Server\">localhost</StringSetting>" +
            "<StringSetting Name=\"Schema\">dbo</StringSetting>" +
            "<Int32Setting Name=\"Retries\">4</Int32Setting>" +
            "<Int64Setting Name=\"MaxRows\">5000000000</Int64Setting>" +
            "<SelectSetting Name=\"Mode\"><PermittedValue Value=\"Full\" /><PermittedValue Value=\"Delta\" /></SelectSetting>" +
            "</Settings></Category></SettingCategories>" +
            "</Bundle>";

        /// <summary>
        /// Writes a new zip with a random name to the temp folder, holding the manifest under its
        /// default name, the two listed files and an empty entry whose name carries the version,
        /// and returns its path.
        /// </summary>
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
            // The version comes back with four parts: 5.2.1 from the entry name becomes 5.2.1.0.
            Assert.Equal("5.2.1.0", bundle.Version);
            Assert.Equal(2, bundle.Files.Count);
            // The entry with the default visibility is listed among the Biml files.
            var bimlFile = Assert.Single(bundle.BimlFiles);
            Assert.Contains("<Biml", bimlFile.Text);
            // The last manifest entry is the internal code file; GetFile gives its text through
            // GenericFile's StaticText.
            Assert.Equal("class Helper {}", ((GenericFile)bundle.GetFile(bundle.BundleRoot.Files.Last())).StaticText);
            // Settings keep manifest order across their different types.
            Assert.Equal(new[] { "Server", "Schema", "Retries", "MaxRows", "Mode" }, bundle.Settings.Select(i => i.Name));
        }

        [Fact]
        public void SavesItsSettingsAsJson()
        {
            var bundle = new BundleFile(BuildBundle());
            ((BundleStringSetting)bundle.Settings[1]).Value = "stage";
            // The select setting gets its value as the settings editor hands over a changed one.
            bundle.Settings[4].SetValue("Delta");

            // Saving writes to SettingsFilePath, so it is pointed at a fresh temp file first.
            bundle.SettingsFilePath = Path.GetTempFileName();
            bundle.SaveSettings();

            var saved = File.ReadAllText(bundle.SettingsFilePath);
            // The expected text fixes an indented layout with a space after each colon.
            Assert.Contains("\"Name\": \"Schema\",", saved);
            Assert.Contains("\"Value\": \"stage\"", saved);
            // The Int32, Int64 and select settings give their values, and the file is valid JSON.
            Assert.Equal(new object[] { 4L, 5000000000L, "Delta" }, JArray.Parse(saved).Skip(2).Select(i => ((JValue)i["Value"]).Value));
        }
        /// <summary>
        /// Runs once with the settings entry at default visibility, expecting it listed, and once
        /// marked Internal, expecting it not loadable.
        /// </summary>
        [Theory]
        [InlineData("", true)]
        [InlineData(" FileEntryVisibility=\"Internal\"", false)]
        public void FrameworkTransformerPhaseLoadsOnlyListedSettingsEntries(string visibility, bool listed)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string bundlePath = Path.Combine(folder, "Framework.bimlb");
            using (var zip = new ZipFile())
            {
                zip.AddEntry(BundleFile.DefaultManifestFileName, "<Bundle xmlns=\"http://schemas.ixvatro.com/Bundle.xsd\"><Files>" +
                    "<File Name=\"Framework/Settings.bimlfx\"" + visibility + " /><File Name=\"Framework/AddPackage.biml\" /></Files></Bundle>");
                // The settings file names one transformer script for the root node type by the
                // path AddPackage.biml, which sits beside it in the Framework folder; that script
                // adds a package named Added.
                zip.AddEntry("Framework/Settings.bimlfx", "<FrameworkSettings xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"><TransformerBimlScripts>" +
                    "<TransformerBimlScript Name=\"AddPackage\" TargetTypeName=\"Ixvatro.Languages.Biml.AstRootNode\" TransformerBimlScriptFilePath=\"AddPackage.biml\" /></TransformerBimlScripts></FrameworkSettings>");
                zip.AddEntry("Framework/AddPackage.biml", "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\"><Packages><Package Name=\"Added\" /></Packages></Biml>");
                zip.Save(bundlePath);
            }
            // Parameters shared by both phases; the parse phase adds the base item type to them.
            string parameters =
                "<PhaseParameter Name=\"defaultXmlNamespace\">http://schemas.ixvatro.com/biml.xsd</PhaseParameter>" +
                "<PhaseParameter Name=\"languageAssemblyName\">Ixvatro.Languages.Biml.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"rootItemTypeName\">Ixvatro.Languages.Biml.AstRootNode</PhaseParameter>" +
                "<PhaseParameter Name=\"standardAssemblyReferences\">System;System.Core;System.Xml;System.Xml.Linq;Ixvatro.Biml.Extensions.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"standardImports\">null</PhaseParameter>";
            string workflow = Path.Combine(folder, "workflow.xml");
            // The vector feeds the parsed tree into the transformer phase; its framework settings
            // parameters are left empty, and the bundle and settings path are given in the run's
            // settings dictionary instead.
            File.WriteAllText(workflow,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Compile\"><PhaseWorkflows><PhaseWorkflow Name=\"Compile\"><Phases>" +
                "<Phase Name=\"XmlToAstParserPhase\" WorkflowUniqueName=\"Parse\"><Parameters>" + parameters +
                "<PhaseParameter Name=\"baseItemTypeName\">Ixvatro.Languages.Biml.AstNode</PhaseParameter></Parameters></Phase>" +
                "<Phase Name=\"FrameworkTransformerPhase\" WorkflowUniqueName=\"Transform\"><Parameters>" + parameters +
                "<PhaseParameter Name=\"enableCommandLineOverride\" TypeName=\"System.Boolean\">true</PhaseParameter>" +
                "<PhaseParameter Name=\"frameworkSettingsBundle\" /><PhaseParameter Name=\"frameworkSettingsResourceAssembly\" /><PhaseParameter Name=\"frameworkSettingsPath\" />" +
                "</Parameters></Phase></Phases><IRFlowVectors><IRFlowVector SourcePhaseName=\"XmlToAstParserPhase\" TargetPhaseName=\"FrameworkTransformerPhase\" /></IRFlowVectors>" +
                "</PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
            // The source is an empty root, so any package in the result must come from the
            // transformer script.
            string source = Path.Combine(folder, "Empty.biml");
            File.WriteAllText(source, "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\" />");

            var reporter = new ValidationReporter();
            var settings = new Dictionary<string, object> { { "TransformationScriptBundle", bundlePath }, { "TransformationScriptSettings", "Framework/Settings.bimlfx" } };
            var astIR = (AstIR)new Runner(string.Empty, workflow, null).Run(new RunnableContext(reporter), new[] { source }, null, null, settings);
            // The folder is deleted before the asserts, so they read only the returned tree and
            // the reporter.
            Directory.Delete(folder, true);

            // An internal settings entry gives the load error and no packages; a listed one gives
            // no such error and the single Added package.
            Assert.Equal(!listed, reporter.Errors.Any(e => e.Message.StartsWith("Could not load Transformation Script Settings")));
            Assert.Equal(listed ? new[] { "Added" } : new string[0], ((AstRootNode)astIR.RootItem).Packages.Select(p => p.Name));
        }
    }
}
