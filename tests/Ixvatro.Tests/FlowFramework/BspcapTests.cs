using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Files;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class BspcapTests
    {
        [Fact]
        public void WritesAndReadsBackAPackage()
        {
            var assembly = typeof(BspcapTests).Assembly;
            var root = new BspcapRoot(null);
            var templateFile = new BspcapTemplateFileEntry(root) { Name = "Load.biml", RelativePath = "Scripts/Load.biml", ClassName = "T.Load", TierFilteredClassName = "T.LoadFiltered", FileHash = "abc" };
            templateFile.TemplateSettings = new BscapTemplateFileEntrySettings(templateFile) { Tier = 3 };
            root.Files.Add(templateFile);
            root.Files.Add(new BspcapCodeFileEntry(root) { Name = "Helper.cs", RelativePath = "Helper.cs" });
            root.StoreAssembly(assembly, 0);

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bspcap");
            File.WriteAllText(path, root.GetBiml());
            var readBack = new BimlScriptPrecompiledAssemblyPackageFile(path).BspcapRoot;

            var template = Assert.IsType<BspcapTemplateFileEntry>(readBack.Files[0]);
            Assert.Equal("T.LoadFiltered", template.TierFilteredClassName);
            Assert.Equal("abc", template.FileHash);
            Assert.Equal(3, template.TemplateSettings.Tier);
            Assert.IsType<BspcapCodeFileEntry>(readBack.Files[1]);
            Assert.True(readBack.HasBimlFileByName("Helper.cs"));
            // The stored assembly comes back byte for byte.
            Assert.Equal(assembly.GetName().Name, readBack.Assemblies.Single().Name);
            Assert.Equal(File.ReadAllBytes(assembly.Location), File.ReadAllBytes(readBack.GetAssemblyOnDiskPath()));
        }

        [Fact]
        public void TemplateEntryServesOnlyTheFileItsHashWasTakenFrom()
        {
            var packagedFile = new BimlFile(XmlIRDocumentType.Source) { FilePath = Path.Combine("a", "Load.biml"), Text = "<Biml />" };
            var changedFile = new BimlFile(XmlIRDocumentType.Source) { FilePath = Path.Combine("b", "Load.biml"), Text = "<Biml></Biml>" };

            var root = new BspcapRoot(null);
            root.Files.Add(new BspcapTemplateFileEntry(root) { Name = "Load.biml", FileHash = packagedFile.GetChecksum() });

            Assert.True(root.HasBimlFile(packagedFile));
            Assert.False(root.HasBimlFile(changedFile));
        }
    }
}
