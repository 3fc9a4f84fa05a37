using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class BspcapTests
    {
        [Fact]
        public void WritesAndReadsBackAPackage()
        {
            var assembly = typeof(BspcapTests).Assembly;
            var root = new BspcapRoot(null);
            var templateFile = new BspcapTemplateFileEntry(root) { Name = "Load.biml", RelativePath = "Scripts/Load.biml", ClassName = "T.Load", TierFilteredClassName = "T.LoadFiltered", FileHash = "abc" };
            templateFile.TemplateSettings = new BscapTemplateFileEntrySettings(templateFile) { Tier = 3 };
            root.Files.Add(templateFile);
            root.Files.Add(new BspcapCodeFileEntry(root) { Name = "Helper.cs", RelativePath = "Helper.cs" });
            root.StoreAssembly(assembly, 0);

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bspcap");
            File.WriteAllText(path, root.GetBiml());
            var readBack = new BimlScriptPrecompiledAssemblyPackageFile(path).BspcapRoot;

            var template = Assert.IsType<BspcapTemplateFileEntry>(readBack.Files[0]);
            Assert.Equal("T.LoadFiltered", template.TierFilteredClassName);
            Assert.Equal("abc", template.FileHash);
            Assert.Equal(3, template.TemplateSettings.Tier);
            Assert.IsType<BspcapCodeFileEntry>(readBack.Files[1]);
            Assert.True(readBack.HasBimlFileByName("Helper.cs"));
            // The stored assembly comes back byte for byte.
            Assert.Equal(assembly.GetName().Name, readBack.Assemblies.Single().Name);
            Assert.Equal(File.ReadAllBytes(assembly.Location), File.ReadAllBytes(readBack.GetAssemblyOnDiskPath()));
        }

        [Fact]
        public void TemplateEntryServesOnlyTheFileItsHashWasTakenFrom()
        {
            var packagedFile = new BimlFile(XmlIRDocumentType.Source) { FilePath = Path.Combine("a", "Load.biml"), Text = "<Biml />" };
            var changedFile = new BimlFile(XmlIRDocumentType.Source) { FilePath = Path.Combine("b", "Load.biml"), Text = "<Biml></Biml>" };

            var root = new BspcapRoot(null);
            root.Files.Add(new BspcapTemplateFileEntry(root) { Name = "Load.biml", FileHash = packagedFile.GetChecksum() });

            Assert.True(root.HasBimlFile(packagedFile));
            Assert.False(root.HasBimlFile(changedFile));
        }
        [Fact]
        public void PackageWrittenByTheGeneratorPhaseRunsLikeItsSourceTemplates()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string parameters =
                "<PhaseParameter Name=\"defaultXmlNamespace\">http://schemas.ixvatro.com/biml.xsd</PhaseParameter>" +
                "<PhaseParameter Name=\"languageAssemblyName\">Ixvatro.Languages.Biml.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"baseItemTypeName\">Ixvatro.Languages.Biml.AstNode</PhaseParameter>" +
                "<PhaseParameter Name=\"rootItemTypeName\">Ixvatro.Languages.Biml.AstRootNode</PhaseParameter>" +
                "<PhaseParameter Name=\"standardAssemblyReferences\">System;System.Core;System.Xml;System.Xml.Linq;Ixvatro.Biml.Extensions.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"standardImports\">null</PhaseParameter>";
            string workflow = Path.Combine(folder, "workflow.xml");
            File.WriteAllText(workflow,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Compile\"><PhaseWorkflows>" +
                "<PhaseWorkflow Name=\"Precompile\"><Phases><Phase Name=\"BimlScriptPrecompiledAssemblyPackageGeneratorPhase\" WorkflowUniqueName=\"Generate\"><Parameters>" + parameters + "</Parameters></Phase></Phases></PhaseWorkflow>" +
                "<PhaseWorkflow Name=\"Compile\"><Phases><Phase Name=\"XmlToAstParserPhase\" WorkflowUniqueName=\"Parse\"><Parameters>" + parameters + "</Parameters></Phase></Phases></PhaseWorkflow>" +
                "</PhaseWorkflows></PhaseWorkflowConfiguration>");
            File.WriteAllText(Path.Combine(folder, "Helper.cs"), "public static class Helper { public static string PackageName(int index) { return \"Load\" + index; } }");
            var sources = new[] { Path.Combine(folder, "A.biml"), Path.Combine(folder, "B.biml") };
            File.WriteAllText(sources[0], @"<#@ code file=""Helper.cs"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Packages>
<# for (int i = 1; i <= 2; i++) { #><Package Name=""<#= Helper.PackageName(i) #>"" /><# } #>
</Packages></Biml>");
            File.WriteAllText(sources[1], @"<#@ template tier=""2"" #>
<#@ import namespace=""System.Linq"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Packages>
<# foreach (var package in RootNode.Packages.ToList()) { #><Package Name=""<#= package.Name #>Copy"" /><# } #>
</Packages></Biml>");
            string bspcapPath = Path.Combine(folder, "Scripts.bspcap");

            var reporter = new ValidationReporter();
            var settings = new Dictionary<string, object> { { "TargetBimlScriptPrecompiledAssemblyPackagePath", bspcapPath } };
            var precompiled = (AstIR)new Runner(string.Empty, workflow, "Precompile").Run(new RunnableContext(reporter), sources, null, null, settings);
            // The transformer runs the templates from the package the phase wrote, as a project
            // that opens the package does.
            Transformer.ApplyAllTemplates(new BimlScriptPrecompiledAssemblyPackageFile(bspcapPath).BspcapRoot, false, precompiled.BimlFiles, typeof(AstRootNode), precompiled.RootItem,
                null, null, reporter, AstNode.BimlXmlNamespace, new UnboundReferences(), null, null, null, null);
            var compiled = (AstIR)new Runner(string.Empty, workflow, "Compile").Run(new RunnableContext(reporter), sources, null, null);
            Directory.Delete(folder, true);

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            Assert.Equal(new[] { "Load1", "Load2", "Load1Copy", "Load2Copy" }, ((AstRootNode)precompiled.RootItem).Packages.Select(p => p.Name));
            Assert.Equal(((AstRootNode)compiled.RootItem).GetBiml(), ((AstRootNode)precompiled.RootItem).GetBiml());
        }
    }
}
