/*
 * Publishes a one-table model, then registers a recording browser host, a counting editor view
 * model and that table with the shared sync manager. One test raises a page change event that
 * names the table, a path expression into its columns and a property, then checks the model value.
 * The other checks that edits produce no scripts until loading completes, and that later edits
 * produce onPropertyChanged calls with quotes escaped. Because the manager is reached through
 * GetInstance, the second test unregisters its view model at the end.
 */
using System.Linq;
using Ixvatro.BimlStudio.Managers;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.BimlStudio.ViewModels.Documentation;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 005: the web editors' sync manager applies the page's JSON change events to the Biml model and pushes model
    /// changes to the page as script calls. The browser is the stand-in host, which records scripts.
    /// </summary>
    [Collection("AstEngineViewModel")]
    public class WebComponentSyncManagerTests
    {
        /// <summary>
        /// The table reaches the scoped name "Sales.dbo.Customer" through its schema, and its
        /// second column has Length 50, which the first test changes.
        /// </summary>
        private const string Document = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd"">
  <Connections><OleDbConnection Name=""Src"" ConnectionString=""Provider=SQLNCLI11;Server=.;Database=Sales"" /></Connections>
  <Databases><Database Name=""Sales"" ConnectionName=""Src"" /></Databases>
  <Schemas><Schema Name=""dbo"" DatabaseName=""Sales"" /></Schemas>
  <Tables>
    <Table Name=""Customer"" SchemaName=""Sales.dbo"">
      <Columns><Column Name=""Id"" /><Column Name=""Name"" DataType=""String"" Length=""50"" /></Columns>
    </Table>
  </Tables>
</Biml>";

        /// <summary>
        /// Counts how often the manager asks for the page's initial data; the browser wiring method
        /// does nothing.
        /// </summary>
        private class EditorViewModel : IWebBrowserUserInterfaceViewModel
        {
            public int InitialDataCount;

            public void InitializeForWebBrowser(EventListenerHost webBrowser)
            {
            }

            public void SetupWebBrowserInitialData(IBrowserHost webBrowser)
            {
                InitialDataCount++;
            }
        }

        private static AstTableNode LoadCustomerTable()
        {
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = Document, FilePath = "PLACEHOLDER" };
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            AstEngineViewModel.GetInstance().AstRootNode = rootNode;
            // Single throws unless the document holds exactly one table.
            return rootNode.Tables.Single();
        }

        [Fact]
        public void AppliesAPageModelChangeThroughTheNodePath()
        {
            var table = LoadCustomerTable();
            var browser = new WpfBrowserHost();
            WebComponentSyncManager.GetInstance().SetupWebComponent(browser, new EditorViewModel(), table, "Customer", "TableEditor");

            // The event names the node by type and scoped name; ".Columns[1]" then selects the
            // second column, "Name", and its Length is set from the string "80".
            browser.RaiseJavascriptEvent("GlobalEnvironment.eventHandler", "EditorSubmitModelChange",
                "{\"type\":\"Ixvatro.Languages.Biml.Table.AstTableNode\",\"scopedName\":\"Sales.dbo.Customer\",\"expression\":\".Columns[1]\",\"propertyName\":\"Length\",\"value\":\"80\"}");

            // The string "80" must arrive as the integer 80.
            Assert.Equal(80, table.Columns[1].Length);
        }

        [Fact]
        public void PushesModelChangesOnlyAfterThePageHasLoaded()
        {
            var table = LoadCustomerTable();
            var browser = new WpfBrowserHost();
            var viewModel = new EditorViewModel();
            WebComponentSyncManager.GetInstance().SetupWebComponent(browser, viewModel, table, "Customer", "TableEditor");

            // This rename happens before loading completes: no script is executed, but the name
            // stays changed, so "CustomerId" is the old value in the later push.
            table.Columns[0].Name = "CustomerId";
            Assert.Empty(browser.ExecutedScripts);

            // After the load completes, initial data is requested once, as InitialDataCount
            // checks, and later changes are pushed.
            browser.CompleteLoading();
            table.Columns[0].Name = "Key'1";

            Assert.Equal(1, viewModel.InitialDataCount);
            // The rename also changes the column's scoped name, which is pushed as a second change.
            Assert.Equal(2, browser.ExecutedScripts.Count);
            // The arguments are the column's Guid, its new scoped name, the node type name, an
            // empty string, the property, and the old and new values; the apostrophe in "Key'1" is
            // escaped as \' so it stays inside the single-quoted script strings.
            Assert.Equal("GlobalEnvironment.onPropertyChanged('" + table.Columns[0].Guid + "', 'Sales.dbo.Customer.Key\\'1', 'AstTableColumnNode', '', 'Name', 'CustomerId', 'Key\\'1');", browser.ExecutedScripts[0]);
            // Unregisters this view model from the shared manager before the test ends.
            WebComponentSyncManager.GetInstance().RemoveWebComponent(viewModel);
        }
    }
}
