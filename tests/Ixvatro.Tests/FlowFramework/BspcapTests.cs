/*
 * Checks precompiled assembly packages in three ways: writing a package root with its template and
 * code entries and a stored assembly, then reading it back; matching a template entry to a source
 * file by its hash; and using a package inside an engine. The engine tests first run a one-phase
 * workflow through GeneratePackage to compile source templates into a package in a temporary
 * folder. They then open an AstEngine on that package and the sources through RunInEngine, which
 * parses them, runs the test body and tears the engine and the folder down even when the body
 * throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixvatro.Biml.Validator;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other; RunInEngine sets the
    /// static AstEngine.AstValidator, so tests that use it must not overlap.
    /// </summary>
    [Collection("AstEngine")]
    public class BspcapTests
    {
        [Fact]
        public void WritesAndReadsBackAPackage()
        {
            var assembly = typeof(BspcapTests).Assembly;
            var root = new BspcapRoot(null);
            var templateFile = new BspcapTemplateFileEntry(root) { Name = "Load.biml", RelativePath = "Scripts/Load.biml", ClassName = "T.Load", TierFilteredClassName = "T.LoadFiltered", FileHash = "abc" };
            // The settings take their owning entry, as each entry takes the root, so the tier read
            // back is found through the template entry.
            templateFile.TemplateSettings = new BscapTemplateFileEntrySettings(templateFile) { Tier = 3 };
            root.Files.Add(templateFile);
            root.Files.Add(new BspcapCodeFileEntry(root) { Name = "Helper.cs", RelativePath = "Helper.cs" });
            // Stores this test assembly in the package, so the read-back check below can compare
            // bytes with the assembly file on disk.
            root.StoreAssembly(assembly, 0);

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bspcap");
            // The package is written as the text GetBiml returns and reopened from that file, so
            // every asserted value has gone through that text.
            File.WriteAllText(path, root.GetBiml());
            var readBack = new BimlScriptPrecompiledAssemblyPackageFile(path).BspcapRoot;

            var template = Assert.IsType<BspcapTemplateFileEntry>(readBack.Files[0]);
            Assert.Equal("T.LoadFiltered", template.TierFilteredClassName);
            Assert.Equal("abc", template.FileHash);
            Assert.Equal(3, template.TemplateSettings.Tier);
            Assert.IsType<BspcapCodeFileEntry>(readBack.Files[1]);
            // The code file entry is found by its name as well as by its position.
            Assert.True(readBack.HasBimlFileByName("Helper.cs"));
            // The stored assembly comes back byte for byte.
            Assert.Equal(assembly.GetName().Name, readBack.Assemblies.Single().Name);
            Assert.Equal(File.ReadAllBytes(assembly.Location), File.ReadAllBytes(readBack.GetAssemblyOnDiskPath()));
        }

        [Fact]
        public void TemplateEntryServesOnlyTheFileItsHashWasTakenFrom()
        {
            // Both files share the name Load.biml but differ in folder and text, so a name match
            // alone could not tell them apart.
            var packagedFile = new BimlFile(XmlIRDocumentType.Source) { FilePath = Path.Combine("a", "Load.biml"), Text = "<Biml />" };
            var changedFile = new BimlFile(XmlIRDocumentType.Source) { FilePath = Path.Combine("b", "Load.biml"), Text = "<Biml></Biml>" };

            var root = new BspcapRoot(null);
            // The entry's hash is taken from the packaged file's text, so HasBimlFile rejects the
            // other file although its name matches.
            root.Files.Add(new BspcapTemplateFileEntry(root) { Name = "Load.biml", FileHash = packagedFile.GetChecksum() });

            Assert.True(root.HasBimlFile(packagedFile));
            Assert.False(root.HasBimlFile(changedFile));
        }

        /// <summary>
        /// The generator phase packages a template with a code file and a tier-2 template; the
        /// engine opened on the package and the two files runs their templates from the package, as
        /// a project that opens it does (the code file is gone by then, so a compile from the source
        /// would fail).
        /// </summary>
        [Fact]
        public void EngineRunsTheTemplatesOfThePackageTheGeneratorPhaseWrote()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The code file defines the helper that A.biml calls to build package names: index 1
            // gives Load1 and index 2 gives Load2.
            File.WriteAllText(Path.Combine(folder, "Helper.cs"), "public static class Helper { public static string PackageName(int index) { return \"Load\" + index; } }");
            var sources = new[] { Path.Combine(folder, "A.biml"), Path.Combine(folder, "B.biml") };
            File.WriteAllText(sources[0], @"<#@ code file=""Helper.cs"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Packages>
<# for (int i = 1; i <= 2; i++) { #><Package Name=""<#= Helper.PackageName(i) #>"" /><# } #>
</Packages></Biml>");
            // The tier-2 template reads the packages already in the root node and adds a copy of
            // each with a Copy suffix, which is why the expected order lists Load1 and Load2
            // before their copies.
            File.WriteAllText(sources[1], @"<#@ template tier=""2"" #>
<#@ import namespace=""System.Linq"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Packages>
<# foreach (var package in RootNode.Packages.ToList()) { #><Package Name=""<#= package.Name #>Copy"" /><# } #>
</Packages></Biml>");

            var reporter = new ValidationReporter();
            string bspcapPath = GeneratePackage(folder, sources, reporter);
            File.Delete(Path.Combine(folder, "Helper.cs"));

            RunInEngine(folder, bspcapPath, sources.Select(source => new BimlFile(XmlIRDocumentType.Source, source)), (engine, validator) =>
            {
                validator.ValidateAll();

                // Errors from packaging and from validating the engine's tree must both be empty;
                // selecting the messages makes a failure show them.
                Assert.Empty(reporter.Errors.Select(e => e.Message));
                Assert.Empty(validator.ValidationItems.Select(item => item.Message));
                Assert.Equal(new[] { "Load1", "Load2", "Load1Copy", "Load2Copy" }, ((AstRootNode)engine.RootItem).Packages.Select(p => p.Name));
            });
        }

        /// <summary>
        /// A template the engine has run from the package and that is then edited and saved is
        /// hashed again, so the next refresh compiles the edited text instead of the package.
        /// </summary>
        [Fact]
        public void EngineCompilesAnEditedTemplateInsteadOfThePackage()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string source = Path.Combine(folder, "Packages.biml");
            File.WriteAllText(source, @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Packages>
<# for (int i = 1; i <= 2; i++) { #><Package Name=""Load<#= i #>"" /><# } #>
</Packages></Biml>");
            string bspcapPath = GeneratePackage(folder, new[] { source }, new ValidationReporter());

            var file = new BimlFile(XmlIRDocumentType.Source, source);
            RunInEngine(folder, bspcapPath, new[] { file }, (engine, validator) =>
            {
                Assert.Equal(new[] { "Load1", "Load2" }, ((AstRootNode)engine.RootItem).Packages.Select(p => p.Name));

                // The edit appends a literal Returns package; it can appear only if the saved text
                // was compiled, since the package holds the loop alone.
                file.Text = file.Text.Replace("</Packages>", "<Package Name=\"Returns\" /></Packages>");
                file.Save();
                // RefreshAll then ProcessParserQueue repeats the parse steps RunInEngine used, now
                // with the saved text.
                engine.BimlFileManager.RefreshAll();
                engine.BimlFileManager.ProcessParserQueue();

                Assert.Equal(new[] { "Load1", "Load2", "Returns" }, ((AstRootNode)engine.RootItem).Packages.Select(p => p.Name));
            });
        }

        /// <summary>
        /// Writes the package of the sources' templates through the generator phase's workflow.
        /// </summary>
        private static string GeneratePackage(string folder, string[] sources, ValidationReporter reporter)
        {
            string workflow = Path.Combine(folder, "workflow.xml");
            // A workflow whose single phase is the generator; its parameters name the language
            // assembly, the base and root item types and the standard references the templates
            // compile against.
            File.WriteAllText(workflow,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Precompile\"><PhaseWorkflows>" +
                "<PhaseWorkflow Name=\"Precompile\"><Phases><Phase Name=\"BimlScriptPrecompiledAssemblyPackageGeneratorPhase\" WorkflowUniqueName=\"Generate\"><Parameters>" +
                "<PhaseParameter Name=\"defaultXmlNamespace\">http://schemas.ixvatro.com/biml.xsd</PhaseParameter>" +
                "<PhaseParameter Name=\"languageAssemblyName\">Ixvatro.Languages.Biml.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"baseItemTypeName\">Ixvatro.Languages.Biml.AstNode</PhaseParameter>" +
                "<PhaseParameter Name=\"rootItemTypeName\">Ixvatro.Languages.Biml.AstRootNode</PhaseParameter>" +
                "<PhaseParameter Name=\"standardAssemblyReferences\">System;System.Core;System.Xml;System.Xml.Linq;Ixvatro.Biml.Extensions.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"standardImports\">null</PhaseParameter>" +
                "</Parameters></Phase></Phases></PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
            string bspcapPath = Path.Combine(folder, "Scripts.bspcap");
            // The package path goes in through the settings dictionary under this key and lies in
            // the test folder, so the folder delete in RunInEngine removes it too.
            var settings = new Dictionary<string, object> { { "TargetBimlScriptPrecompiledAssemblyPackagePath", bspcapPath } };
            // Errors go to the caller's reporter, so the engine test can check that packaging
            // raised none.
            new Runner(string.Empty, workflow, "Precompile").Run(new RunnableContext(reporter), sources, null, null, settings);
            return bspcapPath;
        }

        /// <summary>
        /// Opens an engine on the package and the files, as a project that opens them does, parses
        /// them, runs the test, then shuts the engine down and deletes the folder.
        /// </summary>
        private static void RunInEngine(string folder, string bspcapPath, IEnumerable<BimlFile> files, System.Action<AstEngine, BimlValidator> test)
        {
            var validator = new BimlValidator();
            var engine = new AstEngine();
            // Engine and validator are linked both ways, and the static validator is set as well;
            // the finally block undoes each of these links.
            validator.AstEngine = engine;
            AstEngine.AstValidator = validator;
            try
            {
                engine.Initialize(null, AstNode.BimlXmlNamespace, null, typeof(AstNode), typeof(AstRootNode));
                // Opens the file manager on the package and the source files; the standard
                // references match those GeneratePackage passed to the generator phase.
                engine.CreateNewBimlFileManager(Thread.CurrentThread, null, new[] { new BimlScriptPrecompiledAssemblyPackageFile(bspcapPath) }, new BimlFile[0],
                    files, null, null, new[] { "System", "System.Core", "System.Xml", "System.Xml.Linq", "Ixvatro.Biml.Extensions.dll" }, null);
                // With Suspend set, the test drives parsing through the explicit RefreshAll and
                // ProcessParserQueue calls, so the tree is built on this thread before the test
                // body runs.
                engine.BimlFileManager.Suspend = true;
                engine.BimlFileManager.RefreshAll();
                engine.BimlFileManager.ProcessParserQueue();
                test(engine, validator);
            }
            finally
            {
                // Runs even when an assertion in the test body throws: shuts the engine down,
                // detaches the validator and handlers, clears the static validator for the next
                // test in the collection, and deletes the folder with its package and sources.
                engine.Shutdown();
                engine.RemoveValidatorAndEventHandlers();
                AstEngine.AstValidator = null;
                Directory.Delete(folder, true);
            }
        }
    }
}
