/*
 * Each test parses one fixed Biml document into a fresh root, binds the references the parse
 * collected, and then checks one thing about the bound tree: that the links land on the right
 * nodes, that a bad name is reported, that emitted Biml parses back to the same tree, that the
 * tree emits JSON, that a duplicated dataflow is rewired to its copies, or that a missing required
 * attribute is reported. Every test goes through Parse, so binding always runs after the whole
 * document has been read.
 */
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using Xunit;

namespace Ixvatro.Tests.Biml
{
    public class BimlLanguageTests
    {
        /// <summary>
        /// Several tests look nodes up by position, so the order of elements here matters: Src is
        /// Connections[0] and Out is Connections[1], Order is Tables[1] with its table reference as
        /// Columns[1], and Truncate is Tasks[0] ahead of the dataflow Copy. Out names OutFormat,
        /// which is declared later in the document, so resolving that name needs the binding pass
        /// rather than the parse.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" />
    <FlatFileConnection Name=""Out"" FilePath=""out.csv"" FileFormatName=""OutFormat"" />
  </Connections>
  <FileFormats>
    <FlatFileFormat Name=""OutFormat"" ColumnNamesInFirstDataRow=""true"">
      <Columns>
        <Column Name=""Id"" DataType=""Int32"" Delimiter=""Comma"" />
        <Column Name=""Name"" Length=""50"" Delimiter=""CRLF"" />
      </Columns>
    </FlatFileFormat>
  </FileFormats>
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
        <Column Name=""Name"" DataType=""String"" Length=""50"" IsNullable=""true"" />
      </Columns>
      <Keys>
        <PrimaryKey Name=""PK_Customer"" Clustered=""true"">
          <Columns>
            <Column ColumnName=""Id"" />
          </Columns>
        </PrimaryKey>
      </Keys>
    </Table>
    <Table Name=""Order"" SchemaName=""Sales.dbo"">
      <Columns>
        <Column Name=""OrderId"" />
        <TableReference Name=""CustomerId"" TableName=""Sales.dbo.Customer"" />
      </Columns>
      <Keys>
        <UniqueKey Name=""UK_Order"">
          <Columns>
            <Column ColumnName=""OrderId"" />
          </Columns>
        </UniqueKey>
      </Keys>
    </Table>
  </Tables>
  <Packages>
    <Package Name=""Load"" ProtectionLevel=""DontSaveSensitive"">
      <Variables>
        <Variable Name=""RowCount"" DataType=""Int32"">0</Variable>
      </Variables>
      <Tasks>
        <ExecuteSQL Name=""Truncate"" ConnectionName=""Src"">
          <DirectInput>TRUNCATE TABLE dbo.Staging</DirectInput>
        </ExecuteSQL>
        <Dataflow Name=""Copy"">
          <PrecedenceConstraints>
            <Inputs>
              <Input OutputPathName=""Truncate.Output"" />
            </Inputs>
          </PrecedenceConstraints>
          <Transformations>
            <OleDbSource Name=""Read"" ConnectionName=""Src"">
              <DirectInput>SELECT Id, Name FROM dbo.Customer</DirectInput>
            </OleDbSource>
            <CharacterMap Name=""Upper"">
              <InputPath OutputPathName=""Read.Output"" />
              <Columns>
                <Column SourceColumn=""Name""><MappingOptions><MappingOption>Uppercase</MappingOption></MappingOptions></Column>
              </Columns>
            </CharacterMap>
            <FlatFileDestination Name=""Write"" ConnectionName=""Out"">
              <InputPath OutputPathName=""Upper.Output"" />
            </FlatFileDestination>
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Parses and binds the way the compiler does: the document is read into a fresh root,
        /// then the pending references are resolved against the root's symbol table.
        /// </summary>
        private static AstRootNode Parse(string biml, UnboundReferences unboundReferences)
        {
            // The root gets no parent, and every parsed node hangs off this root.
            var rootNode = new AstRootNode(null);
            // The Biml namespace picks the elements to read, and the root type sets the node type
            // that the top-level Biml element maps to.
            var languageSettings = new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode));
            // The markup is passed as text, so the test needs no file on disk.
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = biml };
            bimlFile.FilePath = "PLACEHOLDER";
            // The parse fills the root and its symbol table. A name that points to a node, such as
            // ConnectionName or OutputPathName, is queued in unboundReferences instead of being
            // looked up at once.
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, languageSettings);
            // This must run after the whole parse, because a name can point to a node declared
            // further down, like Out's FileFormatName.
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            return rootNode;
        }

        [Fact]
        public void ParsesTheDocumentAndBindsEveryReference()
        {
            var unboundReferences = new UnboundReferences();
            AstRootNode root = Parse(Document, unboundReferences);

            // A count of zero means every queued name found its target.
            Assert.Equal(0, unboundReferences.Count);

            var customer = root.Tables.Single(t => t.Name == "Customer");
            // The scoped name joins database, schema and table as Sales.dbo.Customer. The
            // schema-qualified form drops the database and brackets each part as [dbo].[Customer].
            Assert.Equal("Sales.dbo.Customer", customer.ScopedName);
            Assert.Equal("[dbo].[Customer]", customer.SchemaQualifiedName);
            Assert.Equal(System.Data.DbType.String, customer.Columns[1].DataType);
            // The key's ColumnName="Id" binds to the very column object, not to a copy of it.
            Assert.Same(customer.Columns[0], customer.Keys.OfType<AstTablePrimaryKeyNode>().Single().Columns[0].Column);
            // TableName="Sales.dbo.Customer" is looked up by that scoped name, which binds the
            // Order table's reference column to the Customer node.
            Assert.Same(customer, ((AstTableColumnTableReferenceNode)root.Tables[1].Columns[1]).Table);
            Assert.Same(root.Connections[0], root.Databases[0].Connection);

            var package = root.Packages.Single();
            Assert.Equal(ProtectionLevel.DontSaveSensitive, package.ProtectionLevel);
            // The variable's element text "0" is kept as a string, while DataType="Int32" becomes
            // a TypeCode.
            Assert.Equal("0", package.Variables[0].Value);
            Assert.Equal(System.TypeCode.Int32, package.Variables[0].DataType);

            var executeSql = (AstExecuteSqlTaskNode)package.Tasks[0];
            var dataflow = (AstDataflowTaskNode)package.Tasks[1];
            Assert.Same(root.Connections[0], executeSql.Connection);
            // "Truncate.Output" names the output path that the Truncate task owns, so the bound
            // path's ParentItem is that task.
            Assert.Same(executeSql, dataflow.PrecedenceConstraints.Inputs[0].OutputPath.ParentItem);

            var source = (AstOleDbSourceNode)dataflow.Transformations[0];
            var map = (AstCharacterMapNode)dataflow.Transformations[1];
            var destination = (AstFlatFileDestinationNode)dataflow.Transformations[2];
            // A DirectInput element becomes a direct resource node, and its Body holds the query
            // text as written.
            Assert.Equal("SELECT Id, Name FROM dbo.Customer", ((AstDirectResourceNode)source.Query).Body);
            // Each InputPath binds to the same output path object as the step before it: Read to
            // Upper, then Upper to Write.
            Assert.Same(source.OutputPath, map.InputPath.OutputPath);
            Assert.Same(map.OutputPath, destination.DataflowInputs.Single().OutputPath);
            Assert.Same(root.Connections[1], destination.Connection);
            // This follows two references in a row, from Write to Out and then from Out to
            // OutFormat.
            Assert.Same(root.FileFormats[0], destination.Connection.FileFormat);
        }

        [Fact]
        public void ReportsAReferenceToAMissingConnection()
        {
            var unboundReferences = new UnboundReferences();
            // The replaced text includes the task's element name, so only Truncate's connection
            // changes. Read and the database still name Src.
            AstRootNode root = Parse(Document.Replace("<ExecuteSQL Name=\"Truncate\" ConnectionName=\"Src\">", "<ExecuteSQL Name=\"Truncate\" ConnectionName=\"Missing\">"), unboundReferences);

            var validationReporter = new ValidationReporter();
            // The validator turns each reference that is still queued after binding into an error.
            UnboundReferencesValidator.Validate(validationReporter, unboundReferences);

            // Only the one changed name fails, so exactly one error is expected, and it is
            // reported on the Connection property.
            ValidationItem error = Assert.Single(validationReporter.Errors);
            Assert.Equal("Connection", error.PropertyName);
            Assert.Contains("'Missing'", error.Message);
            // When binding fails, the property is left null and no node is put in its place.
            Assert.Null(((AstExecuteSqlTaskNode)root.Packages[0].Tasks[0]).Connection);
        }

        [Fact]
        public void EmittedBimlParsesBackToTheSameTree()
        {
            AstRootNode root = Parse(Document, new UnboundReferences());

            // The emitted text is parsed again with a fresh set of pending references, so the
            // second root shares nothing with the first.
            string biml = root.GetBiml();
            var unboundReferences = new UnboundReferences();
            AstRootNode reparsed = Parse(biml, unboundReferences);

            Assert.Equal(0, unboundReferences.Count);
            // Both checks must hold. The trees must be structurally equal, and emitting the
            // reparsed tree must give back the same text, so a second round trip changes nothing.
            Assert.True(root.StructureEquals(reparsed));
            Assert.Equal(biml, reparsed.GetBiml());
        }

        [Fact]
        public void RootEmitsItsTreeAsJson()
        {
            AstRootNode root = Parse(Document, new UnboundReferences());

            // The JSON that GetJson returns is wrapped in braces here before it is parsed, so it
            // lacks the outer object braces.
            var json = Newtonsoft.Json.Linq.JObject.Parse("{" + root.GetJson(false, true, false, false, false) + "}");

            Assert.Equal("AstRootNode", (string)json["BimlObjectType"]);
            Assert.Equal("Sales.dbo.Customer", (string)json["Tables"][0]["ScopedName"]);
            // A bound reference is written as the scoped name of its target, so the table's Schema
            // appears as "Sales.dbo".
            Assert.Equal("Sales.dbo", (string)json["Tables"][0]["Schema"]);
            Assert.Equal("DontSaveSensitive", (string)json["Packages"][0]["ProtectionLevel"]);
            // Tasks[1] is the dataflow Copy, and its first transformation is Read.
            Assert.Equal("Read", (string)json["Packages"][0]["Tasks"][1]["Transformations"][0]["Name"]);
        }

        [Fact]
        public void DuplicatedDataflowPointsItsPathsAtTheCopies()
        {
            AstRootNode root = Parse(Document, new UnboundReferences());
            var package = root.Packages[0];
            var dataflow = (AstDataflowTaskNode)package.Tasks[1];

            // The copy is given the package as its parent, and the test checks it by reading its
            // own transformations.
            var copy = (AstDataflowTaskNode)dataflow.Duplicate(package);

            var copiedSource = (AstOleDbSourceNode)copy.Transformations[0];
            var copiedMap = (AstCharacterMapNode)copy.Transformations[1];
            Assert.NotSame(dataflow.Transformations[0], copiedSource);
            Assert.Equal("Read", copiedSource.Name);
            // The copied Upper step must read from the copied Read, not from the original Read.
            // This shows that paths inside the duplicated subtree are rewired to the copies.
            Assert.Same(copiedSource.OutputPath, copiedMap.InputPath.OutputPath);
            // A reference that points outside the copied subtree, like the connection, still
            // points at the shared node of the root.
            Assert.Same(root.Connections[0], copiedSource.Connection);
            Assert.Equal("SELECT Id, Name FROM dbo.Customer", ((AstDirectResourceNode)copiedSource.Query).Body);
        }

        [Fact]
        public void ReportsARequiredPropertyThatIsMissing()
        {
            // The leading space is part of the removed text, so the element stays well formed, and
            // only the ConnectionString attribute is lost.
            AstRootNode root = Parse(Document.Replace(" ConnectionString=\"Provider=SQLNCLI11;Server=.;Database=Sales\"", string.Empty), new UnboundReferences());

            var validationReporter = new ValidationReporter();
            // Only the first connection is validated, so errors from other nodes cannot reach the
            // reporter.
            root.Connections[0].Validate(validationReporter);

            ValidationItem error = Assert.Single(validationReporter.Errors);
            Assert.Equal("ConnectionString", error.PropertyName);
            Assert.Equal(ValidationCode.ErrorRequiredPropertyNotSpecified, error.ValidationCode);
        }
    }
}
