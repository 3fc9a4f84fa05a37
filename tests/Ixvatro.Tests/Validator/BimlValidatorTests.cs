/*
 * Tests the Biml validator against one valid project held in Tables. Each test alters that text
 * with string.Replace to add a single fault, runs it through Validate, and checks the one finding
 * in the returned reporter. Validate mirrors the compiler's order: parse into an AST, resolve
 * references, report those still unresolved, then run the validator phase over an AstIR built on
 * the same context. The last test instead runs the whole compiler workflow from biml.xsd and
 * BimlCompiler.xml next to the test assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvatro.Biml.Validator;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Xunit;

namespace Ixvatro.Tests.Validator
{
    public class BimlValidatorTests
    {
        /// <summary>
        /// The project has one connection, database, schema and table (Customer, keyed on Id), plus
        /// a package whose dataflow reads Customer and uppercases Name into UpperName. Tests edit
        /// it by exact substring, and a Replace that matches nothing returns the text unchanged, so
        /// changing spacing or attribute order here can silently turn a fault test into a
        /// valid-project test.
        /// </summary>
        private const string Tables = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" />
  </Connections>
  <Databases>
    <Database Name=""Sales"" ConnectionName=""Src"" />
  </Databases>
  <Schemas>
    <Schema Name=""dbo"" DatabaseName=""Sales"" />
  </Schemas>
  <Tables>
    <Table Name=""Customer"" SchemaName=""Sales.dbo"">
      <Columns>
        <Column Name=""Id"" />
        <Column Name=""Name"" DataType=""String"" Length=""50"" />
      </Columns>
      <Keys>
        <PrimaryKey Name=""PK_Customer"">
          <Columns>
            <Column ColumnName=""Id"" />
          </Columns>
        </PrimaryKey>
      </Keys>
    </Table>
  </Tables>
  <Packages>
    <Package Name=""Load"">
      <Tasks>
        <Dataflow Name=""Copy"">
          <Transformations>
            <OleDbSource Name=""Read"" ConnectionName=""Src"">
              <DirectInput>SELECT Id, Name FROM dbo.Customer</DirectInput>
            </OleDbSource>
            <CharacterMap Name=""Upper"">
              <InputPath OutputPathName=""Read.Output"" />
              <Columns>
                <Column SourceColumn=""Name"" TargetColumn=""UpperName""><MappingOptions><MappingOption>Uppercase</MappingOption></MappingOptions></Column>
              </Columns>
            </CharacterMap>
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Parses, binds and validates the way the compiler does: the parser phase reports the
        /// references it could not resolve, then the validation phase what the node validators find.
        /// </summary>
        private static ValidationReporter Validate(string biml)
        {
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = biml };
            bimlFile.FilePath = "PLACEHOLDER";
            // Parsing fills rootNode and its symbol table and collects each named reference into
            // unboundReferences without resolving it yet.
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            // References are resolved only after the whole document is parsed, against the root's
            // symbol table, so a target declared later in the file can still be found.
            unboundReferences.ResolveAll(rootNode.SymbolTable);

            // One reporter collects both the unresolved-reference findings and the validator
            // findings, so tests see them together.
            var runnableContext = new RunnableContext(new ValidationReporter());
            UnboundReferencesValidator.Validate(runnableContext.ValidationReporter, unboundReferences);
            var ir = new AstIR(new XmlIR(runnableContext, null), typeof(AstNode), typeof(AstRootNode), runnableContext, new string[0], new string[0])
            {
                RootItem = rootNode
            };
            // The validator phase walks the tree through the IR's RootItem; without that
            // assignment it would have nothing to visit.
            new BimlValidatorPhase("Validate", runnableContext).Execute(ir);
            return runnableContext.ValidationReporter;
        }

        [Fact]
        public void ReportsNothingForAValidProject()
        {
            var reporter = Validate(Tables);

            Assert.Empty(reporter.Errors);
            Assert.Empty(reporter.Warnings);
        }

        [Fact]
        public void ReportsAKeyWithNoColumns()
        {
            // The key's column reference is the only element matching this string, because table
            // columns use Name rather than ColumnName. Removing it leaves PK_Customer with an
            // empty Columns list.
            var reporter = Validate(Tables.Replace(@"<Column ColumnName=""Id"" />", string.Empty));

            ValidationItem error = Assert.Single(reporter.Errors);
            Assert.Equal(ValidationCode.ColumnMissing, error.ValidationCode);
            Assert.Equal("Key PK_Customer on table Customer is specified with no columns", error.Message);
        }

        [Fact]
        public void ReportsAKeyOnAMissingColumn()
        {
            var reporter = Validate(Tables.Replace(@"<Column ColumnName=""Id"" />", @"<Column ColumnName=""Nope"" />"));

            // The predicate means only the unresolved-reference item must be unique; other errors
            // the bad key column may cause are not constrained.
            ValidationItem error = Assert.Single(reporter.Errors, item => item.ValidationCode == ValidationCode.ErrorCouldNotResolveReference);
            Assert.Equal("Column", error.PropertyName);
            Assert.Contains("'Nope'", error.Message);
        }

        [Fact]
        public void ReportsAnInt64DefaultBeyondItsRange()
        {
            // 99999999999999999999 has 20 digits, while Int64 tops out at 9223372036854775807 (19
            // digits), so the default cannot fit the column type.
            var reporter = Validate(Tables.Replace(@"<Column Name=""Id"" />", @"<Column Name=""Id"" DataType=""Int64"" Default=""99999999999999999999"" />"));

            ValidationItem error = Assert.Single(reporter.Errors);
            Assert.Equal(ValidationCode.ColumnValueTypeMismatch, error.ValidationCode);
            Assert.Equal("Specified Default value does not match type at column Id", error.Message);
        }

        [Fact]
        public void RunsTheTransformCheckOfTheComponentType()
        {
            // Dropping TargetColumn from the character map column should trigger the character
            // map's own transform check. That check reports a warning, not an error, and names the
            // component as Character Map "Upper".
            var reporter = Validate(Tables.Replace(@" TargetColumn=""UpperName""", string.Empty));

            ValidationItem warning = Assert.Single(reporter.Warnings);
            Assert.Equal(ValidationCode.BothInputAndOutputSpecified, warning.ValidationCode);
            Assert.Contains("Character Map \"Upper\"", warning.Message);
        }

        [Fact]
        public void ReportsACubeMeasureGroupWithoutAFact()
        {
            // A cube is inserted before Packages with a measure group that has no FactName. The
            // only finding expected is a warning.
            var reporter = Validate(Tables.Replace("  <Packages>", @"  <Cubes>
    <Cube Name=""Sales"" DatabaseName=""SalesOlap"">
      <CubeMeasureGroups>
        <MeasureGroup Name=""Orders"" />
      </CubeMeasureGroups>
    </Cube>
  </Cubes>
  <Packages>"));

            ValidationItem warning = Assert.Single(reporter.Warnings);
            Assert.Equal(ValidationCode.ValidationIssueDetected, warning.ValidationCode);
            Assert.Equal("Measure group Orders in cube Sales has no associated fact table.", warning.Message);
        }

        [Fact]
        public void CountsTheParametersOfAnExecuteSqlQuery()
        {
            // The inserted query has one ? placeholder and the task declares no parameters.
            // ValidationItems spans every severity, so this must be the only finding of any kind.
            var reporter = Validate(Tables.Replace(@"        <Dataflow Name=""Copy"">", @"        <ExecuteSQL Name=""Find"" ConnectionName=""Src"">
          <DirectInput>SELECT * FROM dbo.Customer WHERE Id = ?</DirectInput>
        </ExecuteSQL>
        <Dataflow Name=""Copy"">"));

            ValidationItem item = Assert.Single(reporter.ValidationItems);
            Assert.Equal("SqlCommand", item.PropertyName);
            Assert.Equal("The Execute SQL task query has 1 parameters but the Execute SQL task has 0 parameters.", item.Message);
        }

        /// <summary>
        /// A character map column takes its operations as MappingOptions: an Operation attribute
        /// is a schema error on its line when the compiler reads the file.
        /// </summary>
        [Fact]
        public void ReportsACharacterMapColumnOperationAttributeOnItsLine()
        {
            // The project is written to a fresh temp folder as my.biml, and TargetPath points the
            // compiler's output at that same folder.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string source = Path.Combine(folder, "my.biml");
            File.WriteAllText(source, Tables.Replace(@"TargetColumn=""UpperName"">", @"TargetColumn=""UpperName"" Operation=""Uppercase"">"));
            var reporter = new ValidationReporter();
            string program = AppDomain.CurrentDomain.BaseDirectory;
            new Runner(Path.Combine(program, "biml.xsd"), Path.Combine(program, "Workflows", "BimlCompiler.xml"), null)
                .Run(new RunnableContext(reporter), new[] { source }, null, null, new Dictionary<string, object> { { "TargetPath", folder } });

            ValidationItem error = Assert.Single(reporter.Errors);
            Assert.Equal(37, error.Line);
            Assert.Contains("'Operation'", error.Message);
        }
    }
}
