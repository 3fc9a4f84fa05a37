using System;
using System.IO;
using System.Linq;
using Ixvatro.BimlCompiler;
using Xunit;

namespace Ixvatro.Tests.Compiler
{
    /// <summary>
    /// The command-line start as a user runs it: Program.Main over a Biml file in a temporary
    /// folder, with the workflow and schema beside the program; its printed items and exit code.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private const string EmptyPackage =
            "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\"><Packages><Package Name=\"Empty\" /></Packages></Biml>";

        private const string BlobDownload =
            "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\"><Packages><Package Name=\"Blob\"><Tasks>" +
            "<AzureBlobDownloadTask Name=\"Download\" BlobContainer=\"c\" LocalDirectory=\"d\" /></Tasks></Package></Packages></Biml>";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            Directory.CreateDirectory(_folder);
            // The program's own workflow with one phase renamed; without its default workflow name; with a
            // second workflow whose MessagePhase parameter is misspelt; with a MessagePhase parameter that is
            // not an Int32; with MessagePhases named by their WorkflowUniqueName in vectors that name the
            // others by type: Start and Banner before the parser and Summary before Done, Report beside
            // Done, Left and Right both before Done, Ping and Pong in a cycle; with the last vector given twice.
            string workflow = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workflows", "BimlCompiler.xml"));
            File.WriteAllText(Path.Combine(_folder, "unknownphase.xml"), workflow.Replace("AdfEmitterPhase", "NoSuchPhase"));
            File.WriteAllText(Path.Combine(_folder, "nodefault.xml"), workflow.Replace(" DefaultPhaseWorkflowName=\"Compile\"", string.Empty));
            File.WriteAllText(Path.Combine(_folder, "twoworkflows.xml"), workflow.Replace("</PhaseWorkflows>",
                "<PhaseWorkflow Name=\"Messages\"><Phases><Phase Name=\"MessagePhase\"><Parameters><PhaseParameter Name=\"mesage\">Hello.</PhaseParameter></Parameters></Phase></Phases></PhaseWorkflow></PhaseWorkflows>"));
            File.WriteAllText(Path.Combine(_folder, "intparameter.xml"), workflow.Replace("finished.</PhaseParameter>", "finished.</PhaseParameter><PhaseParameter Name=\"count\" TypeName=\"System.Int32\">abc</PhaseParameter>"));
            string parser = "<Phase Name=\"XmlToAstParserPhase\"", last = "<IRFlowVector SourcePhaseName=\"AdfEmitterPhase\" TargetPhaseName=\"MessagePhase\" />";
            File.WriteAllText(Path.Combine(_folder, "chain.xml"), workflow.Replace(parser, Message("Start") + Message("Banner") + Message("Summary") + parser)
                .Replace(last, Vector("Start", "Banner") + Vector("Banner", "XmlToAstParserPhase") + Vector("AdfEmitterPhase", "Summary") + Vector("Summary", "Done")));
            File.WriteAllText(Path.Combine(_folder, "fanout.xml"), workflow.Replace(parser, Message("Report") + parser).Replace(last, Vector("AdfEmitterPhase", "Report") + Vector("AdfEmitterPhase", "Done")));
            File.WriteAllText(Path.Combine(_folder, "fanin.xml"), workflow.Replace(parser, Message("Left") + Message("Right") + parser)
                .Replace(last, Vector("AdfEmitterPhase", "Left") + Vector("AdfEmitterPhase", "Right") + Vector("Left", "Done") + Vector("Right", "Done")));
            File.WriteAllText(Path.Combine(_folder, "cycle.xml"), workflow.Replace(parser, Message("Ping") + Message("Pong") + parser).Replace(last, Vector("AdfEmitterPhase", "Done") + Vector("Ping", "Pong") + Vector("Pong", "Ping")));
            File.WriteAllText(Path.Combine(_folder, "twice.xml"), workflow.Replace(last, last + last));
        }

        private static string Message(string name)
        {
            return "<Phase Name=\"MessagePhase\" WorkflowUniqueName=\"" + name + "\"><Parameters><PhaseParameter Name=\"message\">" + name + ".</PhaseParameter></Parameters></Phase>";
        }

        private static string Vector(string source, string target)
        {
            return "<IRFlowVector SourcePhaseName=\"" + source + "\" TargetPhaseName=\"" + target + "\" />";
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Runs the start with the arguments ("{0}" is the temporary folder) over the Biml text and
        /// returns the exit code and the printed lines.
        /// </summary>
        private Tuple<int, string[]> Run(string biml, string arguments)
        {
            string source = Path.Combine(_folder, "my.biml");
            File.WriteAllText(source, biml);
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                string[] args = string.Format(arguments, _folder).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int exitCode = Program.Main(args.Concat(new[] { "-o", Path.Combine(_folder, "out"), source }).ToArray());
                return Tuple.Create(exitCode, output.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        // Without -s SsisVersion the package is written; a phase's exception (here the licence gate)
        // is printed after the items reported before it; a workflow's unknown phase is reported by name.
        [Theory]
        [InlineData(EmptyPackage, "", 0, "1/1 Emitting Package Empty", "Message:ErrorGeneric : : Compilation finished.")]
        [InlineData(BlobDownload, "", 1, "1/1 Emitting Package Blob", "Error:ErrorGeneric : : The feature AzureBlobDownload is not enabled by the current license. Use CustomTask syntax or acquire an upgraded license key.")]
        [InlineData(EmptyPackage, "-w {0}/unknownphase.xml", 1, "Attempting to lookup the phase NoSuchPhase,", "Error:ErrorGeneric : : A constructor for NoSuchPhase with the specified parameters could not be found.")]
        public void StartRunsWithoutSettingsAndPrintsWhatStoppedIt(string biml, string arguments, int exitCode, string earlierItem, string lastLine)
        {
            var result = Run(biml, arguments);

            Assert.Equal(exitCode, result.Item1);
            Assert.Contains(result.Item2, line => line.Contains(earlierItem));
            Assert.Equal(lastLine, result.Item2.Last().TrimEnd());
            Assert.Equal(exitCode == 0, File.Exists(Path.Combine(_folder, "out", "Empty.dtsx")));
        }

        // Each setting is taken in the type the phases read it as, a value not of it or an unknown
        // member is reported with the setting; an unknown workflow, a workflow file without a default
        // workflow name and a missing workflow file are reported; a phase parameter not of its type is
        // reported with the type.
        [Theory]
        [InlineData("-s SsisEncryptionPassword=1234 -s CleanOutputFolder=true -s SsisDeploymentModel=project", 0, "Message:ErrorGeneric : : Compilation finished.")]
        [InlineData("-s CleanOutputFolder=yes", 1, "Error:ErrorGeneric : : Compiler setting CleanOutputFolder cannot be yes; it is read as Boolean.")]
        [InlineData("-s SsisVersion=Ssis2099", 1, "Error:ErrorGeneric : : Compiler setting SsisVersion cannot be Ssis2099; it takes one of Ssis2005, SQL2005,")]
        [InlineData("-n NoSuchWorkflow", 1, "Error:ErrorGeneric : : The workflow NoSuchWorkflow is not defined in ")]
        [InlineData("-w {0}/nodefault.xml", 1, "Error:ErrorGeneric : : Invalid except step default name was discovered.")]
        [InlineData("-w {0}/missing.xml", 1, "Error:ErrorGeneric : : Could not find the specified file: {0}/missing.xml.")]
        [InlineData("-x {0}/missing.xsd", 1, "Error:ErrorGeneric : : Could not find the specified file: {0}/missing.xsd.")]
        [InlineData("-w {0}/twoworkflows.xml", 0, "Message:ErrorGeneric : : Compilation finished.")]
        [InlineData("-w {0}/intparameter.xml", 1, "Error:ErrorGeneric : : Invalid phase parameter specified. The phase MessagePhase has an invalid System.Int32 value of abc,")]
        public void SettingsAndWorkflowNamesAUserGetsWrongAreReported(string arguments, int exitCode, string lastLine)
        {
            var result = Run(EmptyPackage, arguments);

            Assert.Equal(exitCode, result.Item1);
            Assert.StartsWith(string.Format(lastLine, _folder), result.Item2.Last());
        }

        // Phases of one type, joined by vectors that name them by their WorkflowUniqueName, report in
        // vector order, in a chain and in a fan-out; a phase that two vectors lead to, a cycle among them
        // and a vector given twice are reported.
        [Theory]
        [InlineData("chain", 0, "Start.|Banner.|1/1 Emitting Project Empty.dtproj|1/1 Emitting Package Empty|Summary.|Compilation finished.")]
        [InlineData("fanout", 0, "1/1 Emitting Project Empty.dtproj|1/1 Emitting Package Empty|Report.|Compilation finished.")]
        [InlineData("fanin", 1, "1/1 Emitting Project Empty.dtproj|1/1 Emitting Package Empty|Left.|Right.|IR merging is not yet supported.|Object reference not set to an instance of an object")]
        [InlineData("cycle", 1, "Cycle detected during topological sorting. The items in the cycle are as follows")]
        [InlineData("twice", 1, "Attempted to add duplicate IR flow vector Adf -> Done. Each flow vector must be unique for the workflow IR.")]
        public void VectorsJoinPhasesOfOneTypeByTheirWorkflowUniqueNames(string workflow, int exitCode, string messages)
        {
            var result = Run(EmptyPackage, "-w {0}/" + workflow + ".xml");

            Assert.Equal(exitCode, result.Item1);
            Assert.Equal(messages.Split('|'), result.Item2.Where(line => line.Contains("ErrorGeneric : : ")).Select(line => line.Substring(line.IndexOf(": : ") + 4).Trim()));
        }

        // A property expression whose operands the operator does not take is reported on its element
        // with its line.
        [Fact]
        public void PropertyExpressionThatDoesNotEvaluateIsReportedOnItsElement()
        {
            var result = Run(
                "<Biml xmlns=\"http://schemas.ixvatro.com/biml.xsd\"><Packages><Package Name=\"Run\">\n" +
                "<Variables><Variable Name=\"Count\" DataType=\"Int32\">3</Variable></Variables><Tasks><Container Name=\"Seq\">\n" +
                "<Expressions><Expression ExternalProperty=\"Description\">\"Run \" + @[User::Count]</Expression></Expressions>\n" +
                "</Container></Tasks></Package></Packages></Biml>", "");

            Assert.Equal(1, result.Item1);
            Assert.Matches(@"AstPropertyExpressionNode: .*my\.biml Line:3 .*Operator \(Add\) is not supported on operands of type UnicodeString and DbInt32", result.Item2.Last());
        }
    }
}
