/*
 * Runs the SSIS emitter on small Biml documents for 2012 and reads the written .dtsx back with
 * LINQ to XML. Each test emits into a random folder under the temp path and checks the reporter
 * for errors first. It then loads the single package found anywhere below that folder and checks
 * named elements and attributes.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;
using Xunit;

namespace Ixvatro.Tests.SsisEmitter
{
    /// <summary>
    /// Shares the SsisEmitter collection with the other emitter test classes, so xUnit runs none of
    /// them alongside another.
    /// </summary>
    [Collection("SsisEmitter")]
    public class PackageTranslatorTests
    {
        /// <summary>
        /// Package-level elements and attributes in the .dtsx carry this namespace, so each lookup
        /// below is qualified with it.
        /// </summary>
        private static readonly XNamespace Dts = "www.microsoft.com/SqlServer/Dts";

        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <FileConnection Name=""LogFile"" FilePath=""C:\log\run.txt"" />
    <FlatFileConnection Name=""Rows"" FilePath=""C:\in\rows.csv"" FileFormatName=""RowFormat"" />
  </Connections>
  <FileFormats>
    <FlatFileFormat Name=""RowFormat""><Columns><Column Name=""Id"" DataType=""Int32"" Delimiter=""CRLF"" /></Columns></FlatFileFormat>
  </FileFormats>
  <Packages>
    <Package Name=""Run"" ConstraintMode=""Linear"" LoggingMode=""Enabled"">
      <Connections><Connection ConnectionName=""LogFile"" /><Connection ConnectionName=""Rows"" /></Connections>
      <Parameters><Parameter Name=""Runs"" DataType=""Int32"">3</Parameter></Parameters>
      <Variables>
        <Variable Name=""Limit"" DataType=""Int32"">10</Variable>
        <Variable Name=""Label"" DataType=""String"" EvaluateAsExpression=""true"">""n"" + (DT_WSTR,10)@[User::Limit]</Variable>
      </Variables>
      <LogProviders><TextLogProvider Name=""Text"" ConnectionName=""LogFile"" /></LogProviders>
      <Tasks>
        <Container Name=""First"" TransactionOption=""Required"" IsolationLevel=""ReadCommitted"" />
        <Container Name=""Second"" />
        <Container Name=""Third"" />
      </Tasks>
    </Package>
  </Packages>
  <Projects>
    <PackageProject Name=""Nightly""><Packages><Package PackageName=""Run"" /></Packages></PackageProject>
  </Projects>
</Biml>";

        [Fact]
        public void WritesVariableExpressionsTaskSettingsLogProvidersLinearConstraintsFlatFileFormatAndTheIspac()
        {
            // The test only builds this path and relies on the emission to write below it; the
            // random name keeps runs apart.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var reporter = new ValidationReporter();
            SsisEmission.Emit(Document, SsisVersion.Ssis2012, folder, reporter);

            Assert.False(reporter.HasErrors);
            Assert.True(File.Exists(Path.Combine(folder, "Nightly", "bin", "Nightly.ispac")));
            XDocument package = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single());
            // Label is written with its value worked out: Limit is 10, the cast makes it "10", and
            // "n" + "10" gives n10.
            Assert.Equal("n10", package.Descendants(Dts + "Variable").Single(v => (string)v.Attribute(Dts + "ObjectName") == "Label").Element(Dts + "VariableValue").Value);
            Assert.Equal("3", package.Descendants(Dts + "PackageParameter").Single().Element(Dts + "Property").Value);
            XElement first = package.Descendants(Dts + "Executable").Single(e => (string)e.Attribute(Dts + "ObjectName") == "First");
            // The Biml says Required and ReadCommitted, and the package is expected to hold 2 and
            // 4096 for them.
            Assert.Equal("2", (string)first.Attribute(Dts + "TransactionOption"));
            Assert.Equal("4096", (string)first.Attribute(Dts + "ISOLevel"));
            // With LoggingMode Enabled, the selected log provider must point at the Text
            // provider's DTSID, so the two ids are compared rather than a fixed value.
            string providerId = (string)package.Descendants(Dts + "LogProvider").Single().Attribute(Dts + "DTSID");
            Assert.Equal(providerId, (string)package.Descendants(Dts + "SelectedLogProvider").Single().Attribute(Dts + "InstanceID"));
            // Single also proves that only the flat-file connection carries a Format attribute and
            // the plain file connection does not.
            XElement flatFile = package.Descendants(Dts + "ConnectionManager").Single(c => (string)c.Attribute(Dts + "Format") != null);
            Assert.Equal("Delimited", (string)flatFile.Attribute(Dts + "Format"));
            // The CRLF delimiter of the Id column is written as carriage return and line feed in
            // this escaped form.
            Assert.Equal("_x000D__x000A_", (string)flatFile.Descendants(Dts + "FlatFileColumn").Single().Attribute(Dts + "ColumnDelimiter"));
            var constraints = package.Descendants(Dts + "PrecedenceConstraint").ToList();
            // Three containers in Linear mode give two constraints, First to Second and Second to
            // Third, and their refIds must differ.
            Assert.Equal(2, constraints.Select(c => (string)c.Attribute(Dts + "refId")).Distinct().Count());
            XElement constraint = constraints[0];
            Assert.Equal(@"Package\First", (string)constraint.Attribute(Dts + "From"));
            Assert.Equal(@"Package\Second", (string)constraint.Attribute(Dts + "To"));
        }

        /// <summary>
        /// On 2012 an event handler is named within its parent's EventHandlers, so a container of
        /// the same name and its tasks keep ids of their own.
        /// </summary>
        [Fact]
        public void NamesAnEventHandlerApartFromAContainerOfTheSameName()
        {
            const string biml = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Packages><Package Name=""P"">
  <Variables><Variable Name=""V"" DataType=""Int32"">0</Variable></Variables>
  <Tasks><Container Name=""OnError""><Tasks><ExpressionTask Name=""A"" Expression=""@[User::V] = 1"" /></Tasks></Container></Tasks>
  <Events><Event Name=""OnError"" EventType=""OnError""><Tasks><ExpressionTask Name=""A"" Expression=""@[User::V] = 1"" /></Tasks></Event></Events>
</Package></Packages></Biml>";
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var reporter = new ValidationReporter();
            SsisEmission.Emit(biml, SsisVersion.Ssis2012, folder, reporter);

            Assert.False(reporter.HasErrors);
            // Gathers every dts:refId in the package; the distinct count must equal the full
            // count, so any duplicate fails.
            string[] ids = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants().Select(e => (string)e.Attribute(Dts + "refId")).Where(id => id != null).ToArray();
            Assert.Equal(ids.Length, ids.Distinct().Count());
            Assert.Contains(@"Package.EventHandlers[OnError]\A", ids);
        }
    }
}
