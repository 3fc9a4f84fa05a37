/*
 * Parses one inline Biml document holding a database and three tables, resolves its references,
 * then checks fragments of the SQL that the table and database script methods return. Parse builds
 * a new root on every call, and the scripts are read only after ResolveAll has bound the names the
 * document uses.
 */
using Ixvatro.Biml.Extensions.SchemaManagement;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Xunit;

namespace Ixvatro.Tests.BimlExtensions
{
    /// <summary>
    /// The scripts the table extensions give for a parsed Biml document, as a BimlScript reads
    /// them from RootNode.
    /// </summary>
    public class TableExtensionTests
    {
        /// <summary>
        /// Rid sets no DataType and the first case expects it as int; Region has identity seed 5
        /// and increment 10, Sale references Region through a single-column and a multiple-column
        /// reference, RegionView is an indexed view, and FG2 is the default filegroup of Stage.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Databases>
    <Database Name=""Stage"">
      <FileGroups>
        <FileGroup Name=""PRIMARY""><Files><File Name=""S1"" FilePath=""/s1.mdf"" /></Files></FileGroup>
        <FileGroup Name=""FG2"" IsDefault=""true""><Files><File Name=""S2"" FilePath=""/s2.ndf"" /></Files></FileGroup>
        <FileGroup Name=""LOG""><Files><File Name=""SL"" FilePath=""/s.ldf"" /></Files></FileGroup>
      </FileGroups>
      <PartitionFunctions>
        <PartitionFunction Name=""pfYear"" DataType=""Int32""><BoundaryValues><BoundaryValue>2020</BoundaryValue></BoundaryValues></PartitionFunction>
      </PartitionFunctions>
      <PartitionSchemes>
        <PartitionScheme Name=""psYear"" PartitionFunctionName=""pfYear""><Filegroups><FileGroup>FG2</FileGroup><FileGroup>FG2</FileGroup></Filegroups></PartitionScheme>
      </PartitionSchemes>
    </Database>
  </Databases>
  <Schemas>
    <Schema Name=""dbo"" DatabaseName=""Stage"" />
  </Schemas>
  <Tables>
    <Table Name=""Region"" SchemaName=""Stage.dbo"">
      <Columns>
        <Column Name=""Rid"" />
        <Column Name=""Country"" DataType=""StringFixedLength"" Length=""2"" />
      </Columns>
      <Keys>
        <Identity Name=""PK_Region"" Seed=""5"" Increment=""10""><Columns><Column ColumnName=""Rid"" /></Columns></Identity>
        <UniqueKey Name=""UK_Region""><Columns><Column ColumnName=""Country"" /></Columns></UniqueKey>
      </Keys>
    </Table>
    <Table Name=""Sale"" SchemaName=""Stage.dbo"">
      <Columns>
        <TableReference Name=""RegionId"" TableName=""Stage.dbo.Region"" />
        <MultipleColumnTableReference Name=""Country"" ForeignColumnName=""Stage.dbo.Region.Country"" MultipleColumnTableReferenceGroupName=""RG"" />
        <Column Name=""At"" DataType=""Time"" Scale=""0"" />
        <Column Name=""SaleId"" IdentitySeed=""10"" IdentityIncrement=""5"" />
      </Columns>
      <Keys><PrimaryKey Name=""PK_Sale""><Columns><Column ColumnName=""SaleId"" /></Columns></PrimaryKey></Keys>
    </Table>
    <Table Name=""RegionView"" SchemaName=""Stage.dbo"">
      <View ViewType=""Indexed""><SelectSql>SELECT Rid FROM dbo.Region</SelectSql></View>
      <Columns><Column Name=""Rid"" /></Columns>
      <Indexes><Index Name=""IX_RV"" Clustered=""true""><Columns><Column ColumnName=""Rid"" /></Columns></Index></Indexes>
    </Table>
  </Tables>
</Biml>";

        private static AstRootNode Parse()
        {
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            // The document text is supplied through StaticText rather than a file on disk.
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = Document, FilePath = "PLACEHOLDER" };
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            // ResolveAll binds the names recorded as unbound during parsing, such as TableName,
            // ColumnName and PartitionFunctionName, against the root's symbol table before any
            // script is read.
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            return rootNode;
        }

        [Theory]
        [InlineData("Region", "[Rid] int IDENTITY(5,10) NOT NULL")]
        [InlineData("Sale", "FOREIGN KEY ([RegionId]) REFERENCES [dbo].[Region] ([Rid])")]
        [InlineData("RegionView", "INDEX [IX_RV] ON [dbo].[RegionView]")]
        [InlineData("Stage", "DEFAULT;\nCREATE PARTITION FUNCTION")]
        public void ScriptsCarryTheModelledKeysTypesAndNames(string nodeName, string expected)
        {
            AstRootNode root = Parse();

            // Table cases join the table SQL and the insert SQL into one string, so a fragment
            // from either part satisfies the check.
            string script = nodeName == "Stage"
                ? root.Databases[nodeName].GetDropAndCreateDdl()
                : root.Tables[nodeName].GetTableSql() + root.Tables[nodeName].GetInsertSql();

            // Line endings are normalised to \n so the multi-line Stage expectation matches on any
            // platform.
            Assert.Contains(expected, script.Replace("\r\n", "\n"));
        }
    }
}
