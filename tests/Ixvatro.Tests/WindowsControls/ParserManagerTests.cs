namespace Ixvatro.Tests.WindowsControls
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Threading;

    using Ixvatro.Windows.Controls.AstFramework;

    using Xunit;

    /// <summary>
    /// ParserManager runs the input text through a phase workflow on its worker thread and publishes the formatted
    /// output on the dispatcher of the thread that created it.
    /// </summary>
    public class ParserManagerTests
    {
        [Fact]
        public void FormatXmlIndentsMarkupAndLeavesOtherTextAsItIs()
        {
            Assert.Equal("<Biml>" + Environment.NewLine + "  <Packages />" + Environment.NewLine + "</Biml>", ParserManager.FormatXml("<Biml><Packages/></Biml>"));
            Assert.Equal("<Biml><Packages>", ParserManager.FormatXml("<Biml><Packages>"));
        }

        [Fact]
        public void InputTextIsCompiledThroughTheWorkflowAndFormattedIntoOutputText()
        {
            string workflowPath = Path.GetTempFileName();
            File.WriteAllText(workflowPath,
                "<PhaseWorkflowConfiguration xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\" DefaultPhaseWorkflowName=\"Build\">" +
                "<PhaseWorkflows><PhaseWorkflow Name=\"Build\">" +
                "<Phases><Phase Name=\"CleanOutputFolderPhase\" WorkflowUniqueName=\"Clean\" /></Phases>" +
                "<IRFlowVectors />" +
                "</PhaseWorkflow></PhaseWorkflows></PhaseWorkflowConfiguration>");
            var parserManager = new ParserManager { PhaseWorkflowPath = workflowPath, PhaseWorkflowName = "Build" };
            try
            {
                parserManager.InputText = "<Biml><Packages/></Biml>";

                // The worker reads its inputs and hands its output back through this thread's dispatcher.
                var frame = new DispatcherFrame();
                var stopwatch = Stopwatch.StartNew();
                var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Background,
                    (sender, e) => frame.Continue = parserManager.OutputText == null && stopwatch.Elapsed < TimeSpan.FromSeconds(30),
                    Dispatcher.CurrentDispatcher);
                Dispatcher.PushFrame(frame);
                timer.Stop();

                Assert.Equal("<Biml>" + Environment.NewLine + "  <Packages />" + Environment.NewLine + "</Biml>", parserManager.OutputText);
            }
            finally
            {
                parserManager.DestroyParser();
                File.Delete(workflowPath);
            }
        }
    }
}
