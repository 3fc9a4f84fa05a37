/*
 * Runs the command-line compiler's Runner over Biml files written into a temporary folder, then
 * checks the files it writes and the errors it reports. The constructor creates the folder with an
 * empty out subfolder, and Dispose deletes the whole tree. Write places each case's files in the
 * folder, and Compile runs the workflow with fixed SSIS settings, so the tests differ only in
 * their source and include files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Xunit;

namespace Ixvatro.Tests.Biml
{
    /// <summary>
    /// The command-line compiler's workflow (parse against biml.xsd, check, lower, emit SSIS and
    /// Data Factory files), run through Runner over files made for each case.
    /// </summary>
    public class BimlCompilerWorkflowTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own randomly
        /// named folder under the temp path.
        /// </summary>
        private readonly string _folder;

        public BimlCompilerWorkflowTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(_folder, "out"));
        }

        public void Dispose()
        {
            // The recursive delete also removes out and everything the compiler wrote into it.
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Compiles the files into the out folder with the compiler's workflow and schema beside the
        /// program, as the compiler does with -s SsisVersion=Ssis2012 -s SsisDeploymentModel=Project.
        /// </summary>
        private ValidationReporter Compile(string[] sources, string[] includes)
        {
            var reporter = new ValidationReporter();
            // Every emitted file lands under out. The SSIS settings are passed as enum values, not
            // as strings.
            var settings = new Dictionary<string, object> { { "TargetPath", Path.Combine(_folder, "out") }, { "SsisVersion", SsisVersion.Ssis2012 }, { "SsisDeploymentModel", SsisDeploymentModel.Project } };
            // biml.xsd and Workflows/BimlCompiler.xml are looked up in the test assembly's base
            // directory, so both must be present there.
            new Runner(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "biml.xsd"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workflows", "BimlCompiler.xml"), null).Run(new RunnableContext(reporter), sources, includes, null, settings);
            return reporter;
        }

        [Fact]
        public void IncludeFileIsReadButNothingIsWrittenForIt()
        {
            // The include declares a connection, database, schema, one table and the package
            // IncludedOnly. The source's template loop reads RootNode.Tables, so it sees the
            // included table and generates the package Load_Customer.
            string include = Write("include.biml", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections><OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" /></Connections>
  <Databases><Database Name=""Sales"" ConnectionName=""Src"" /></Databases>
  <Schemas><Schema Name=""dbo"" DatabaseName=""Sales"" /></Schemas>
  <Tables><Table Name=""Customer"" SchemaName=""Sales.dbo""><Columns><Column Name=""Id"" /></Columns></Table></Tables>
  <Packages><Package Name=""IncludedOnly"" /></Packages>
</Biml>");
            string source = Write("source.biml", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
<# foreach (var table in RootNode.Tables) { #>
    <Package Name=""Load_<#= table.Name #>"">
      <Tasks><ExecuteSQL Name=""Truncate"" ConnectionName=""Src""><DirectInput>TRUNCATE TABLE <#= table.SchemaQualifiedName #></DirectInput></ExecuteSQL></Tasks>
    </Package>
<# } #>
  </Packages>
</Biml>");

            ValidationReporter reporter = Compile(new[] { source }, new[] { include });

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            // Only Load_Customer.dtsx is written. IncludedOnly, defined only in the include, gets
            // no package file.
            Assert.Equal(new[] { "Load_Customer.dtsx" }, Directory.GetFiles(Path.Combine(_folder, "out"), "*.dtsx").Select(Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(_folder, "out", "Load_Customer.dtproj")));
        }

        /// <summary>
        /// An included project that lists a source package is written under its own name; an included
        /// project that lists only included packages, and an included data factory, are not.
        /// </summary>
        [Fact]
        public void IncludedProjectIsWrittenOnlyForTheSourcePackagesItLists()
        {
            // Nightly lists Alpha, a package defined in the source, while IncProject lists only
            // IncPackage, which the include defines.
            string include = Write("include.biml", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Projects>
    <PackageProject Name=""Nightly""><Packages><Package PackageName=""Alpha"" /></Packages></PackageProject>
    <PackageProject Name=""IncProject""><Packages><Package PackageName=""IncPackage"" /></Packages></PackageProject>
  </Projects>
  <Packages><Package Name=""IncPackage"" /></Packages>
  <DataFactories><DataFactory Name=""Included""><LinkedServices><Magneto Name=""IncShop"" AccessToken=""token"" /></LinkedServices></DataFactory></DataFactories>
</Biml>");
            string source = Write("source.biml", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages><Package Name=""Alpha"" /></Packages>
  <DataFactories><DataFactory Name=""Factory""><LinkedServices><Magneto Name=""Shop"" AccessToken=""token"" /></LinkedServices></DataFactory></DataFactories>
</Biml>");

            ValidationReporter reporter = Compile(new[] { source }, new[] { include });

            Assert.Empty(reporter.Errors.Select(e => e.Message));
            // The sorted folder names show what was written: Factory for the source's data factory
            // and Nightly for its project. No folder is written for IncProject or for the included
            // factory Included.
            Assert.Equal(new[] { "Factory", "Nightly" }, Directory.GetDirectories(Path.Combine(_folder, "out")).Select(Path.GetFileName).OrderBy(name => name));
            Assert.True(File.Exists(Path.Combine(_folder, "out", "Nightly", "Nightly.dtproj")));
        }

        [Fact]
        public void MisspellingsAreErrorsWithTheirLines()
        {
            string source = Write("source.biml", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections>
    <OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" Colour=""Red"" />
  </Connections>
  <Packages>
    <Package Name=""A"" ConstraintMode=""Sideways"">
      <Tasks>
        <ExecuteSql Name=""Truncate"" ConnectionName=""Src"" />
      </Tasks>
    </Package>
    <Package Name=""B"" ProtectionLevel=""Bogus"" ConstraintMode=""linear"" DelayValidation=""True"" />
    <Pakage Name=""C"" />
  </Packages>
</Biml>");
            string template = Write("template.biml", @"<#@ template tier=""2"" #>
<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
<# foreach (var connection in RootNode.Connections) { #>
    <Pakage Name=""Load_<#= connection.Name #>"" />
<# } #>
  </Packages>
</Biml>");

            ValidationReporter reporter = Compile(new[] { source, template }, null);

            // Each error becomes file:line, sorted by path and then by line. So exactly one error
            // is expected for each listed position and none anywhere else.
            Assert.Equal(
                new[] { "source.biml:3", "source.biml:6", "source.biml:8", "source.biml:11", "source.biml:12", "template.biml:5" },
                reporter.Errors.OrderBy(e => e.FilePath).ThenBy(e => e.Line).Select(e => Path.GetFileName(e.FilePath) + ":" + e.Line));
        }

        [Fact]
        public void UnresolvedReferenceNamesTheLineOfItsElement()
        {
            string source = Write("source.biml", @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
    <Package Name=""A"">
      <Tasks>
        <ExecuteSQL Name=""Truncate"" ConnectionName=""Missing"">
          <DirectInput>TRUNCATE TABLE dbo.Staging</DirectInput>
        </ExecuteSQL>
      </Tasks>
    </Package>
  </Packages>
</Biml>");

            // Assert.Single fails if the compile reports any error other than the unresolved
            // reference.
            ValidationItem error = Assert.Single(Compile(new[] { source }, null).Errors);

            Assert.Equal(ValidationCode.ErrorCouldNotResolveReference, error.ValidationCode);
            Assert.Equal(5, error.Line);
        }
    }
}
