/*
 * Runs the Data Factory emitter phase end to end and checks the JSON it writes. Emit parses the
 * Biml text, resolves its references and runs the phase into a fresh temporary folder; Read then
 * loads one emitted resource. Each test changes the shared Document by plain string replacement
 * before emitting, then checks single JSON properties. A replacement that matches nothing leaves
 * the document as it is, so the test would then fail on its assertions rather than on the
 * replacement.
 */
using System;
using System.IO;
using System.Linq;
using Ixvatro.Biml.AdfEmitter;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixvatro.Tests.AdfEmitter
{
    /// <summary>
    /// The class keeps no state between tests, and every Emit call writes into its own Guid-named
    /// folder, so no test reads files written by another.
    /// </summary>
    public class AdfEmitterPhaseTests
    {
        /// <summary>
        /// Defines one factory named Factory with two linked services, two datasets, a pipeline
        /// holding one copy activity, and a mapping data flow with one source. The Snowflake linked
        /// service takes its password from a key vault secret kept in the Shop linked service. The
        /// datasets, the copy activity and the data flow source refer to these names, so all of
        /// them must bind.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <DataFactories>
    <DataFactory Name=""Factory"">
      <LinkedServices>
        <SnowflakeLegacy Name=""Snow"" ConnectionString=""account=acme;user=etl"">
          <KeyVaultSecret LinkedServiceName=""Shop"" SecretName=""snow-password"" />
        </SnowflakeLegacy>
        <Magneto Name=""Shop"" AccessToken=""token"" />
      </LinkedServices>
      <Datasets>
        <AzureBlobDataset Name=""Orders"" LinkedServiceName=""Snow"" FolderPath=""in"" File=""orders.csv"">
          <TextFormat ColumnDelimiter="","" FirstRowAsHeader=""true"" />
          <Compression CompressionType=""GZip"" />
        </AzureBlobDataset>
        <MagnetoDataset Name=""ShopOrders"" LinkedServiceName=""Shop"" Table=""orders"" />
      </Datasets>
      <Pipelines>
        <Pipeline Name=""Load"">
          <Activities>
            <Copy Name=""CopyOrders"">
              <AzureBlobSource DatasetName=""Orders"" IsRecursive=""false"" DeleteAfterCompletion=""true"" />
              <AzureTableSink DatasetName=""ShopOrders"" WriteBatchSize=""1000"" />
            </Copy>
          </Activities>
        </Pipeline>
      </Pipelines>
      <Dataflows>
        <MappingDataflow Name=""Flow"">
          <Sources>
            <DatasetSource Name=""src"" DatasetName=""Orders"" />
          </Sources>
        </MappingDataflow>
      </Dataflows>
    </DataFactory>
  </DataFactories>
</Biml>";

        /// <summary>
        /// Parses and binds the document, then runs the emitter phase the way the compiler does,
        /// into a fresh folder. Returns the folder of the factory.
        /// </summary>
        private static string Emit(string biml, ValidationReporter validationReporter)
        {
            // The parsed nodes are collected under this root, and the references are resolved
            // against its SymbolTable below.
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            // The Biml text is supplied through StaticText, so the parse reads nothing from disk;
            // a file path is set on the file before parsing.
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = biml };
            bimlFile.FilePath = "PLACEHOLDER";
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            // Parsing collects names such as LinkedServiceName and DatasetName as unbound
            // references. If any stays unresolved, for example through a misspelt name in a test's
            // replacement, the test fails here instead of later on a missing JSON property.
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            Assert.Equal(0, unboundReferences.Count);

            // "N" formats the Guid as 32 hex digits with no dashes, which gives each call a new
            // folder under the temp path.
            string targetPath = Path.Combine(Path.GetTempPath(), "AdfEmitterTests", Guid.NewGuid().ToString("N"));
            var runnableContext = new RunnableContext(validationReporter);
            var xmlIR = new XmlIR(runnableContext, null);
            // The emitter takes its output root from the TargetPath compiler setting and writes
            // each factory's files into a subfolder named after the factory, so the method returns
            // targetPath combined with Factory.
            xmlIR.CompilerSettings["TargetPath"] = targetPath;
            var ir = new AstIR(xmlIR, typeof(AstNode), typeof(AstRootNode), runnableContext, new string[0], new string[0]) { RootItem = rootNode };

            // The phase reports its errors to the ValidationReporter behind runnableContext, which
            // the caller passed in and checks.
            new AdfEmitterPhase("EmitAdf", runnableContext).Execute(ir);
            return Path.Combine(targetPath, "Factory");
        }

        private static JObject Read(string factoryPath, string folder, string name)
        {
            // Each resource is a file named <name>.json inside a folder for its kind, such as
            // linkedService or dataset. If the file is missing, File.ReadAllText throws here
            // instead of an assert failing.
            return JObject.Parse(File.ReadAllText(Path.Combine(factoryPath, folder, name + ".json")));
        }

        [Fact]
        public void WritesEachResourceOfTheDataFactoryAsJson()
        {
            var validationReporter = new ValidationReporter();
            string factoryPath = Emit(Document, validationReporter);
            // The errors are checked before any file is read, so a failed emission shows its
            // reported errors instead of a missing-file exception.
            Assert.Empty(validationReporter.Errors);

            var snowflake = Read(factoryPath, "linkedService", "Snow");
            Assert.Equal("account=acme;user=etl", (string)snowflake["properties"]["typeProperties"]["connectionString"]);
            // The nested KeyVaultSecret becomes an AzureKeyVaultSecret password object. Its store
            // refers to the linked service named in LinkedServiceName, which here is Shop.
            Assert.Equal("AzureKeyVaultSecret", (string)snowflake["properties"]["typeProperties"]["password"]["type"]);
            Assert.Equal("snow-password", (string)snowflake["properties"]["typeProperties"]["password"]["secretName"]);
            Assert.Equal("Shop", (string)snowflake["properties"]["typeProperties"]["password"]["store"]["referenceName"]);

            var magneto = Read(factoryPath, "linkedService", "Shop");
            // AccessToken is written as a SecureString object holding the value. Host is only
            // checked for being present, because the document gives no host.
            Assert.Equal("SecureString", (string)magneto["properties"]["typeProperties"]["accessToken"]["type"]);
            Assert.Equal("token", (string)magneto["properties"]["typeProperties"]["accessToken"]["value"]);
            Assert.True(((JObject)magneto["properties"]["typeProperties"]).ContainsKey("host"));

            var orders = Read(factoryPath, "dataset", "Orders");
            Assert.Equal("Snow", (string)orders["properties"]["linkedServiceName"]["referenceName"]);
            // The TextFormat and Compression child elements become the format and compression
            // objects, and the File attribute becomes fileName.
            Assert.Equal("TextFormat", (string)orders["properties"]["typeProperties"]["format"]["type"]);
            Assert.Equal(",", (string)orders["properties"]["typeProperties"]["format"]["columnDelimiter"]);
            Assert.Equal("GZip", (string)orders["properties"]["typeProperties"]["compression"]["type"]);
            Assert.Equal("orders.csv", (string)orders["properties"]["typeProperties"]["fileName"]);

            var shopOrders = Read(factoryPath, "dataset", "ShopOrders");
            Assert.Equal("Shop", (string)shopOrders["properties"]["linkedServiceName"]["referenceName"]);
            Assert.Equal("orders", (string)shopOrders["properties"]["typeProperties"]["tableName"]);

            // Single throws unless the pipeline holds exactly one activity.
            var copy = (JObject)Read(factoryPath, "pipeline", "Load")["properties"]["activities"].Single();
            Assert.Equal("Copy", (string)copy["type"]);
            // The inputs and outputs are dataset references taken from the DatasetName of the
            // source and of the sink.
            Assert.Equal("Orders", (string)copy["inputs"][0]["referenceName"]);
            Assert.Equal("ShopOrders", (string)copy["outputs"][0]["referenceName"]);
            // recursive is written even though it is false, because the document sets it.
            // DeleteAfterCompletion is written under storeSettings, not directly on the source.
            Assert.False((bool)copy["typeProperties"]["source"]["recursive"]);
            Assert.True((bool)copy["typeProperties"]["source"]["storeSettings"]["deleteFilesAfterCompletion"]);
            Assert.Equal(1000, (int)copy["typeProperties"]["sink"]["writeBatchSize"]);

            var dataflow = Read(factoryPath, "dataflow", "Flow");
            Assert.Equal("Orders", (string)dataflow["properties"]["typeProperties"]["sources"][0]["dataset"]["referenceName"]);
            var scriptLines = dataflow["properties"]["typeProperties"]["scriptLines"].Select(line => (string)line).ToList();
            // The source script opens with "source(output(" and closes with ") ~> src", where src
            // is the source's Name. Exactly one allowSchemaDrift line lies between these.
            Assert.Equal("source(output(", scriptLines.First());
            Assert.Single(scriptLines, line => line.StartsWith("allowSchemaDrift:"));
            Assert.Equal(") ~> src", scriptLines.Last());
        }

        [Fact]
        public void LeavesOutValuesEqualToTheirDefaults()
        {
            var validationReporter = new ValidationReporter();
            // Removes IsRecursive, DeleteAfterCompletion and WriteBatchSize. Once they are unset,
            // their keys must be absent from the JSON.
            string factoryPath = Emit(Document.Replace(@" IsRecursive=""false"" DeleteAfterCompletion=""true""", string.Empty).Replace(@" WriteBatchSize=""1000""", string.Empty), validationReporter);

            var copy = (JObject)Read(factoryPath, "pipeline", "Load")["properties"]["activities"].Single();
            Assert.False(((JObject)copy["typeProperties"]["source"]).ContainsKey("recursive"));
            // storeSettings must still be written: if it were missing, the cast would give null
            // and ContainsKey would throw instead of returning false.
            Assert.False(((JObject)copy["typeProperties"]["source"]["storeSettings"]).ContainsKey("deleteFilesAfterCompletion"));
            Assert.False(((JObject)copy["typeProperties"]["sink"]).ContainsKey("writeBatchSize"));
        }

        [Fact]
        public void WritesTheScriptOfADataflowSinkAfterItsSource()
        {
            var validationReporter = new ValidationReporter();
            // Puts a Sinks block after the closing Sources tag. The search text includes the ten
            // spaces of indentation, so it must match Document exactly. InputStreamName names the
            // source's output by its full path, Factory.Flow.src.Output.
            string factoryPath = Emit(Document.Replace("          </Sources>", @"          </Sources>
          <Sinks>
            <DatasetSink Name=""snk"" DatasetName=""ShopOrders"" InputStreamName=""Factory.Flow.src.Output"" />
          </Sinks>"), validationReporter);

            var dataflow = Read(factoryPath, "dataflow", "Flow");
            Assert.Equal("ShopOrders", (string)dataflow["properties"]["typeProperties"]["sinks"][0]["dataset"]["referenceName"]);
            var scriptLines = dataflow["properties"]["typeProperties"]["scriptLines"].Select(line => (string)line).ToList();
            // The source still closes with ") ~> src". The sink's line starts with the stream name
            // src, and the script's last line closes the sink as snk.
            Assert.Contains(") ~> src", scriptLines);
            Assert.Contains(scriptLines, line => line.StartsWith("src sink("));
            Assert.Equal("format: 'table') ~> snk", scriptLines.Last());
        }

        [Fact]
        public void WritesTheConnectionStringSecretDelimitedTextFormatAndPartitioningOfAQuerySource()
        {
            var validationReporter = new ValidationReporter();
            // The secret moves inside ConnectionStringKVS, the format becomes DelimitedTextFormat
            // with a pipe delimiter, and a query with single partitioning is added. The third
            // search text occurs only on the DatasetSource, because on the AzureBlobSource other
            // attributes follow its DatasetName.
            string factoryPath = Emit(Document
                .Replace(@"<KeyVaultSecret LinkedServiceName=""Shop"" SecretName=""snow-password"" />", @"<ConnectionStringKVS><KeyVaultSecret LinkedServiceName=""Shop"" SecretName=""snow-connection"" /></ConnectionStringKVS>")
                .Replace(@"<TextFormat ColumnDelimiter="","" FirstRowAsHeader=""true"" />", @"<DelimitedTextFormat ColumnDelimiter=""|"" FirstRowAsHeader=""true"" />")
                .Replace(@"DatasetName=""Orders"" />", @"DatasetName=""Orders"" Query=""select 1"" PartitionOption=""SinglePartition"" />"), validationReporter);

            var snowflake = Read(factoryPath, "linkedService", "Snow");
            // When the secret sits in ConnectionStringKVS, connectionString is written as an
            // object with a secretName instead of as a plain string.
            Assert.Equal("snow-connection", (string)snowflake["properties"]["typeProperties"]["connectionString"]["secretName"]);

            var format = Read(factoryPath, "dataset", "Orders")["properties"]["typeProperties"]["format"];
            Assert.Equal("|", (string)format["columnDelimiter"]);
            Assert.True((bool)format["firstRowAsHeader"]);

            var scriptLines = Read(factoryPath, "dataflow", "Flow")["properties"]["typeProperties"]["scriptLines"].Select(line => (string)line).ToList();
            // The partition clause must be the line right after "format: 'query',". If that line
            // were missing, IndexOf would return -1 and the assert would compare the first line,
            // scriptLines[0].
            Assert.Equal("partitionBy('single')) ~> src", scriptLines[scriptLines.IndexOf("format: 'query',") + 1]);
        }

        [Fact]
        public void EndsTheScriptOfAQuerySourceWithoutPartitioningAtItsFormat()
        {
            // This is the same query source but without PartitionOption.
            string factoryPath = Emit(Document.Replace(@"DatasetName=""Orders"" />", @"DatasetName=""Orders"" Query=""select 1"" />"), new ValidationReporter());

            var scriptLines = Read(factoryPath, "dataflow", "Flow")["properties"]["typeProperties"]["scriptLines"].Select(line => (string)line).ToList();
            // With no partition clause, the format line itself closes the source, with no trailing
            // comma.
            Assert.Equal("format: 'query') ~> src", scriptLines.Last());
        }
    }
}
