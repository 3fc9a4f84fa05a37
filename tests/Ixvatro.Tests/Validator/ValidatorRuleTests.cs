/*
 * Runs one rule per document through the same parse, resolve and validate pipeline as
 * BimlValidatorTests, and checks the single non-informational finding. Each document is Head, then
 * a body formatted with string.Format so that the tasks fill the body's {0}, then the closing tag.
 * Bodies that are not packages end in {0} and receive an empty string, so Format leaves them as
 * written. A second theory varies the parameter count of an Execute SQL task against a query with
 * two placeholders.
 */
using System.Linq;
using Ixvatro.Biml.Validator;
using Ixvatro.Flow.FlowFramework;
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
    /// <summary>
    /// Node checks that need the Biml language to create, name and default what they read: each
    /// document gives exactly one finding (informational ones aside), the one its rule reports.
    /// </summary>
    public class ValidatorRuleTests
    {
        /// <summary>
        /// Besides the OLE DB source, Head declares a file connection of usage ExistingFolder, used
        /// by the FileSystemTask case. Table A's column B relates to A.Id with RowLevelSecurity
        /// set; the dimension and tabular cases read that relationship.
        /// </summary>
        private const string Head = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" />
    <FileConnection Name=""Dir"" FilePath=""/tmp"" FileUsageType=""ExistingFolder"" />
  </Connections>
  <Databases><Database Name=""Sales"" ConnectionName=""Src"" /></Databases>
  <Schemas><Schema Name=""dbo"" DatabaseName=""Sales"" /></Schemas>
  <Tables>
    <Table Name=""A"" SchemaName=""Sales.dbo""><Columns><Column Name=""Id"" /><Column Name=""B""><Relationships><Relationship TargetColumnName=""Sales.dbo.A.Id"" RowLevelSecurity=""true"" /></Relationships></Column></Columns></Table>
  </Tables>";

        /// <summary>
        /// {0} is where string.Format places the task markup. No body or task may contain any other
        /// brace, because Format would treat it as a format item and throw.
        /// </summary>
        private const string Package = @"<Packages><Package Name=""P""><Tasks>{0}</Tasks></Package></Packages>";

        /// <summary>
        /// Each row gives the body, the tasks and a substring the one finding must contain. For
        /// example, in the first row, S1 and S2 use ProjectCoreName values that differ only in
        /// letter case (Same, same) and are still reported as conflicting with S1. In another row,
        /// a DeleteFile operation pointed at the folder connection Dir needs a file.
        /// </summary>
        [Theory]
        [InlineData(@"<ScriptProjects><ScriptTaskProject Name=""Stp"" /></ScriptProjects>" + Package, @"<Script Name=""S1"" ProjectCoreName=""Same"" MaterializedScriptProjectName=""Stp"" /><Script Name=""S2"" ProjectCoreName=""same"" MaterializedScriptProjectName=""Stp"" /><Script Name=""S3"" MaterializedScriptProjectName=""Stp"" />", "conflicts with Script Task or Transformation S1")]
        [InlineData(Package, @"<ForEachItemLoop Name=""Items""><Rows><ForEachItemLoopRow><Columns><ForEachItemLoopColumn DataType=""Char"" Value=""a"" /></Columns></ForEachItemLoopRow></Rows></ForEachItemLoop>", "Data Type Char is not supported by the ForEachItem container.")]
        [InlineData(Package, @"<FileSystemTask Name=""Drop"" Operation=""DeleteFile""><Destination><FileInput FileConnectionName=""Dir"" /></Destination></FileSystemTask>", "requires a file instead of a directory")]
        [InlineData(Package, @"<Dataflow Name=""Flow""><Transformations><Lookup /></Transformations></Dataflow>", "Lookup requires either")]
        [InlineData(Package, @"<Dataflow Name=""Flow""><Transformations><SlowlyChangingDimension Name=""Scd""><Columns><Column SourceColumn=""Id"" MappingType=""Historical"" /></Columns></SlowlyChangingDimension></Transformations></Dataflow>", "requires the CurrentRowWhere property")]
        [InlineData(@"<Dimensions><Dimension Name=""D""><Attributes><Attribute Name=""Key"" AttributeUsage=""Key""><KeyColumns><KeyColumn ColumnName=""Sales.dbo.A.Id"" /></KeyColumns></Attribute><Attribute Name=""City""><KeyColumns><KeyColumn ColumnName=""Sales.dbo.A.B"" /></KeyColumns></Attribute></Attributes></Dimension></Dimensions><Cubes><Cube Name=""C""><CubeDimensions><CubeDimension Name=""Cd"" DimensionName=""D"" /></CubeDimensions></Cube></Cubes>{0}", "", "Attribute City in dimension D must be related to the key attribute.")]
        [InlineData(@"<Facts><MeasureGroup Name=""F""><Measures><Measure Name=""Total"" AggregateFunction=""Sum"" /></Measures></MeasureGroup></Facts><Cubes><Cube Name=""C""><CubeMeasureGroups><MeasureGroup Name=""Mg"" FactName=""F"" /></CubeMeasureGroups></Cube></Cubes>{0}", "", "Measure 'Total' is using an aggregation function that requires")]
        [InlineData(@"<MetadataModels><MetadataModel Name=""M""><Properties><MetadataModelProperty Name=""Name"" /></Properties></MetadataModel></MetadataModels>{0}", "", "The metadata model M has a property called 'Name'.")]
        [InlineData(@"<TabularModels><TabularModel Name=""T""><Tables><Table TabularTableName=""Sales.dbo.A"" /></Tables></TabularModel></TabularModels>{0}", "", "cannot have RowLevelSecurity enabled")]
        public void ReportsTheRuleOfTheNode(string body, string tasks, string expected)
        {
            // Info findings are excluded by the predicate; exactly one finding of any higher
            // severity must remain.
            ValidationItem item = Assert.Single(Validate(Head + string.Format(body, tasks) + "</Biml>").ValidationItems, i => i.Severity != Severity.Info);
            Assert.Contains(expected, item.Message);
        }

        /// <summary>
        /// The query's placeholders are counted one by one: two parameters match it, a third is
        /// reported.
        /// </summary>
        [Theory]
        [InlineData(2, null)]
        [InlineData(3, "The Execute SQL task query has 2 parameters but the Execute SQL task has 3 parameters.")]
        public void CountsEachPlaceholderOfTheExecuteSqlQuery(int parameterCount, string expected)
        {
            // Builds parameterCount Parameter elements named 0, 1, 2, and so on, all bound to the
            // same variable. For example, a count of 3 gives three elements.
            string parameters = string.Concat(Enumerable.Range(0, parameterCount).Select(i => string.Format(@"<Parameter Name=""{0}"" VariableName=""User.V"" />", i)));
            // The query has two ? placeholders, so 2 parameters match. With 3, the message reads
            // "has 2 parameters but … has 3 parameters".
            string task = @"<ExecuteSQL Name=""Insert"" ConnectionName=""Src""><DirectInput>INSERT INTO dbo.A (Id, B) VALUES (?, ?)</DirectInput><Parameters>" + parameters + "</Parameters></ExecuteSQL>";

            string[] messages = Validate(Head + string.Format(Package, task) + "</Biml>").ValidationItems.Where(i => i.Severity != Severity.Info).Select(i => i.Message).ToArray();
            // A null expectation means no non-informational message at all, so it is compared with
            // an empty array.
            Assert.Equal(expected == null ? new string[0] : new[] { expected }, messages);
        }

        /// <summary>
        /// Same pipeline as BimlValidatorTests.Validate: resolving must follow the full parse, and
        /// the unresolved references are reported into the same context the validator phase then
        /// fills.
        /// </summary>
        private static ValidationReporter Validate(string biml)
        {
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = biml, FilePath = "PLACEHOLDER" };
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            unboundReferences.ResolveAll(rootNode.SymbolTable);

            var runnableContext = new RunnableContext(new ValidationReporter());
            UnboundReferencesValidator.Validate(runnableContext.ValidationReporter, unboundReferences);
            var ir = new AstIR(new XmlIR(runnableContext, null), typeof(AstNode), typeof(AstRootNode), runnableContext, new string[0], new string[0]) { RootItem = rootNode };
            new BimlValidatorPhase("Validate", runnableContext).Execute(ir);
            return runnableContext.ValidationReporter;
        }
    }
}
