/*
 * Runs Runner end to end against real files. The constructor writes a workflow whose single Parse
 * phase is configured through phase parameters naming the namespace, assembly, base item type and
 * root item type. Each test then writes one source file, runs it, and checks either the returned
 * IR or the errors collected by the reporter. Every test instance works in its own random temp
 * folder, and Dispose deletes that folder recursively.
 */
using System;
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    /// <summary>
    /// The command-line path: Runner builds the XmlIR, loads the workflow and runs the parse phase,
    /// here with the framework's own workflow language as the language being compiled.
    /// </summary>
    public class RunnerTests : IDisposable
    {
        private const string FlowModelNamespace = "http://schemas.ixvatro.com/FlowModel.xsd";

        private readonly string _folder;
        private readonly string _workflowPath;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder and
        /// workflow file.
        /// </summary>
        public RunnerTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(_folder);
            _workflowPath = Path.Combine(_folder, "workflow.xml");
            File.WriteAllText(_workflowPath,
                "<PhaseWorkflowConfiguration xmlns=\"" + FlowModelNamespace + "\" DefaultPhaseWorkflowName=\"Compile\"><PhaseWorkflows><PhaseWorkflow Name=\"Compile\"><Phases>" +
                "<Phase Name=\"XmlToAstParserPhase\" WorkflowUniqueName=\"Parse\"><Parameters>" +
                "<PhaseParameter Name=\"defaultXmlNamespace\">" + FlowModelNamespace + "</PhaseParameter>" +
                "<PhaseParameter Name=\"languageAssemblyName\">Ixvatro.Flow.FlowFramework</PhaseParameter>" +
                "<PhaseParameter Name=\"baseItemTypeName\">Ixvatro.Flow.FlowFramework.CoreModel.ProjectBaseItem</PhaseParameter>" +
                "<PhaseParameter Name=\"rootItemTypeName\">Ixvatro.Flow.FlowFramework.CoreModel.Workflow.PhaseWorkflowConfiguration</PhaseParameter>" +
                "<PhaseParameter Name=\"standardAssemblyReferences\">null</PhaseParameter>" +
                "<PhaseParameter Name=\"standardImports\">null</PhaseParameter>" +
                "</Parameters></Phase></Phases></PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Every call writes the same source.xml, replacing the file from any earlier call.
        /// Problems come back through reporter rather than as exceptions, since the tests read the
        /// reporter after Run returns.
        /// </summary>
        private IIR Run(string source, ValidationReporter reporter)
        {
            string sourcePath = Path.Combine(_folder, "source.xml");
            File.WriteAllText(sourcePath, source);
            return new Runner(string.Empty, _workflowPath, null).Run(new RunnableContext(reporter), new[] { sourcePath }, null, null);
        }

        [Fact]
        public void RunParsesTheSourcesIntoTheAstIR()
        {
            var reporter = new ValidationReporter();
            // The parse phase returns an AstIR whose root item is the parsed
            // PhaseWorkflowConfiguration.
            var astIR = Assert.IsType<AstIR>(Run(
                "<PhaseWorkflowConfiguration xmlns=\"" + FlowModelNamespace + "\"><PhaseWorkflows><PhaseWorkflow Name=\"Deploy\"><Phases><Phase Name=\"Copy\" /></Phases></PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>",
                reporter));

            Assert.False(reporter.HasErrors);
            Assert.Equal("Copy", ((PhaseWorkflowConfiguration)astIR.RootItem).PhaseWorkflows.Single().Phases.Single().Name);
        }

        [Fact]
        public void SyntaxErrorIsReportedWithItsLine()
        {
            var reporter = new ValidationReporter();
            Run("<PhaseWorkflowConfiguration xmlns=\"" + FlowModelNamespace + "\">\n<PhaseWorkflows>\n</PhaseWorkflowConfiguration>", reporter);

            var error = Assert.Single(reporter.Errors);
            Assert.Equal(3, error.Line);
            Assert.EndsWith("source.xml", error.FilePath);
        }

        [Fact]
        public void UnresolvedReferenceIsReported()
        {
            var reporter = new ValidationReporter();
            // The XML is well-formed, but DefaultPhaseWorkflowName names a workflow that doesn't
            // exist, so the only error is an unresolved reference.
            Run("<PhaseWorkflowConfiguration xmlns=\"" + FlowModelNamespace + "\" DefaultPhaseWorkflowName=\"Nowhere\" />", reporter);

            Assert.Equal(ValidationCode.ErrorCouldNotResolveReference, Assert.Single(reporter.Errors).ValidationCode);
        }
    }
}
