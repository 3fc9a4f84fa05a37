/*
 * Parses a one-package document whose data flow links "First" to "Second", resolves its references
 * and makes it the current model. It then asks the studio's resource supplier for the snapshot
 * resource and reads back the script. The script must start with the model's JSON assignment and
 * end with an adjacency list holding that single path.
 */
using System;
using System.IO;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.WebComponentHost.Server.FileSystems;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 005: the web server's resource supplier builds the documentation page's snapshot script from the open model:
    /// the model's JSON and, per package, its source-to-target paths.
    /// </summary>
    [Collection("AstEngineViewModel")]
    public class BrowserHostFileSystemEnhancerTests
    {
        /// <summary>
        /// "Second" takes "First.Output" as its input path, which gives the one source-to-target
        /// pair expected at the end of the script.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Packages>
    <Package Name=""Load"">
      <Tasks>
        <Dataflow Name=""Copy"">
          <Transformations>
            <DerivedColumns Name=""First"" />
            <DerivedColumns Name=""Second""><InputPath OutputPathName=""First.Output"" /></DerivedColumns>
          </Transformations>
        </Dataflow>
      </Tasks>
    </Package>
  </Packages>
</Biml>";

        [Fact]
        public void BuildsTheSnapshotScriptFromTheCurrentModel()
        {
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = Document, FilePath = "PLACEHOLDER" };
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            // References are resolved before the model is published, so the input path is bound to
            // "First" by the time the script is built.
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            AstEngineViewModel.GetInstance().AstRootNode = rootNode;

            // Created by name through reflection; the true argument lets Activator.CreateInstance
            // use a non-public constructor.
            var enhancer = (IBrowserHostFileSystemEnhancer)Activator.CreateInstance(
                typeof(AstEngineViewModel).Assembly.GetType("Ixvatro.BimlStudio.WebServer.BimlStudioBrowserHostFileSystemEnhancer"), true);
            string script = new StreamReader(enhancer.GetSyntheticResourceStream("Ixvatro.WebComponentHost.Resources.BimlOnline.assets.project.snapshot.bimldoc")).ReadToEnd();

            // The expected prefix comes from the same GetJson call with the same five flags, so it
            // follows the model's serialization rather than a fixed string.
            Assert.StartsWith("GlobalEnvironment.initialData = {" + rootNode.GetJson(false, true, true, false, false) + "};", script);
            Assert.EndsWith("GlobalEnvironment.adjacencyLists = [{\"scopedName\":\"Load\",\"paths\":[{\"sourceScopedName\":\"Load.Copy.First\",\"targetScopedName\":\"Load.Copy.Second\"}]}];", script);
        }
    }
}
