/*
 * Builds a package with one Script task and a dataflow in which a script source feeds a script
 * transformation. It emits for 2012 and then loads the compiled assemblies out of the .dtsx to run
 * them. Emit swaps the EXPRESSION token in the task's Main for text the test chooses, so one
 * document serves both the compiling and the failing cases. EmitPackage uses text that compiles
 * and also returns the root node, because the output id needed to drive the source is read from
 * the AST. The failure tests check that a compile error is reported and no package is written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Script;
using Microsoft.SqlServer.Dts.Pipeline;
using Xunit;

namespace Ixvatro.Tests.SsisEmitter
{
    [Collection("SsisEmitter")]
    public class ScriptTranslatorTests
    {
        /// <summary>
        /// The task project's namespace ST_Main.csproj is where the loaded type is looked up. The
        /// source writes one row with Id 21, and the synchronous transformation adds Doubled.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <ScriptProjects>
    <ScriptTaskProject Name=""TaskProject"">
      <Settings>
        <Setting Name=""Greeting"">Hello</Setting>
      </Settings>
      <Files>
        <File Path=""ScriptMain.cs"">namespace ST_Main.csproj
{
    public class ScriptMain
    {
        public int TaskResult;

        public void Main()
        {
            TaskResult = Properties.Settings.Default.Greeting.Length EXPRESSION;
        }
    }
}</File>
      </Files>
    </ScriptTaskProject>
    <ScriptComponentProject Name=""SourceProject"">
      <OutputBuffers>
        <OutputBuffer Name=""Output 0"">
          <Columns>
            <Column Name=""Id"" DataType=""Int32"" />
          </Columns>
        </OutputBuffer>
      </OutputBuffers>
      <Files>
        <File Path=""main.cs"">public class ScriptMain : UserComponent
{
    public override void CreateNewOutputRows()
    {
        Output0Buffer.AddRow();
        Output0Buffer.Id = 21;
    }
}</File>
      </Files>
    </ScriptComponentProject>
    <ScriptComponentProject Name=""DoubleProject"">
      <InputBuffer Name=""Input0"">
        <Columns>
          <Column Name=""Id"" DataType=""Int32"" UsageType=""ReadWrite"" />
        </Columns>
      </InputBuffer>
      <OutputBuffers>
        <OutputBuffer Name=""Output0"" IsSynchronous=""true"">
          <Columns>
            <Column Name=""Doubled"" DataType=""Int32"" />
          </Columns>
        </OutputBuffer>
      </OutputBuffers>
      <Files>
        <File Path=""main.cs"">public class ScriptMain : UserComponent
{
    public override void Input0_ProcessInputRow(Input0Buffer Row)
    {
        Row.Doubled = Row.Id * 2;
    }
}</File>
      </Files>
    </ScriptComponentProject>
  </ScriptProjects>
  <Packages>
    <Package Name=""Scripted"" ConstraintMode=""Linear"">
      <Tasks>
        <Script Name=""Run"" ProjectCoreName=""ST_Main"" MaterializedScriptProjectName=""TaskProject"" />
        <Dataflow Name=""Flow"">
          <Transformations>
            <ScriptComponentSource Name=""Make"" ProjectCoreName=""SC_Make"" MaterializedScriptProjectName=""SourceProject"" />
            <ScriptComponentTransformation Name=""Double"" ProjectCoreName=""SC_Double"" MaterializedScriptProjectName=""DoubleProject"">
              <InputPath OutputPathName=""Make.Output 0"" />
            </ScriptComponentTransformation>
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Replacing EXPRESSION completes the statement in Main; for example, "&gt; 0 ? 0 : 1"
        /// gives Greeting.Length &gt; 0 ? 0 : 1.
        /// </summary>
        private static AstRootNode Emit(string expression, ValidationReporter reporter, string folder)
        {
            return SsisEmission.Emit(Document.Replace("EXPRESSION", expression), SsisVersion.Ssis2012, folder, reporter);
        }

        /// <summary>
        /// The folder is created up front so Directory.GetFiles still works when a failing emission
        /// writes nothing, since it throws on a folder that does not exist.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static XDocument EmitPackage(out AstRootNode rootNode)
        {
            var reporter = new ValidationReporter();
            string folder = NewFolder();
            // This text compiles, so any reporter error here comes from the emission and not from
            // the script.
            rootNode = Emit("> 0 ? 0 : 1", reporter, folder);
            Assert.False(reporter.HasErrors);
            return XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single());
        }

        [Fact]
        public void EmbedsTheScriptTaskProjectWithItsCompiledAssembly()
        {
            // Script project elements are written without the Dts namespace, unlike the package's
            // own elements.
            XElement project = EmitPackage(out _).Descendants("ScriptProject").Single();

            Assert.Equal("ST_Main", (string)project.Attribute("Name"));
            string[] items = project.Elements("ProjectItem").Select(item => (string)item.Attribute("Name")).ToArray();
            Assert.Contains("ScriptMain.cs", items);
            Assert.Contains("ST_Main.csproj", items);
            Assert.Contains("app.config", items);
            XElement binary = project.Element("BinaryItem");
            Assert.Equal(@"\bin\release\ST_Main.csproj.dll", (string)binary.Attribute("Name"));
            // The BinaryItem holds the assembly as Base64. Running Main shows the Greeting setting
            // was compiled in: "Hello" has length 5, 5 > 0, so TaskResult is 0, whereas an empty
            // setting would give 1.
            Type scriptMain = Assembly.Load(Convert.FromBase64String(binary.Value)).GetType("ST_Main.csproj.ScriptMain");
            object script = Activator.CreateInstance(scriptMain);
            scriptMain.GetMethod("Main").Invoke(script, null);
            Assert.Equal(0, scriptMain.GetField("TaskResult").GetValue(script));
        }

        [Fact]
        public void CompilesTheScriptComponentsAgainstTheirGeneratedBufferWrappers()
        {
            XDocument package = EmitPackage(out AstRootNode rootNode);

            Assert.Equal(new[] { "Make", "Double" }, package.Descendants("component").Select(c => (string)c.Attribute("name")));
            Assert.Equal(@"Package\Flow\Double.Inputs[Input0]", (string)package.Descendants("path").Single().Attribute("endId"));
            // Parent.Parent climbs from the property through its properties element to the
            // component, so this picks only Make's BinaryCode.
            XElement binaryCode = package.Descendants("property").Single(p => (string)p.Attribute("name") == "BinaryCode" && (string)p.Parent.Parent.Attribute("name") == "Make");
            // The last array element is taken as the compiled assembly; main.cs declares
            // ScriptMain with no namespace, so the bare name is used.
            Type scriptMain = Assembly.Load(Convert.FromBase64String(binaryCode.Descendants("arrayElement").Last().Value)).GetType("ScriptMain");
            int outputId = rootNode.ScriptProjects.OfType<AstComponentScriptProjectNode>().Single(p => p.Name == "SourceProject").OutputBuffers[0].OutputId;
            // PrimeOutput gets Make's output id and one buffer; the script adds a row with Id 21,
            // and the rowset must then be marked ended.
            var buffer = new PipelineBuffer(1);
            ((ScriptComponent)Activator.CreateInstance(scriptMain)).PrimeOutput(1, new[] { outputId }, new[] { buffer });
            Assert.Equal(21, buffer[0]);
            Assert.True(buffer.EndOfRowset);
        }

        [Fact]
        public void ReportsACompileErrorInTheScriptAndWritesNoPackage()
        {
            var reporter = new ValidationReporter();
            string folder = NewFolder();
            // "+ Missing" makes the statement Greeting.Length + Missing, where Missing is
            // undefined; the error is reported and AlreadyReportedValidationException follows.
            Assert.Throws<AlreadyReportedValidationException>(() => Emit("+ Missing", reporter, folder));

            // The error's file name starts by naming the script project, which ties the message to
            // TaskProject.
            Assert.Contains(reporter.ValidationItems, item => item.Severity == Severity.Error && item.Message.Contains("Missing") && item.FileName.StartsWith("In Script Project 'TaskProject'", StringComparison.Ordinal));
            Assert.Empty(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories));
        }

        [Fact]
        public void ReportsACompileErrorInAScriptComponentAndWritesNoPackage()
        {
            var reporter = new ValidationReporter();
            string folder = NewFolder();
            // EXPRESSION gets compiling text, so the only error left is the undefined Missing in
            // the source component.
            Assert.Throws<AlreadyReportedValidationException>(() => SsisEmission.Emit(Document.Replace("EXPRESSION", "> 0 ? 0 : 1").Replace("Output0Buffer.Id = 21;", "Output0Buffer.Id = Missing;"), SsisVersion.Ssis2012, folder, reporter));

            Assert.Contains(reporter.ValidationItems, item => item.Severity == Severity.Error && item.Message.Contains("Missing"));
            Assert.Empty(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories));
        }
    }
}
