/*
 * Compiles Biml documents into SSIS 2012 or 2008 packages with SsisEmission, then inspects the
 * written .dtsx XML to see how each data flow component is translated. Column metadata for source
 * and target tables is registered in SourceColumnCatalog before each emission. Each test emits
 * into a new random temp folder and loads the single package found there, while errors are read
 * from a ValidationReporter.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Stubs.SourceMetadata;
using Xunit;

namespace Ixvatro.Tests.SsisEmitter
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which matters because each test
    /// registers tables in the class-level SourceColumnCatalog.
    /// </summary>
    [Collection("SsisEmitter")]
    public class ComponentTranslatorTests
    {
        /// <summary>
        /// Orders holds repeated Order elements, each with an int Id and a string Name. It is
        /// written to disk as data.xsd and read by the XML source, whose Order output should get
        /// these two columns.
        /// </summary>
        private const string Schema = @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""Orders""><xs:complexType><xs:sequence>
    <xs:element name=""Order"" maxOccurs=""unbounded""><xs:complexType><xs:sequence>
      <xs:element name=""Id"" type=""xs:int"" /><xs:element name=""Name"" type=""xs:string"" />
    </xs:sequence></xs:complexType></xs:element>
  </xs:sequence></xs:complexType></xs:element>
</xs:schema>";

        /// <summary>
        /// FOLDER is replaced by the temp folder before emission, so the file connections point at
        /// the written schema and at the cache file c.caw. The OLE DB source and fuzzy lookup use
        /// dbo.Customer, the ODBC and ADO.NET destinations write dbo.Target, and the script
        /// destination takes its Input0 buffer from DestProject.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
    <OdbcConnection Name=""Od"" ConnectionString=""Driver={SQL Server};Server=localhost;Database=Sales;"" />
    <AdoNetConnection Name=""Ado"" Provider=""System.Data.SqlClient.SqlConnection, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" ConnectionString=""Data Source=localhost;Initial Catalog=Sales;Integrated Security=True;"" />
    <FileConnection Name=""Xsd"" FilePath=""FOLDER/data.xsd"" />
    <FileConnection Name=""CacheFile"" FilePath=""FOLDER/c.caw"" />
    <CacheConnection Name=""Cc"" RawFileFormatName=""CacheFmt"" PersistFileConnectionName=""CacheFile"" />
  </Connections>
  <FileFormats>
    <RawFileFormat Name=""CacheFmt""><Columns><CacheColumn Name=""Id"" DataType=""Int32"" IndexPosition=""1"" /></Columns></RawFileFormat>
  </FileFormats>
  <ScriptProjects>
    <ScriptComponentProject Name=""DestProject"">
      <InputBuffer Name=""Input0""><Columns><Column Name=""Id"" DataType=""Int32"" /></Columns></InputBuffer>
      <Files><File Path=""main.cs"">public class ScriptMain : UserComponent { }</File></Files>
    </ScriptComponentProject>
  </ScriptProjects>
  <Packages>
    <Package Name=""Load"" ConstraintMode=""Linear"">
      <Connections>
        <Connection ConnectionName=""Src"" /><Connection ConnectionName=""Od"" /><Connection ConnectionName=""Xsd"" /><Connection ConnectionName=""Cc"" /><Connection ConnectionName=""CacheFile"" /><Connection ConnectionName=""Ado"" />
      </Connections>
      <Tasks>
        <Dataflow Name=""Flow"">
          <Transformations>
            <XmlSource Name=""ReadXml"">
              <FileInput FileConnectionName=""Xsd"" />
              <XmlSchemaDefinition><FileInput FileConnectionName=""Xsd"" /></XmlSchemaDefinition>
              <OutputPaths><OutputPath Name=""Order"" /></OutputPaths>
            </XmlSource>
            <OdbcDestination Name=""WriteOdbc"" ConnectionName=""Od""><InputPath OutputPathName=""ReadXml.Order"" /><UnmanagedTableResource Table=""dbo.Target"" /></OdbcDestination>
            <OleDbSource Name=""Read"" ConnectionName=""Src""><DirectInput>SELECT Id, Name FROM dbo.Customer</DirectInput></OleDbSource>
            <BalancedDataDistributor Name=""Spread""><OutputPaths><OutputPath Name=""Output1"" /><OutputPath Name=""Output2"" /></OutputPaths></BalancedDataDistributor>
            <FuzzyGrouping Name=""Group"" ConnectionName=""Src""><InputPath OutputPathName=""Spread.Output1"" /><Columns><FuzzyGroupingColumnMapping SourceColumn=""Id"" MatchType=""ExactMatch"" /><FuzzyGroupingColumnMapping SourceColumn=""Name"" /></Columns></FuzzyGrouping>
            <FuzzyLookup Name=""Match"" ConnectionName=""Src"" AutoPassThroughInputColumns=""true"">
              <UnmanagedTableResource Table=""dbo.Customer"" />
              <Inputs><FuzzyLookupColumnMapping SourceColumn=""Name"" PassThrough=""true"" /></Inputs>
            </FuzzyLookup>
            <CacheTransform Name=""Keep"" ConnectionName=""Cc"" />
            <AdoNetDestination Name=""WriteAdo"" ConnectionName=""Ado""><InputPath OutputPathName=""Spread.Output2"" /><UnmanagedTableResource Table=""dbo.Target"" /></AdoNetDestination>
            <CustomComponentSource Name=""Make"" ComponentTypeName=""My.Source, My"">
              <OutputPaths><OutputPath Name=""Output""><OutputColumns><DataflowOutputColumn Name=""Id"" DataType=""Int32"" /></OutputColumns></OutputPath></OutputPaths>
            </CustomComponentSource>
            <CustomComponent Name=""Pass"" ComponentTypeName=""My.Pass, My"">
              <InputPaths><InputPath Name=""In"" Identifier=""In"" OutputPathName=""Make.Output""><InputColumns><ComponentInputColumn SourceColumn=""Id"" /></InputColumns></InputPath></InputPaths>
              <OutputPaths><OutputPath Name=""Output"" SynchronousInput=""In"" /></OutputPaths>
            </CustomComponent>
            <ScriptComponentDestination Name=""Sink"" ProjectCoreName=""SC_Sink"" MaterializedScriptProjectName=""DestProject"" />
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Compiles one data flow of many component kinds and checks that what each one's Biml gives
        /// lands in the package (XML source outputs, the ODBC destination's error output, fuzzy
        /// defaults and match types, cache files, custom and script inputs, the ADO.NET
        /// destination's unmanaged table).
        /// </summary>
        [Fact]
        public void EmitsEachComponentWithTheValuesItsBimlGives()
        {
            // Each emission gets a fresh random folder, which also holds the schema file read by
            // the XML source.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "data.xsd"), Schema);
            // dbo.Customer supplies the source query's columns and the fuzzy lookup's reference
            // table; dbo.Target supplies the external columns of both destinations.
            SourceColumnCatalog.AddTable("dbo.Customer", new[]
            {
                new SourceColumn { Name = "Id", DbType = DbType.Int32 },
                new SourceColumn { Name = "Name", DbType = DbType.String, Length = 50 },
            });
            SourceColumnCatalog.AddTable("dbo.Target", new[] { new SourceColumn { Name = "Id", DbType = DbType.Int32 } });

            var reporter = new ValidationReporter();
            SsisEmission.Emit(Document.Replace("FOLDER", folder), SsisVersion.Ssis2012, folder, reporter);

            Assert.False(reporter.HasErrors);
            XDocument package = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single());
            // Finds a package component by its name attribute, and throws unless exactly one
            // component matches.
            XElement Component(string name) => package.Descendants("component").Single(c => (string)c.Attribute("name") == name);
            // Lists the column names under an element, reading cachedName for inputColumn elements
            // and name for every other kind.
            string[] Columns(XElement parent, string kind) => parent.Descendants(kind).Select(c => (string)c.Attribute(kind == "inputColumn" ? "cachedName" : "name")).ToArray();

            // The XML source's Order output takes Id and Name from the schema, in schema order.
            Assert.Equal(new[] { "Id", "Name" }, Columns(Component("ReadXml").Descendants("output").Single(o => (string)o.Attribute("name") == "Order"), "outputColumn"));
            // The ODBC destination gets an output named Error even though its Biml declares none.
            Assert.Contains(Component("WriteOdbc").Descendants("output"), o => (string)o.Attribute("name") == "Error");
            // The fuzzy grouping's input columns are Id and Name, in the order of its mappings.
            Assert.Equal(new[] { "Id", "Name" }, Columns(Component("Group").Element("inputs"), "inputColumn"));
            // Besides passing its inputs through, the grouping adds the _key_in key column and a
            // Name_clean column.
            Assert.Contains("_key_in", Columns(Component("Group"), "outputColumn"));
            Assert.Contains("Name_clean", Columns(Component("Group"), "outputColumn"));
            string GroupProperty(string column, string name) => Component("Group").Descendants("inputColumn").Single(c => (string)c.Attribute("cachedName") == column)
                .Descendants("property").Single(p => (string)p.Attribute("name") == name).Value;
            // Id, marked ExactMatch, gets ExactFuzzy 1 and LeadingTrailingNumeralsSignificant 0.
            // Name, which gives no MatchType, gets ExactFuzzy 2.
            Assert.Equal(new[] { "1", "0", "2" }, new[] { GroupProperty("Id", "ExactFuzzy"), GroupProperty("Id", "LeadingTrailingNumeralsSignificant"), GroupProperty("Name", "ExactFuzzy") });
            // The ADO.NET destination's external metadata comes from the registered dbo.Target,
            // which has only Id.
            Assert.Equal(new[] { "Id" }, Columns(Component("WriteAdo"), "externalMetadataColumn"));
            // The fuzzy lookup gets a non-empty Delimiters property even though its Biml sets
            // none.
            Assert.NotEmpty(Component("Match").Descendants("property").Single(p => (string)p.Attribute("name") == "Delimiters").Value);
            // The cache connection Cc is found by its DTS ObjectName. Its UseFile element carries
            // the full path of c.caw, taken from the file connection it persists to.
            Assert.Equal(Path.Combine(folder, "c.caw"), (string)package.Descendants().Single(e => (string)e.Attribute(XName.Get("ObjectName", "www.microsoft.com/SqlServer/Dts")) == "Cc")
                .Descendants().Single(e => e.Attribute(XName.Get("UseFile", "www.microsoft.com/SqlServer/Dts")) != null).Attribute(XName.Get("ConnectionString", "www.microsoft.com/SqlServer/Dts")));
            string[] ends = package.Descendants("path").Select(p => (string)p.Attribute("endId")).ToArray();
            // Every path must end at a resolved ref id rather than 0. The script destination's
            // input is addressed by the Input0 buffer name from its project.
            Assert.DoesNotContain("0", ends);
            Assert.Contains(@"Package\Flow\Sink.Inputs[Input0]", ends);
        }

        /// <summary>
        /// A single package with an OLE DB source reading dbo.Customer. COMPONENTS is replaced by
        /// each test's components, which come after the source.
        /// </summary>
        private const string MappingDocument = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
  </Connections>
  <Packages>
    <Package Name=""Map"">
      <Connections><Connection ConnectionName=""Src"" /></Connections>
      <Tasks>
        <Dataflow Name=""Flow"">
          <Transformations>
            <OleDbSource Name=""Read"" ConnectionName=""Src""><DirectInput>SELECT Id, Name FROM dbo.Customer</DirectInput></OleDbSource>
            COMPONENTS
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// An OLE DB destination writing dbo.Customer with no InputPath, so it follows the
        /// component before it.
        /// </summary>
        private const string Destination = @"<OleDbDestination Name=""Write"" ConnectionName=""Src""><UnmanagedTableResource Table=""dbo.Customer"" /></OleDbDestination>";

        /// <summary>
        /// Registers dbo.Customer, splices in the components, and inserts connectionAttributes
        /// right after the Src connection's name attribute, then emits for SSIS 2012. The reporter
        /// is returned so callers can check errors, and the package lands in folder.
        /// </summary>
        private static ValidationReporter EmitMapping(string components, string folder, string connectionAttributes = "")
        {
            SourceColumnCatalog.AddTable("dbo.Customer", new[]
            {
                new SourceColumn { Name = "Id", DbType = DbType.Int32 },
                new SourceColumn { Name = "Name", DbType = DbType.String, Length = 50 },
            });
            var reporter = new ValidationReporter();
            SsisEmission.Emit(MappingDocument.Replace("COMPONENTS", components).Replace(@"<OleDbConnection Name=""Src""", @"<OleDbConnection Name=""Src""" + connectionAttributes), SsisVersion.Ssis2012, folder, reporter);
            return reporter;
        }

        /// <summary>
        /// The OLE DB destination's error output is synchronous with its input, so redirected rows
        /// keep the input's columns.
        /// </summary>
        [Fact]
        public void WritesTheOleDbDestinationErrorOutputSynchronousWithItsInput()
        {
            // The destination takes the source's output implicitly. Its one output, the error
            // output, must name the input's refId as its synchronous input.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Assert.False(EmitMapping(Destination, folder).HasErrors);

            XElement write = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants("component").Single(c => (string)c.Attribute("name") == "Write");
            Assert.Equal((string)write.Descendants("input").Single().Attribute("refId"), (string)write.Descendants("output").Single().Attribute("synchronousInputId"));
        }

        /// <summary>
        /// A component refers to a package connection by its ref id, and to a project connection by
        /// its DTSID marked external.
        /// </summary>
        [Theory]
        [InlineData("", "Package.ConnectionManagers[Src]", "Package.ConnectionManagers[Src]")]
        [InlineData(@" CreateInProject=""true""", "}:external", "Project.ConnectionManagers[Src]")]
        public void RefersToPackageAndProjectConnectionsTheWaySsisDoes(string connectionAttributes, string connectionManagerId, string connectionManagerRefId)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // No components are added, so the package's only connection element belongs to the OLE
            // DB source.
            Assert.False(EmitMapping(string.Empty, folder, connectionAttributes).HasErrors);

            XElement connection = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants("connection").Single();
            // Without CreateInProject the id and ref id are both the package's connection manager
            // path. With it, the id ends with a DTSID's closing brace followed by :external, and
            // the ref id points into the project's connection managers.
            Assert.EndsWith(connectionManagerId, (string)connection.Attribute("connectionManagerID"));
            Assert.Equal(connectionManagerRefId, (string)connection.Attribute("connectionManagerRefId"));
        }

        /// <summary>
        /// An Unpivot mapping whose source column is not on the input, and two upstream columns of
        /// one name that meet one external column, are errors.
        /// </summary>
        [Theory]
        [InlineData(@"<Unpivot Name=""Flip"" PivotKeyValueColumnName=""Key"" PivotKeyValueColumnDataType=""String"" PivotKeyValueColumnLength=""10""><Columns><UnpivotColumn SourceColumn=""Nope"" TargetColumn=""Value"" PivotKeyValue=""N"" /></Columns></Unpivot>", "Could not find source column 'Nope'")]
        [InlineData(@"<DerivedColumns Name=""Again""><Columns><Column Name=""Name"" DataType=""String"" Length=""50"">""x""</Column></Columns></DerivedColumns>" + Destination, "External column 'Name'")]
        public void ReportsMappingsThatMissOrRepeatAColumn(string components, string error)
        {
            // In the first case the Unpivot maps a column absent from its input. In the second, a
            // derived Name column is added beside the source's own Name, and both reach the
            // destination's external Name column.
            ValidationReporter reporter = EmitMapping(components, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            Assert.Contains(reporter.Errors, item => item.Message.Contains(error));
        }

        /// <summary>
        /// The OLE DB source's output gets the columns the source database describes for its query,
        /// each with its SSIS data type.
        /// </summary>
        [Theory]
        [InlineData("SELECT Id FROM dbo.Customer", "Id:i4")]
        public void GivesAnOleDbSourceTheColumnsItsQueryReturns(string query, string columns)
        {
            // Registers three columns so the test shows that the output keeps only the queried
            // ones: for SELECT Id that is Id, with type i4 derived from DbType.Int32.
            SourceColumnCatalog.AddTable("dbo.Customer", new[]
            {
                new SourceColumn { Name = "Id", DbType = DbType.Int32 },
                new SourceColumn { Name = "Name", DbType = DbType.String, Length = 50 },
                new SourceColumn { Name = "Email", DbType = DbType.String, Length = 100 },
            });
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SsisEmission.Emit(@"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections><OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" /></Connections>
  <Packages><Package Name=""Read""><Connections><Connection ConnectionName=""Src"" /></Connections><Tasks><Dataflow Name=""Flow""><Transformations>
    <OleDbSource Name=""Query"" ConnectionName=""Src""><DirectInput>" + query + @"</DirectInput></OleDbSource>
  </Transformations></Dataflow></Tasks></Package></Packages>
</Biml>", SsisVersion.Ssis2012, folder, new ValidationReporter());

            XDocument package = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single());
            // The output not flagged as an error output is the source's data output.
            XElement output = package.Descendants("output").Single(o => (string)o.Attribute("isErrorOut") != "true");
            // Columns are joined as name:type in output order, for example Id:i4.
            Assert.Equal(columns, string.Join(",", output.Descendants("outputColumn").Select(c => (string)c.Attribute("name") + ":" + (string)c.Attribute("dataType"))));
        }

        /// <summary>
        /// A component without an InputPath follows the previous component's default output
        /// whatever its name (a script source's "Output 0"); with no previous component its input
        /// is reported as unassigned.
        /// </summary>
        [Fact]
        public void TakesTheImplicitInputFromThePreviousDefaultOutputOrReportsNone()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var reporter = new ValidationReporter();
            // The Follows flow has a script source whose default output is named Output 0, while
            // the Alone flow has only a derived column component with nothing before it.
            SsisEmission.Emit(@"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <ScriptProjects>
    <ScriptComponentProject Name=""SourceProject"">
      <OutputBuffers><OutputBuffer Name=""Output 0""><Columns><Column Name=""Id"" DataType=""Int32"" /></Columns></OutputBuffer></OutputBuffers>
      <Files><File Path=""main.cs"">public class ScriptMain : UserComponent { }</File></Files>
    </ScriptComponentProject>
  </ScriptProjects>
  <Packages>
    <Package Name=""Implicit"">
      <Tasks>
        <Dataflow Name=""Follows""><Transformations>
          <ScriptComponentSource Name=""Make"" ProjectCoreName=""SC_Make"" MaterializedScriptProjectName=""SourceProject"" />
          <DerivedColumns Name=""Add""><Columns><Column Name=""Two"" DataType=""Int32"">[Id] * 2</Column></Columns></DerivedColumns>
        </Transformations></Dataflow>
        <Dataflow Name=""Alone""><Transformations>
          <DerivedColumns Name=""Add""><Columns><Column Name=""Two"" DataType=""Int32"">2</Column></Columns></DerivedColumns>
        </Transformations></Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>", SsisVersion.Ssis2012, folder, reporter);

            // There is exactly one error, for Add in Alone, so the Add in Follows is wired without
            // complaint.
            Assert.Equal(new[] { "Component Add of type AstDerivedColumnsNode in Dataflow Alone does not have all inputs assigned." }, reporter.Errors.Select(e => e.Message));
            // Only Follows produces a path, running from Make's Output 0 to Add's input, which is
            // named Input.
            XElement path = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants("path").Single();
            Assert.Equal(@"Package\Follows\Make.Outputs[Output 0]", (string)path.Attribute("startId"));
            Assert.Equal(@"Package\Follows\Add.Inputs[Input]", (string)path.Attribute("endId"));
        }

        /// <summary>
        /// The balanced data distributor is written with the class id and contact information of
        /// each version.
        /// </summary>
        [Theory]
        [InlineData(SsisVersion.Ssis2008, "DTSTransform.BalancedDataDistributor.2")]
        [InlineData(SsisVersion.Ssis2012, "Microsoft.BalancedDataDistributor")]
        public void WritesTheBalancedDataDistributorClassIdOfEachVersion(SsisVersion version, string classId)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The same one-output distributor is emitted for whichever version the case gives.
            SsisEmission.Emit(MappingDocument.Replace("COMPONENTS", @"<BalancedDataDistributor Name=""Spread""><OutputPaths><OutputPath Name=""Output1"" /></OutputPaths></BalancedDataDistributor>"), version, folder, new ValidationReporter());

            XElement spread = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants("component").Single(c => (string)c.Attribute("name") == "Spread");
            Assert.Equal(classId, (string)spread.Attribute("componentClassID"));
            // The class id differs by version, while the contact information begins the same way
            // in both.
            Assert.StartsWith("Balanced Data Distributor;Microsoft Corporation;", (string)spread.Attribute("contactInfo"));
        }
    }
}
