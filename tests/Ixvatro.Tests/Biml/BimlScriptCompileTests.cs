using System;
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Xunit;

namespace Ixvatro.Tests.Biml
{
    /// <summary>
    /// The compiler's parse phase over plain Biml files and BimlScript files (a template that reads
    /// the plain files through RootNode, a global include), as the command-line start runs them.
    /// </summary>
    public class BimlScriptCompileTests
    {
        /// <summary>
        /// Runs the compiler's parse phase over the files, with no schema.
        /// </summary>
        private static AstIR Parse(string folder, ValidationReporter reporter, params string[] sources)
        {
            string workflow = Path.Combine(folder, "workflow.xml");
            File.WriteAllText(workflow,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Compile\"><PhaseWorkflows><PhaseWorkflow Name=\"Compile\"><Phases>" +
                "<Phase Name=\"XmlToAstParserPhase\" WorkflowUniqueName=\"Parse\"><Parameters>" +
                "<PhaseParameter Name=\"defaultXmlNamespace\">http://schemas.ixvatro.com/biml.xsd</PhaseParameter>" +
                "<PhaseParameter Name=\"languageAssemblyName\">Ixvatro.Languages.Biml.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"baseItemTypeName\">Ixvatro.Languages.Biml.AstNode</PhaseParameter>" +
                "<PhaseParameter Name=\"rootItemTypeName\">Ixvatro.Languages.Biml.AstRootNode</PhaseParameter>" +
                "<PhaseParameter Name=\"standardAssemblyReferences\">System;System.Core;System.Xml;System.Xml.Linq;Ixvatro.Biml.Extensions.dll</PhaseParameter>" +
                "<PhaseParameter Name=\"standardImports\">null</PhaseParameter>" +
                "</Parameters></Phase></Phases></PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
            return Assert.IsType<AstIR>(new Runner(Path.Combine(folder, "none.xsd"), workflow, null).Run(new RunnableContext(reporter), sources, null, null));
        }

        [Fact]
        public void TemplateReadsThePlainFilesWithTheirReferencesBound()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string environment = Path.Combine(folder, "environment.biml");
            File.WriteAllText(environment, @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections><OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" /></Connections>
  <Databases><Database Name=""Sales"" ConnectionName=""Src"" /></Databases>
  <Schemas><Schema Name=""dbo"" DatabaseName=""Sales"" /></Schemas>
  <Tables><Table Name=""Customer"" SchemaName=""Sales.dbo""><Columns><Column Name=""Id"" DataType=""Int32"" /></Columns></Table></Tables>
</Biml>");
            string packages = Path.Combine(folder, "packages.biml");
            File.WriteAllText(packages, @"<#@ template tier=""2"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
<# foreach (var table in RootNode.Tables) { #>
    <Package Name=""Truncate_<#= table.Name #>"">
      <Tasks><ExecuteSQL Name=""Truncate"" ConnectionName=""Src""><DirectInput>TRUNCATE TABLE <#= table.SchemaQualifiedName #></DirectInput></ExecuteSQL></Tasks>
    </Package>
<# } #>
  </Packages>
</Biml>");

            var reporter = new ValidationReporter();
            AstIR astIR = Parse(folder, reporter, environment, packages);
            Directory.Delete(folder, true);

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            AstPackageNode package = Assert.Single(((AstRootNode)astIR.RootItem).Packages);
            Assert.Equal("Truncate_Customer", package.Name);
            Assert.Equal("TRUNCATE TABLE [dbo].[Customer]", ((AstExecuteSqlTaskNode)package.Tasks.Single()).DirectInput);
        }

        [Fact]
        public void GlobalIncludeFileIsIncludedInTheTemplates()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string global = Path.Combine(folder, "global.biml");
            File.WriteAllText(global, @"<#@ global order=""1"" location=""top"" #>
<#+ string Prefix() { return ""Stage_""; } #>");
            string packages = Path.Combine(folder, "packages.biml");
            File.WriteAllText(packages, @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages><Package Name=""<#= Prefix() #>Load"" /></Packages>
</Biml>");

            var reporter = new ValidationReporter();
            AstIR astIR = Parse(folder, reporter, global, packages);
            Directory.Delete(folder, true);

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            Assert.Equal("Stage_Load", Assert.Single(((AstRootNode)astIR.RootItem).Packages).Name);
        }
    }
}
