using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class PhaseWorkflowTests
    {
        private static PhaseWorkflowLoader Load(string vectors, ValidationReporter reporter)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Build\">" +
                "<PhaseWorkflows><PhaseWorkflow Name=\"Build\">" +
                "<Phases><Phase Name=\"CleanOutputFolderPhase\" WorkflowUniqueName=\"Clean\" /></Phases>" +
                "<IRFlowVectors>" + vectors + "</IRFlowVectors>" +
                "</PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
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
        public void DefaultWorkflowCreatesItsPhasesAndRunsThem()
        {
            var reporter = new ValidationReporter();
            var loader = Load(string.Empty, reporter);

            var workflow = loader.PhaseWorkflowsByName[loader.DefaultWorkflowName];
            var input = new XmlIR(new RunnableContext(reporter), null);

            Assert.Equal("Build", loader.DefaultWorkflowName);
            Assert.Equal("Clean", workflow.Phases.Single().WorkflowUniqueName);
            Assert.Same(input, workflow.ExecutePhaseWorkflowGraph(input).Single());
            Assert.False(reporter.HasErrors);
        }

        [Fact]
        public void VectorFromAPhaseToItselfIsReported()
        {
            var reporter = new ValidationReporter();
            var loader = Load("<IRFlowVector SourcePhaseName=\"CleanOutputFolderPhase\" TargetPhaseName=\"CleanOutputFolderPhase\" />", reporter);

            var input = new XmlIR(new RunnableContext(reporter), null);
            var output = loader.PhaseWorkflowsByName["Build"].ExecutePhaseWorkflowGraph(input);

            var error = Assert.Single(reporter.Errors);
            Assert.Contains("supply CleanOutputFolderPhase as a predecessor", error.Message);
            Assert.Same(input, output.Single());
        }
    }
}
