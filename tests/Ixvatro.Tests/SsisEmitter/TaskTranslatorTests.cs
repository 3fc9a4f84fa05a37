/*
 * End-to-end tests of the SSIS emitter. Each test gives a Biml document either to
 * SsisEmission.Emit, which writes into a fresh temporary folder, or to SsisEmission.Validate,
 * which reports into a ValidationReporter. Emitted .dtsx packages and .dtproj projects are then
 * read back as XML to check the values the task and connection translators wrote. Document
 * declares one task of many kinds along with the connections they use, so a single emission covers
 * many translators, and another test reuses Document by text replacement. Required is a template
 * whose TASK placeholder takes one task at a time. Every test in the class runs in the SsisEmitter
 * collection, so xUnit does not run it alongside other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml.Platform;
using Xunit;

namespace Ixvatro.Tests.SsisEmitter
{
    [Collection("SsisEmitter")]
    public class TaskTranslatorTests
    {
        /// <summary>
        /// Each connection is declared at the top level and also referenced by the package. State
        /// is the variable the CDC tasks name as Tasks.State, which is the package name followed by
        /// the variable name.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <CustomSsisConnection Name=""Smtp"" CreationName=""SMTP"" ConnectionString=""SmtpServer=localhost;"" />
    <CustomSsisConnection Name=""Mq"" CreationName=""MSMQ"" ConnectionString=""localhost\private$\q"" />
    <AdoNetConnection Name=""Ado"" Provider=""System.Data.SqlClient.SqlConnection, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" ConnectionString=""Data Source=localhost;Initial Catalog=Sales;Integrated Security=True;"" />
    <OleDbConnection Name=""Ole"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
    <SqlServerManagementConnection Name=""Smo"" ConnectionString=""SqlServerName=localhost;UseWindowsAuthentication=True;UserName=;"" />
    <FileConnection Name=""Data"" FilePath=""C:\data\in.xml"" />
  </Connections>
  <Packages>
    <Package Name=""Tasks"" ConstraintMode=""Parallel"">
      <Connections>
        <Connection ConnectionName=""Smtp"" /><Connection ConnectionName=""Mq"" /><Connection ConnectionName=""Ado"" />
        <Connection ConnectionName=""Ole"" /><Connection ConnectionName=""Smo"" /><Connection ConnectionName=""Data"" />
      </Connections>
      <Variables><Variable Name=""State"" DataType=""String"">s</Variable></Variables>
      <Tasks>
        <SendMailTask Name=""Mail"" SmtpConnectionName=""Smtp"" Priority=""High""><DirectInput>Body</DirectInput></SendMailTask>
        <BackupDatabaseTask Name=""Backup"" ConnectionName=""Ado"" DatabaseSelectionMode=""Specific"">
          <Databases><Database>Sales</Database></Databases>
        </BackupDatabaseTask>
        <BulkInsertTask Name=""Bulk"" ConnectionName=""Ole"" DataFileType=""Native"">
          <Source><FileInput FileConnectionName=""Data"" /></Source>
          <Destination><UnmanagedTableResource Table=""[dbo].[Target]"" /></Destination>
        </BulkInsertTask>
        <MessageQueueTask Name=""Send"" MsmqConnectionName=""Mq""><SendMessage><DirectInput>hello</DirectInput></SendMessage></MessageQueueTask>
        <XmlTask Name=""Diff"" OperationType=""Diff""><Source><FileInput FileConnectionName=""Data"" /></Source></XmlTask>
        <XmlTask Name=""Merge"" OperationType=""Merge""><Source><FileInput FileConnectionName=""Data"" /></Source></XmlTask>
        <CheckDatabaseIntegrityTask Name=""Check"" ConnectionName=""Ado"" />
        <ExecuteSqlServerAgentJobTask Name=""Agent"" ConnectionName=""Ado"" AgentJob=""Nightly"" />
        <TransferSqlServerObjectsTask Name=""Objects"" SourceConnectionName=""Smo"" DestinationConnectionName=""Smo"" SourceDatabaseName=""Sales"" DestinationDatabaseName=""Copy"" />
        <TransferDatabaseTask Name=""Db"" SourceConnectionName=""Smo"" DestinationConnectionName=""Smo"" SourceDatabaseName=""Sales"" DestinationDatabaseName=""Copy"" />
        <TransferErrorMessagesTask Name=""Messages"" SourceConnectionName=""Smo"" DestinationConnectionName=""Smo"" IfObjectExists=""Skip"" />
        <CdcControlTask Name=""Cdc"" ConnectionName=""Ado"" ControlOperation=""GetProcessingRange"" StateVariableName=""Tasks.State"" />
        <CdcControlTask Name=""CdcStart"" ConnectionName=""Ado"" ControlOperation=""MarkCdcStart"" CdcStartLsn=""0x2A"" StateVariableName=""Tasks.State"" />
        <ForEachNodeListLoop Name=""Nodes""><Source><FileInput FileConnectionName=""Data"" /></Source></ForEachNodeListLoop>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        [Theory]
        [InlineData(SsisVersion.Ssis2012)]
        [InlineData(SsisVersion.Ssis2016)]
        public void WritesTheTaskDataEachTaskKindIsGiven(SsisVersion version)
        {
            // A random folder under the temp path keeps this emission's output apart, so the
            // single-file search below finds only this package.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SsisEmission.Emit(Document, version, folder, new ValidationReporter());

            // The package must be the only .dtsx file, with subfolders searched as well.
            XDocument package = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single());
            // values collects every attribute with the given local name, in any namespace and on
            // any element, so each check asks whether some task wrote that attribute.
            Func<string, string[]> values = name => package.Descendants().Attributes().Where(a => a.Name.LocalName == name).Select(a => a.Value).ToArray();
            Assert.Contains("High", values("Priority"));
            // False is accepted in any casing.
            Assert.Contains("False", values("UseExpiration"), StringComparer.OrdinalIgnoreCase);
            // DatabaseSelectionMode Specific is written as 4.
            Assert.Contains("4", values("DatabaseSelectionType"));
            // Exactly one SourceConnectionName attribute is written, and it must not be empty.
            Assert.NotEmpty(values("SourceConnectionName").Single());
            Assert.Contains("DTSBulkInsert_DataFileType_Native", values("DataFileType"));
            Assert.Contains("hello", values("StringMessage"));
            // An empty result means no task in the document writes the attribute at all. The same
            // holds for CopySchema and Method below.
            Assert.Empty(values("StringCompareType"));
            Assert.Contains("Diff", values("OperationType"));
            Assert.Contains("Merge", values("OperationType"));
            // The AgentJob name is written as AgentJobID.
            Assert.Contains("Nightly", values("AgentJobID"));
            XNamespace sqlTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";
            // The lookup by TaskName needs exactly one SqlTaskData named Check, and that element
            // must have no TimeOut attribute.
            Assert.Null(package.Descendants(sqlTask + "SqlTaskData").Single(e => (string)e.Attribute(sqlTask + "TaskName") == "Check").Attribute(sqlTask + "TimeOut"));
            Assert.Contains("Sales", values("SourceDatabase"));
            Assert.Contains("Skip", values("IfObjectExists"));
            Assert.Contains("GetProcessingRange", values("TaskOperation"));
            // The CdcStartLsn text is written unchanged as OperationParameter.
            Assert.Contains("0x2A", values("OperationParameter"));
            Assert.Contains("Navigator", values("EnumerationType"));
            Assert.Empty(values("CopySchema"));
            Assert.Empty(values("Method"));
            // Terminators may be absent, but none may be written as an empty string.
            Assert.DoesNotContain(string.Empty, values("FieldTerminator").Concat(values("RowTerminator")));
        }

        /// <summary>
        /// The configuration Cfg is given no target, and the summary below says it must not be
        /// reported as required.
        /// </summary>
        private const string Required = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <AdoNetConnection Name=""Ado"" Provider=""System.Data.SqlClient.SqlConnection, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"" ConnectionString=""Data Source=localhost;Initial Catalog=Sales;Integrated Security=True;"" />
    <SqlServerManagementConnection Name=""Smo"" ConnectionString=""SqlServerName=localhost;UseWindowsAuthentication=True;UserName=;"" />
  </Connections>
  <Packages>
    <Package Name=""P"">
      <PackageConfigurations><PackageConfiguration Name=""Cfg"" /></PackageConfigurations>
      <Tasks>TASK</Tasks>
    </Package>
  </Packages>
</Biml>";

        /// <summary>
        /// Each reference a translator reads without a check is reported as required when left
        /// out; a configuration without a target, which the emitter writes to a file of its name,
        /// is not.
        /// </summary>
        [Theory]
        [InlineData(@"<ForEachFromVariableLoop Name=""Loop"" />", "Variable")]
        [InlineData(@"<CdcControlTask Name=""Cdc"" ConnectionName=""Ado"" />", "StateVariable")]
        [InlineData(@"<SendMailTask Name=""Mail""><DirectInput>Body</DirectInput></SendMailTask>", "SmtpConnection")]
        [InlineData(@"<BackupDatabaseTask Name=""Backup"" />", "Connection")]
        [InlineData(@"<MessageQueueTask Name=""Send"" />", "MsmqConnection")]
        [InlineData(@"<TransferJobsTask Name=""Jobs"" DestinationConnectionName=""Smo"" />", "SourceConnection")]
        [InlineData(@"<Dataflow Name=""Flow""><Transformations><CacheTransform Name=""Keep"" /></Transformations></Dataflow>", "Connection")]
        [InlineData(@"<Container Name=""Empty"" />", null)]
        public void ReportsAsRequiredEachReferenceItsTranslatorReads(string task, string property)
        {
            var reporter = new ValidationReporter();
            // Only validation runs here, and nothing is emitted.
            SsisEmission.Validate(Required.Replace("TASK", task), reporter);

            // Only errors with code ErrorRequiredPropertyNotSpecified count, and their property
            // names are compared in the order they were reported.
            string[] required = reporter.Errors.Where(e => e.ValidationCode == ValidationCode.ErrorRequiredPropertyNotSpecified).Select(e => e.PropertyName).ToArray();
            // A null property means no required error is expected. The empty container case is
            // also what shows that Cfg raises none.
            Assert.Equal(property == null ? new string[0] : new[] { property }, required);
        }

        /// <summary>
        /// Connections given by their own attributes (HDInsight, DQS) render the connection string
        /// their translators write and read; a password in a connection string is left out of its
        /// ConnectionString parameter.
        /// </summary>
        [Fact]
        public void RendersTheConnectionStringOfConnectionsGivenByAttributes()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The package references three connections and has no tasks, so only the project's
            // connection parameters are checked.
            SsisEmission.Emit(@"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <HDInsightConnection Name=""Hdi"" Cluster=""c.azurehdinsight.net"" Username=""admin"" />
    <SqlServerDqsConnection Name=""Dqs"" Server=""dqs01"" />
    <OdbcConnection Name=""Odbc"" ConnectionString=""Driver={SQL Server};Server=s;Uid=u;Pwd=secret;"" />
  </Connections>
  <Packages><Package Name=""P""><Connections><Connection ConnectionName=""Hdi"" /><Connection ConnectionName=""Dqs"" /><Connection ConnectionName=""Odbc"" /></Connections></Package></Packages>
</Biml>", SsisVersion.Ssis2012, folder, new ValidationReporter());

            XNamespace ssis = "www.microsoft.com/SqlServer/SSIS";
            // Connection strings are read from the .dtproj, where each connection's
            // ConnectionString is a parameter named CM.<name>.ConnectionString.
            XDocument project = XDocument.Load(Directory.GetFiles(folder, "*.dtproj", SearchOption.AllDirectories).Single());
            // parameter finds the one Parameter with that name and returns the text of its Value
            // property.
            Func<string, string> parameter = name => project.Descendants(ssis + "Parameter").Single(p => (string)p.Attribute(ssis + "Name") == name)
                .Descendants(ssis + "Property").Single(p => (string)p.Attribute(ssis + "Name") == "Value").Value;
            // The HDInsight string is built from Cluster and then Username, and each part ends in
            // a semicolon.
            Assert.Equal("ClusterDnsName=c.azurehdinsight.net;Username=admin;", parameter("CM.Hdi.ConnectionString"));
            // Given only Server, the DQS string fills in Initial Catalog DQS_MAIN and Integrated
            // Security=True.
            Assert.Equal("Data Source=dqs01;Initial Catalog=DQS_MAIN;Integrated Security=True;", parameter("CM.Dqs.ConnectionString"));
            // The password from the ODBC connection string must not appear in the written
            // parameter value.
            Assert.DoesNotContain("secret", parameter("CM.Odbc.ConnectionString"));
        }

        /// <summary>
        /// There are three ExecuteSQL tasks: Bound has parameter bindings, FromVariable reads its
        /// statement from a variable, and FromFile reads it from a file connection.
        /// </summary>
        private const string ExecuteSqlDocument = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Ole"" ConnectionString=""Provider=SQLNCLI11;Server=localhost;Database=Sales;Integrated Security=SSPI;"" />
    <FileConnection Name=""Script"" FilePath=""C:\sql\load.sql"" />
  </Connections>
  <Packages>
    <Package Name=""Sql"" ConstraintMode=""Parallel"">
      <Connections><Connection ConnectionName=""Ole"" /><Connection ConnectionName=""Script"" /></Connections>
      <Variables>
        <Variable Name=""Id"" DataType=""Int32"">1</Variable>
        <Variable Name=""Result"" DataType=""String"" />
        <Variable Name=""Query"" DataType=""String"">SELECT 1</Variable>
      </Variables>
      <Tasks>
        <ExecuteSQL Name=""Bound"" ConnectionName=""Ole"">
          <DirectInput>EXEC dbo.Load ?, ? OUTPUT</DirectInput>
          <Parameters>
            <Parameter Name=""0"" VariableName=""User.Id"" DataType=""Int32"" />
            <Parameter Name=""1"" VariableName=""User.Result"" Direction=""Output"" DataType=""String"" Length=""50"" />
          </Parameters>
        </ExecuteSQL>
        <ExecuteSQL Name=""FromVariable"" ConnectionName=""Ole""><VariableInput VariableName=""Sql.Query"" /></ExecuteSQL>
        <ExecuteSQL Name=""FromFile"" ConnectionName=""Ole""><FileInput FileConnectionName=""Script"" /></ExecuteSQL>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        [Theory]
        [InlineData(SsisVersion.Ssis2012)]
        [InlineData(SsisVersion.Ssis2008)]
        public void WritesTheExecuteSqlParameterBindingsAndStatementSource(SsisVersion version)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SsisEmission.Emit(ExecuteSqlDocument, version, folder, new ValidationReporter());

            XNamespace sqlTask = "www.microsoft.com/sqlserver/dts/tasks/sqltask";
            // SqlTaskData elements come in document order (Bound, FromVariable, FromFile), and the
            // indexes below rely on that order.
            XElement[] tasks = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants(sqlTask + "SqlTaskData").ToArray();
            // Each binding is flattened to name|variable|direction|type|size. User.Id becomes
            // User::Id, the Int32 input has no Length so its size is -1, and the output string
            // keeps Length 50.
            Assert.Equal(new[] { "0|User::Id|Input|3|-1", "1|User::Result|Output|130|50" }, tasks[0].Elements(sqlTask + "ParameterBinding").Select(b =>
                string.Join("|", new[] { "ParameterName", "DtsVariableName", "ParameterDirection", "DataType", "ParameterSize" }.Select(name => (string)b.Attribute(sqlTask + name)))));
            // Sql.Query, the package name followed by the variable name, is written as
            // User::Query, with source type Variable.
            Assert.Equal(new[] { "User::Query", "Variable" }, new[] { (string)tasks[1].Attribute(sqlTask + "SqlStatementSource"), (string)tasks[1].Attribute(sqlTask + "SqlStmtSourceType") });
            Assert.Equal("FileConnection", (string)tasks[2].Attribute(sqlTask + "SqlStmtSourceType"));
            // For a file source, the statement source holds a GUID and not the file path.
            Assert.True(Guid.TryParse((string)tasks[2].Attribute(sqlTask + "SqlStatementSource"), out _));
        }

        /// <summary>
        /// Bulk insert terminators named in capitals, as flat file delimiters take them, are
        /// written in the task's brace form.
        /// </summary>
        [Fact]
        public void WritesBulkInsertTerminatorsNamedInCapitalsInBraces()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The terminators are added by replacing text in Document's bulk insert tag, so that
            // tag's text must stay exactly as it is written in Document.
            SsisEmission.Emit(Document.Replace(@"DataFileType=""Native"">", @"DataFileType=""Native"" RowTerminator=""LF"" FieldTerminator=""CRLF"">"), SsisVersion.Ssis2012, folder, new ValidationReporter());

            XNamespace bulk = "www.microsoft.com/sqlserver/dts/tasks/bulkinserttask";
            XElement data = XDocument.Load(Directory.GetFiles(folder, "*.dtsx", SearchOption.AllDirectories).Single()).Descendants(bulk + "BulkInsertTaskData").Single();
            // LF gives {LF} and CRLF gives {CR}{LF}, with one brace pair for each character.
            Assert.Equal(new[] { "{LF}", "{CR}{LF}" }, new[] { (string)data.Attribute(bulk + "RowTerminator"), (string)data.Attribute(bulk + "FieldTerminator") });
        }
    }
}
