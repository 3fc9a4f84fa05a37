/*
 * Each test writes its Biml and BimlScript texts as files in a temporary folder and runs the
 * compiler's parse phase over them through Runner. It then inspects the root that results, or the
 * errors collected in a reporter that the caller owns. The tests cover templates that read other
 * files through RootNode, global includes, the file and line reported for errors in included or
 * called files, and how RootAdd and RootMerge templates add their packages, schemas and tables to
 * those of other files.
 */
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
        /// This plain file supplies the names that the templates bind to: the connection Src, the
        /// database Sales, the schema Sales.dbo, and a Customer table with one Int32 column, Id.
        /// </summary>
        private const string Environment = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections><OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" /></Connections>
  <Databases><Database Name=""Sales"" ConnectionName=""Src"" /></Databases>
  <Schemas><Schema Name=""dbo"" DatabaseName=""Sales"" /></Schemas>
  <Tables><Table Name=""Customer"" SchemaName=""Sales.dbo""><Columns><Column Name=""Id"" DataType=""Int32"" /></Columns></Table></Tables>
</Biml>";

        /// <summary>
        /// Runs the compiler's parse phase, with no schema, over the texts written as files in
        /// their order.
        /// </summary>
        private static AstRootNode Parse(ValidationReporter reporter, params string[] texts)
        {
            // A random folder name keeps each run's files apart from those of other runs and
            // tests.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The files are named file0.biml, file1.biml and so on, following the order of the
            // arguments. One test later checks a reported path against the name file2.biml.
            string[] sources = texts.Select((text, index) => Path.Combine(folder, "file" + index + ".biml")).ToArray();
            for (int i = 0; i < texts.Length; i++)
            {
                File.WriteAllText(sources[i], texts[i]);
            }

            // This configuration defines a single workflow, Compile, which is also the default,
            // with one phase that parses XML into the AST. The parameters give the Biml namespace,
            // the language assembly, the base and root item types, and the assemblies that
            // templates compile against.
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
            // Run must return an AstIR, or the assertion fails. Errors found during the run go to
            // the reporter that the caller passed in, rather than being thrown.
            var astIR = Assert.IsType<AstIR>(new Runner(string.Empty, workflow, null).Run(new RunnableContext(reporter), sources, null, null));
            // The folder is deleted only after the run, because the compiler reads the files
            // during Run.
            Directory.Delete(folder, true);
            return (AstRootNode)astIR.RootItem;
        }

        [Fact]
        public void TemplateReadsThePlainFilesWithTheirReferencesBound()
        {
            var reporter = new ValidationReporter();
            // The template is marked tier 2 and reads RootNode.Tables. The test expects it to see
            // Customer from the plain file with its schema already bound, which its
            // SchemaQualifiedName shows.
            var root = Parse(reporter, Environment, @"<#@ template tier=""2"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
<# foreach (var table in RootNode.Tables) { #>
    <Package Name=""Truncate_<#= table.Name #>"">
      <Tasks><ExecuteSQL Name=""Truncate"" ConnectionName=""Src""><DirectInput>TRUNCATE TABLE <#= table.SchemaQualifiedName #></DirectInput></ExecuteSQL></Tasks>
    </Package>
<# } #>
  </Packages>
</Biml>");

            // Selecting the messages means that a failing assertion prints the error texts.
            Assert.Empty(reporter.Errors.Select(e => e.Message));
            AstPackageNode package = Assert.Single(root.Packages);
            Assert.Equal("Truncate_Customer", package.Name);
            // One table gives one package, and SchemaQualifiedName writes the name as
            // [dbo].[Customer].
            Assert.Equal("TRUNCATE TABLE [dbo].[Customer]", ((AstExecuteSqlTaskNode)package.Tasks.Single()).DirectInput);
        }

        [Fact]
        public void GlobalIncludeFileIsIncludedInTheTemplates()
        {
            var reporter = new ValidationReporter();
            // The first file is a global include placed at the top, and it defines Prefix in a
            // class-feature block. The second file has no include directive but still calls
            // Prefix.
            var root = Parse(reporter, @"<#@ global order=""1"" location=""top"" #>
<#+ string Prefix() { return ""Stage_""; } #>", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages><Package Name=""<#= Prefix() #>Load"" /></Packages>
</Biml>");

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            // The package name is "Stage_" from Prefix followed by the literal "Load".
            Assert.Equal("Stage_Load", Assert.Single(root.Packages).Name);
        }

        /// <summary>
        /// A C# error in a file a template includes, or in a template it calls, named by a path
        /// relative to the working folder, is reported on that file's own path and line.
        /// </summary>
        [Fact]
        public void ErrorInAnIncludedOrCalledFileNamesThatFileAndItsLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "helpers.bimlinc"), "<#+\nstring Helper()\n{\n    int x = 1;\n    return undefinedThing;\n}\n#>");
            File.WriteAllText(Path.Combine(folder, "callee.biml"), "<#@ property name=\"PackageName\" type=\"String\" #>\n<Package Name=\"<#= PackageName #>\" />\n<# var z = missingName; #>");
            // This builds the temp folder's path relative to the working folder, ending in a slash
            // and with escapes decoded. The include and the CallBimlScript call below then reach
            // the files by that relative path.
            string relativeFolder = Uri.UnescapeDataString(new Uri(System.Environment.CurrentDirectory + "/").MakeRelativeUri(new Uri(folder + "/")).ToString());
            var reporter = new ValidationReporter();
            // The first template includes the helpers file. The second calls callee.biml and
            // passes "Load" as its PackageName property.
            Parse(reporter,
                "<#@ include file=\"" + relativeFolder + "helpers.bimlinc\" #>\n<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\">\n  <Packages><Package Name=\"<#= Helper() #>\" /></Packages>\n</Biml>",
                "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\">\n  <Packages><#= CallBimlScript(\"" + relativeFolder + "callee.biml\", \"Load\") #></Packages>\n</Biml>");
            Directory.Delete(folder, true);

            // Each error must carry the full path of the file that holds the bad statement and
            // that statement's own line: 3 in the called file and 5 in the included one. The paths
            // are sorted so the order in which errors are reported does not matter.
            Assert.Equal(new[] { Path.Combine(folder, "callee.biml") + ":3", Path.Combine(folder, "helpers.bimlinc") + ":5" },
                reporter.Errors.Select(error => error.FilePath + ":" + error.Line).OrderBy(text => text));
        }

        /// <summary>
        /// A RootMerge template's output is merged into the root: it ends up with the packages a
        /// RootAdd template adds, their references bound to the other file's nodes.
        /// </summary>
        [Fact]
        public void RootMergeTemplateMergesThePackagesRootAddAdds()
        {
            // Placeholder {0} takes the merge mode, which is why the braces in the C# code are
            // doubled for string.Format. Each package gets a Count task that depends on its
            // Truncate task through the relative name "Truncate.Output".
            const string Template = @"<#@ template mergemode=""{0}"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
<# foreach (var name in new[] {{ ""A"", ""B"" }}) {{ #>
    <Package Name=""Load_<#= name #>"">
      <Tasks>
        <ExecuteSQL Name=""Truncate"" ConnectionName=""Src""><DirectInput>TRUNCATE TABLE dbo.<#= name #></DirectInput></ExecuteSQL>
        <ExecuteSQL Name=""Count"" ConnectionName=""Src""><DirectInput>SELECT COUNT(*) FROM dbo.<#= name #></DirectInput>
          <PrecedenceConstraints><Inputs><Input OutputPathName=""Truncate.Output"" /></Inputs></PrecedenceConstraints></ExecuteSQL>
      </Tasks>
    </Package>
<# }} #>
  </Packages>
</Biml>";
            var reporter = new ValidationReporter();
            // Both runs use the same reporter, so the single Empty check below covers both
            // compilations.
            var added = Parse(reporter, Environment, string.Format(Template, "RootAdd"));
            var merged = Parse(reporter, Environment, string.Format(Template, "RootMerge"));

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            Assert.Equal(new[] { "Load_A", "Load_B" }, merged.Packages.Select(package => package.Name));
            // Each merged package must emit the same Biml as the package that RootAdd produced.
            Assert.Equal(added.Packages.Select(package => package.GetBiml()), merged.Packages.Select(package => package.GetBiml()));
            var tasks = merged.Packages[1].Tasks;
            // Count, the second task of Load_B, is bound to the Src connection from the plain
            // file.
            Assert.Same(merged.Connections.Single(), ((AstExecuteSqlTaskNode)tasks[1]).Connection);
            // The relative name "Truncate.Output" resolves within the task's own package, to
            // Load_B's Truncate task.
            Assert.Same(tasks[0].OutputPath, tasks[1].PrecedenceConstraints.Inputs.Single().OutputPath);
        }

        /// <summary>
        /// A RootMerge template's package of a name another file's package has merges into that
        /// package, which keeps its own task and gains the template's.
        /// </summary>
        [Fact]
        public void RootMergeTemplateMergesIntoAnotherFilesPackageOfItsName()
        {
            // Placeholder {0} takes an optional template directive and {1} the task name. Both
            // files therefore declare a package named Load.
            const string Markup = @"{0}<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages><Package Name=""Load""><Tasks><ExecuteSQL Name=""{1}"" ConnectionName=""Src""><DirectInput>SELECT 1</DirectInput></ExecuteSQL></Tasks></Package></Packages>
</Biml>";
            var reporter = new ValidationReporter();
            // The plain file holds task T1, and the tier 2 RootMerge template holds T2 in a
            // package of the same name.
            var root = Parse(reporter, Environment, string.Format(Markup, string.Empty, "T1"), string.Format(Markup, @"<#@ template tier=""2"" mergemode=""RootMerge"" #>", "T2"));

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            var package = Assert.Single(root.Packages);
            // The package that was already there keeps its own task first and then gains the
            // template's task.
            Assert.Equal(new[] { "T1", "T2" }, package.Tasks.Select(task => task.Name));
            Assert.All(package.Tasks, task => Assert.Same(root.Connections.Single(), ((AstExecuteSqlTaskNode)task).Connection));
        }

        /// <summary>
        /// A RootMerge template's schema and table merge only into another file's node of their
        /// scoped name: Archive.dbo.Customer is kept beside Sales.dbo.Customer, which takes the
        /// template's restatement of it.
        /// </summary>
        [Fact]
        public void RootMergeTemplateMergesIntoAnotherFilesNodeOfItsScopedName()
        {
            var reporter = new ValidationReporter();
            // The second file adds an Archive database. The template then declares dbo in Archive,
            // and two Customer tables that differ only in their schema.
            var root = Parse(reporter, Environment, @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Databases><Database Name=""Archive"" ConnectionName=""Src"" /></Databases></Biml>", @"<#@ template tier=""2"" mergemode=""RootMerge"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Schemas><Schema Name=""dbo"" DatabaseName=""Archive"" /></Schemas>
  <Tables>
    <Table Name=""Customer"" SchemaName=""Archive.dbo""><Columns><Column Name=""ArchivedAt"" DataType=""DateTime"" /></Columns></Table>
    <Table Name=""Customer"" SchemaName=""Sales.dbo""><Columns><Column Name=""Name"" DataType=""String"" Length=""50"" /></Columns></Table>
  </Tables>
</Biml>");

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            // Sales.dbo is already there and stays first. Archive.dbo has no match with its scoped
            // name, so it is added after it.
            Assert.Equal(new[] { "Sales.dbo", "Archive.dbo" }, root.Schemas.Select(schema => schema.ScopedName));
            // Sales.dbo.Customer keeps its Id column and takes the template's Name column, while
            // Archive.dbo.Customer is a new table with only ArchivedAt. Each line is the scoped
            // name, a colon, then a space before each column.
            Assert.Equal(new[] { "Sales.dbo.Customer: Id Name", "Archive.dbo.Customer: ArchivedAt" }, root.Tables.Select(table => table.ScopedName + ":" + string.Concat(table.Columns.Select(column => " " + column.Name))));
        }

        /// <summary>
        /// The unnamed items of a node a RootMerge template merges into another file's node pair
        /// with that node's unnamed items in their order: B keeps one input.
        /// </summary>
        [Fact]
        public void RootMergeTemplatePairsUnnamedItemsWithAnotherFilesInTheirOrder()
        {
            // Placeholder {1} either inserts task A before B or leaves it out. B's Input names A
            // by the package-qualified name Flow.A.Output.
            const string Markup = @"{0}<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages><Package Name=""Flow"" ConstraintMode=""Parallel""><Tasks>{1}
    <ExecuteSQL Name=""B"" ConnectionName=""Src""><DirectInput>SELECT 2</DirectInput>
      <PrecedenceConstraints><Inputs><Input OutputPathName=""Flow.A.Output"" /></Inputs></PrecedenceConstraints></ExecuteSQL>
  </Tasks></Package></Packages>
</Biml>";
            var reporter = new ValidationReporter();
            // The plain file has A and B. The template restates only B, with the same unnamed
            // Input.
            var root = Parse(reporter, Environment, string.Format(Markup, string.Empty, @"<ExecuteSQL Name=""A"" ConnectionName=""Src""><DirectInput>SELECT 1</DirectInput></ExecuteSQL>"), string.Format(Markup, @"<#@ template tier=""2"" mergemode=""RootMerge"" #>", string.Empty));

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            var tasks = Assert.Single(root.Packages).Tasks;
            // The template's unnamed Input is paired with the plain file's Input by position, so B
            // ends up with one input and not two.
            Assert.Same(tasks[0].OutputPath, Assert.Single(tasks[1].PrecedenceConstraints.Inputs).OutputPath);
        }

        /// <summary>
        /// An error in a node a RootMerge template merged into another file's node names the
        /// template and its line.
        /// </summary>
        [Fact]
        public void ErrorInANodeARootMergeTemplateMergedNamesTheTemplateAndItsLine()
        {
            // Placeholder {1} takes the connection name, so only the template's copy of T1 can
            // fail to bind.
            const string Markup = @"{0}<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages><Package Name=""Load""><Tasks><ExecuteSQL Name=""T1"" ConnectionName=""{1}""><DirectInput>SELECT 1</DirectInput></ExecuteSQL></Tasks></Package></Packages>
</Biml>";
            var reporter = new ValidationReporter();
            Parse(reporter, Environment, string.Format(Markup, string.Empty, "Src"), string.Format(Markup, "<#@ template tier=\"2\" mergemode=\"RootMerge\" #>\n", "Nope"));

            var error = Assert.Single(reporter.Errors);
            // The error is for the unbound name Nope, and it points at the template and its line,
            // not at the plain file that the node was merged into.
            Assert.Equal("file2.biml:3", Path.GetFileName(error.FilePath) + ":" + error.Line);
        }
    }
}
