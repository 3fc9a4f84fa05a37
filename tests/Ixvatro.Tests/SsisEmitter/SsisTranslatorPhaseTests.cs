/*
 * Emits packages over an OLE DB connection and checks the .dtsx tasks, sequence container,
 * components, paths, constraints and expressions. It also checks the errors for a missing column
 * and for expression syntax. EmitDocument registers column metadata for dbo.Customer and
 * dbo.Target in SourceColumnCatalog, then emits into a folder made by NewFolder. Emit fills the
 * COLUMN token, so "Id" gives a valid document and "Missing" one that names a column the input
 * lacks. Tests that read the reporter after a throw pass in their own, because the returned one is
 * lost when the call throws.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Stubs.SourceMetadata;
using Xunit;

namespace Ixvatro.Tests.SsisEmitter
{
    [Collection("SsisEmitter")]
    public class SsisTranslatorPhaseTests
    {
        private static readonly XNamespace Dts = "www.microsoft.com/SqlServer/Dts";

        /// <summary>
        /// Seq runs its two tasks in Linear mode, giving one constraint, and Copy waits on
        /// Seq.Output, giving a second; that accounts for the two constraints expected. The flow
        /// has three paths: into Derive, into Split, and Split's Big output into Write.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
  </Connections>
  <Packages>
    <Package Name=""Load"" ConstraintMode=""Parallel"" PackageFileName=""Load.dtsx"" ProjectFileName=""Load.dtproj"">
      <Connections>
        <Connection ConnectionName=""Src"" />
      </Connections>
      <Variables>
        <Variable Name=""RowLimit"" DataType=""Int32"">10</Variable>
      </Variables>
      <Tasks>
        <Container Name=""Seq"" ConstraintMode=""Linear"">
          <Tasks>
            <ExecuteSQL Name=""Truncate"" ConnectionName=""Src"">
              <DirectInput>TRUNCATE TABLE dbo.Target</DirectInput>
            </ExecuteSQL>
            <ExpressionTask Name=""SetLimit"" Expression=""@[User::RowLimit] = 20"" />
          </Tasks>
        </Container>
        <Dataflow Name=""Copy"">
          <PrecedenceConstraints>
            <Inputs>
              <Input OutputPathName=""Seq.Output"" />
            </Inputs>
          </PrecedenceConstraints>
          <Transformations>
            <OleDbSource Name=""Read"" ConnectionName=""Src"">
              <DirectInput>SELECT Id, Name FROM dbo.Customer</DirectInput>
            </OleDbSource>
            <DerivedColumns Name=""Derive"">
              <Columns>
                <Column Name=""Doubled"" DataType=""Int32"">[COLUMN] * 2</Column>
              </Columns>
            </DerivedColumns>
            <ConditionalSplit Name=""Split"">
              <InputPath Name=""Input"" OutputPathName=""Derive.Output"" />
              <OutputPaths>
                <OutputPath Name=""Big"">
                  <Expression>Doubled &gt; @[User::RowLimit]</Expression>
                </OutputPath>
              </OutputPaths>
            </ConditionalSplit>
            <OleDbDestination Name=""Write"" ConnectionName=""Src"">
              <InputPath Name=""Input"" OutputPathName=""Split.Big"" />
              <UnmanagedTableResource Table=""[dbo].[Target]"" />
            </OleDbDestination>
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Parses and binds the document, then runs the SSIS emission phase over it the way the
        /// compiler's workflow does; returns the reporter and the written package.
        /// </summary>
        private static ValidationReporter Emit(string column, SsisVersion version, string targetPath, ValidationReporter reporter = null)
        {
            // Each call puts the column name into [COLUMN]; for example, "Id" gives [Id] * 2.
            return EmitDocument(Document.Replace("COLUMN", column), version, targetPath, reporter);
        }

        private static ValidationReporter EmitDocument(string biml, SsisVersion version, string targetPath, ValidationReporter reporter)
        {
            // Registered on every call, before emission, because the documents read from
            // dbo.Customer and write into dbo.Target.
            SourceColumnCatalog.AddTable("dbo.Customer", new[]
            {
                new SourceColumn { Name = "Id", DbType = DbType.Int32 },
                new SourceColumn { Name = "Name", DbType = DbType.String, Length = 50 },
            });
            SourceColumnCatalog.AddTable("dbo.Target", new[] { new SourceColumn { Name = "Id", DbType = DbType.Int32 } });

            // A null reporter gets a fresh one, which is returned; on a throw no value comes back,
            // so callers that inspect errors pass their own.
            reporter = reporter ?? new ValidationReporter();
            SsisEmission.Emit(biml, version, targetPath, reporter);
            return reporter;
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the same document for 2012 and 2008 and expects the same structure from both.
        /// </summary>
        [Theory]
        [InlineData(SsisVersion.Ssis2012)]
        [InlineData(SsisVersion.Ssis2008)]
        public void WritesThePackageWithItsTasksComponentsPathsAndExpressions(SsisVersion version)
        {
            string folder = NewFolder();
            ValidationReporter reporter = Emit("Id", version, folder);

            Assert.False(reporter.HasErrors);
            string packagePath = Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single();
            XDocument package = XDocument.Load(packagePath);
            // An executable without an ExecutableType gives an empty string, so the checks below
            // never see null.
            string[] taskTypes = package.Descendants(Dts + "Executable").Select(e => (string)e.Attribute(Dts + "ExecutableType") ?? string.Empty).ToArray();
            Assert.Contains(taskTypes, type => type.Contains("ExecuteSQLTask"));
            // The Seq container is written with this stock sequence type.
            Assert.Contains(taskTypes, type => type == "STOCK:SEQUENCE");
            // Components come out in document order.
            Assert.Equal(new[] { "Read", "Derive", "Split", "Write" }, package.Descendants("component").Select(c => (string)c.Attribute("name")));
            Assert.Equal(3, package.Descendants("path").Count());
            Assert.Equal(2, package.Descendants(Dts + "PrecedenceConstraint").Count());
            // Parent.Parent leads from the property to the outputColumn, so only the derived
            // column's expression is read.
            string derived = package.Descendants("property").Single(p => (string)p.Attribute("name") == "Expression" && p.Parent.Parent.Name == "outputColumn").Value;
            // [Id] is rewritten into a reference starting with #, while the rest of the text, " *
            // 2", stays as written.
            Assert.StartsWith("#", derived);
            Assert.EndsWith(" * 2", derived);
            Assert.NotEmpty(Directory.GetFiles(folder, "*.dtproj", SearchOption.AllDirectories));
        }

        [Fact]
        public void ReportsAnExpressionColumnTheInputDoesNotHave()
        {
            string folder = NewFolder();
            var reporter = new ValidationReporter();
            // "Missing" is not a column of the input, so the emission fails with that name quoted
            // in the error.
            Assert.Throws<AlreadyReportedValidationException>(() => Emit("Missing", SsisVersion.Ssis2012, folder, reporter));

            Assert.Contains(reporter.ValidationItems, item => item.Severity == Severity.Error && item.Message.Contains("'Missing'"));
            // Nothing at all is written, not even the project file, when the build stops on this
            // error.
            Assert.Empty(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Label is an expression over System::PackageName, the SQL statement's property expression
        /// reads Label, and Derive uses [Id] * 2; each is a target of the syntax-error theory
        /// below.
        /// </summary>
        private const string ExpressionDocument = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
  </Connections>
  <Packages>
    <Package Name=""Expr"" ConstraintMode=""Parallel"">
      <Connections><Connection ConnectionName=""Src"" /></Connections>
      <Variables><Variable Name=""Label"" DataType=""String"" EvaluateAsExpression=""true"">""Package "" + @[System::PackageName]</Variable></Variables>
      <Tasks>
        <ExecuteSQL Name=""Run"" ConnectionName=""Src"">
          <DirectInput>SELECT 1</DirectInput>
          <Expressions><Expression ExternalProperty=""SqlStatementSource"">""SELECT '"" + @[User::Label] + ""'""</Expression></Expressions>
        </ExecuteSQL>
        <Dataflow Name=""Flow"">
          <Transformations>
            <OleDbSource Name=""Read"" ConnectionName=""Src""><DirectInput>SELECT Id FROM dbo.Customer</DirectInput></OleDbSource>
            <DerivedColumns Name=""Derive""><Columns><Column Name=""Doubled"" DataType=""Int32"">[Id] * 2</Column></Columns></DerivedColumns>
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// A variable expression over a System variable, and a property expression over that
        /// variable, are written for SSIS to evaluate when the package runs.
        /// </summary>
        [Fact]
        public void WritesExpressionsOverSystemVariablesForRunTime()
        {
            string folder = NewFolder();
            // A null reporter lets EmitDocument make one, whose HasErrors is read from the return
            // value.
            Assert.False(EmitDocument(ExpressionDocument, SsisVersion.Ssis2012, folder, null).HasErrors);

            XDocument package = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single());
            // The variable's Expression attribute holds the text exactly as the Biml gives it.
            Assert.Equal("\"Package \" + @[System::PackageName]", (string)package.Descendants(Dts + "Variable").Single().Attribute(Dts + "Expression"));
            // The SqlStatementSource property expression is written verbatim too, quotes included.
            Assert.Equal("\"SELECT '\" + @[User::Label] + \"'\"", package.Descendants(Dts + "PropertyExpression").Single(e => (string)e.Attribute(Dts + "Name") == "SqlStatementSource").Value);
        }

        /// <summary>
        /// A syntax error in a variable, property or dataflow expression stops the build with the
        /// parser's own account of it.
        /// </summary>
        [Theory]
        [InlineData("@[System::PackageName]")]
        [InlineData("@[User::Label] + \"'\"")]
        [InlineData("[Id] * 2")]
        public void ReportsAnExpressionSyntaxErrorWithTheParsersDetail(string expression)
        {
            var reporter = new ValidationReporter();
            // Replace appends " +" to the chosen text, so "[Id] * 2" becomes "[Id] * 2 +", which
            // leaves the parser at end of input; each text occurs once in the document.
            Assert.Throws<AlreadyReportedValidationException>(() => EmitDocument(ExpressionDocument.Replace(expression, expression + " +"), SsisVersion.Ssis2012, NewFolder(), reporter));

            // The check reads the parser's own message for an unexpected end of input.
            Assert.Contains(reporter.ValidationItems, item => item.Severity == Severity.Error && item.Message.Contains("no viable alternative at input '<EOF>'"));
        }
    }
}
