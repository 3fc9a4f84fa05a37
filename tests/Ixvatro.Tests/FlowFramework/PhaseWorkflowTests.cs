/*
 * Tests how phase workflows are loaded and run. A helper writes one configuration holding the same
 * two phases and varies only the IR flow vectors that link them. The tests check that vectors set
 * the run order, that cycles and self-vectors are reported through the shared ValidationReporter,
 * and that phase parameters survive an emit-and-parse round trip, escaped characters included.
 */
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class PhaseWorkflowTests
    {
        /// <summary>
        /// Writes the Build workflow as the default, holding MessagePhase (unique name Report, with
        /// a message parameter) and CleanOutputFolderPhase (unique name Clean), and splices the
        /// given vector elements into IRFlowVectors. Loading problems land in reporter, so callers
        /// inspect it after this returns.
        /// </summary>
        private static PhaseWorkflowLoader Load(string vectors, ValidationReporter reporter)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Build\">" +
                "<PhaseWorkflows><PhaseWorkflow Name=\"Build\">" +
                "<Phases><Phase Name=\"MessagePhase\" WorkflowUniqueName=\"Report\"><Parameters><PhaseParameter Name=\"message\">Workflow done.</PhaseParameter></Parameters></Phase>" +
                "<Phase Name=\"CleanOutputFolderPhase\" WorkflowUniqueName=\"Clean\" /></Phases>" +
                "<IRFlowVectors>" + vectors + "</IRFlowVectors>" +
                "</PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
            // The file is deleted once the constructor returns or throws, so the loader must read
            // everything it needs while it is being built.
            try
            {
                return new PhaseWorkflowLoader(path, new RunnableContext(reporter));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DefaultWorkflowRunsItsPhasesInVectorOrderWithTheirParameters()
        {
            var reporter = new ValidationReporter();
            // MessagePhase is declared first, but the single vector runs from
            // CleanOutputFolderPhase to MessagePhase, so the expected order Clean, Report comes
            // from the vector rather than from declaration order.
            var loader = Load("<IRFlowVector SourcePhaseName=\"CleanOutputFolderPhase\" TargetPhaseName=\"MessagePhase\" />", reporter);

            var workflow = loader.PhaseWorkflowsByName[loader.DefaultWorkflowName];
            var input = new XmlIR(new RunnableContext(reporter), null);

            Assert.Equal("Build", loader.DefaultWorkflowName);
            Assert.Equal(new[] { "Clean", "Report" }, workflow.Phases.Select(phase => phase.WorkflowUniqueName));
            // The phases pass their input through, so the single output is the very XmlIR instance
            // given in.
            Assert.Same(input, workflow.ExecutePhaseWorkflowGraph(input).Single());
            Assert.False(reporter.HasErrors);
            // MessagePhase reports its message parameter as a non-error validation item, which
            // shows that the parameter reached the phase.
            Assert.Equal("Workflow done.", Assert.Single(reporter.ValidationItems).Message);
        }

        [Fact]
        public void CycleIsReportedAndNothingRuns()
        {
            var reporter = new ValidationReporter();
            // The two vectors point in opposite directions and form a cycle, so running yields no
            // output and one error that lists the cycle, with MessagePhase first.
            var loader = Load("<IRFlowVector SourcePhaseName=\"CleanOutputFolderPhase\" TargetPhaseName=\"MessagePhase\" />" +
                              "<IRFlowVector SourcePhaseName=\"MessagePhase\" TargetPhaseName=\"CleanOutputFolderPhase\" />", reporter);

            var output = loader.PhaseWorkflowsByName["Build"].ExecutePhaseWorkflowGraph(new XmlIR(new RunnableContext(reporter), null));

            Assert.Empty(output);
            Assert.Equal("Cycle detected during topological sorting. The items in the cycle are as follows\nMessagePhase\nCleanOutputFolderPhase.", Assert.Single(reporter.Errors).Message);
        }

        [Fact]
        public void VectorFromAPhaseToItselfIsReported()
        {
            var reporter = new ValidationReporter();
            // The self-vector is reported while loading, before anything runs, so the test never
            // executes the workflow.
            var loader = Load("<IRFlowVector SourcePhaseName=\"CleanOutputFolderPhase\" TargetPhaseName=\"CleanOutputFolderPhase\" />", reporter);

            var error = Assert.Single(reporter.Errors);
            Assert.Contains("supply CleanOutputFolderPhase as a predecessor", error.Message);
        }

        [Fact]
        public void PhaseParametersAreEmittedAndParsedBack()
        {
            var configuration = (PhaseWorkflowConfiguration)AstParser.Parse(
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"><PhaseWorkflows><PhaseWorkflow Name=\"Build\"><Phases>" +
                "<Phase Name=\"MessagePhase\"><Parameters><PhaseParameter Name=\"message\">Workflow done.</PhaseParameter></Parameters></Phase>" +
                "</Phases></PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>",
                "http://schemas.ixvatro.com/FlowModel.xsd", typeof(PhaseWorkflowConfiguration), true);

            // EmitAllXml writes a fragment without the default namespace.
            var reparsed = (PhaseWorkflowConfiguration)AstParser.Parse(configuration.EmitAllXml(), string.Empty, typeof(PhaseWorkflowConfiguration), true);

            var parameter = reparsed.PhaseWorkflows.Single().Phases.Single().Parameters.Single();
            Assert.Equal("message", parameter.Name);
            Assert.Equal("Workflow done.", parameter.Value);
        }

        [Fact]
        public void EscapedParameterTextIsReadAndWrittenAsItsCharacters()
        {
            var configuration = (PhaseWorkflowConfiguration)AstParser.Parse(
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"><PhaseWorkflows><PhaseWorkflow Name=\"Build\"><Phases>" +
                "<Phase Name=\"MessagePhase\"><Parameters><PhaseParameter Name=\"message\">Load &amp; check &lt;all&gt;</PhaseParameter></Parameters></Phase>" +
                "</Phases></PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>",
                "http://schemas.ixvatro.com/FlowModel.xsd", typeof(PhaseWorkflowConfiguration), true);
            // Reparses the emitted fragment with no default namespace, as the previous test does.
            var reparsed = (PhaseWorkflowConfiguration)AstParser.Parse(configuration.EmitAllXml(), string.Empty, typeof(PhaseWorkflowConfiguration), true);

            // The first parse must already hold the unescaped characters, and the reparse must
            // hold them too, so emission has to escape & and < again to keep the XML well-formed.
            Assert.Equal("Load & check <all>", configuration.PhaseWorkflows.Single().Phases.Single().Parameters.Single().Value);
            Assert.Equal("Load & check <all>", reparsed.PhaseWorkflows.Single().Phases.Single().Parameters.Single().Value);
        }
    }
}
