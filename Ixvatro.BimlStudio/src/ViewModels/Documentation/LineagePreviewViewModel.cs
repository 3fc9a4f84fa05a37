using System.Collections.Generic;
using System.Linq;
using Ixvatro.BimlStudio.BimlTemplates;
using Ixvatro.BimlStudio.Engine;
using Ixvatro.BimlStudio.Managers;
using Ixvatro.BimlStudio.ViewModels.Documentation;
using Ixvatro.BimlStudio.ViewModels.ProjectView;
using Ixvatro.BimlStudio.Visualization;
using Ixvatro.BimlStudio.Visualization.Schema;
using Ixvatro.BimlStudio.Visualization.Styling;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.WebComponentHost.Server;
using Ixvatro.WebComponentHost.Server.InterfaceModels;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;
using Ixvatro.Windows.Controls.ViewModel;

using Ixvatro.BimlStudio.Visualization.Lineage;
using System;

using Ixvatro.WebComponentHost.Server.Wrappers.Interop;
using Ixvatro.WebComponentHost.Server.Wrappers.BrowserEvent;
using Ixvatro.BimlStudio.Visualization.Styling.Rules;

namespace Ixvatro.BimlStudio.ViewModels.Documentation
{
    /// <summary>
    /// Single shared view model for the lineage graph page. It loads graph data after the page
    /// finishes loading and when a table is selected in the page.
    /// </summary>
    public class LineagePreviewViewModel : DocumentationViewModelBase
    {
        private WpfBrowserHost _browserHost;
        private static LineagePreviewViewModel _instance;

        private LineagePreviewViewModel(ViewModelBase treeParent)
            : base(treeParent)
        {
            Name = "Lineage Preview";
        }

        /// <summary>
        /// This lazy singleton is not guarded against concurrent first calls, and it is created
        /// with no tree parent.
        /// </summary>
        public static LineagePreviewViewModel GetInstance()
        {
            return _instance ?? (_instance = new LineagePreviewViewModel(null));
        }

        public override void InitializeForWebBrowser(EventListenerHost webBrowser)
        {
            base.InitializeForWebBrowser(webBrowser);

            // The cast requires the browser to be a WpfBrowserHost; any other host makes it throw.
            this._browserHost = (WpfBrowserHost)webBrowser.Browser;

            new HostEventHandler<LineagePreviewViewModel>(this, webBrowser);

            webBrowser.Browser.LoadingStateChanged += OnLoadingStateChanged;
        }

        private string GetSchemaGraphProfiles()
        {
            var projectViewModel = ProjectManager.GetInstance().CurrentProjectViewModel;

            if (projectViewModel != null)
            {
                // Builds a comma-separated list of quoted profile names for script. An empty
                // result means there are no profiles.
                return string.Join(",", projectViewModel.AstBimlDocSchemaGraphGroup.FilterCollection.OfType<TemplateViewModel>().Select(i => "'" + i.Name + "'"));
            }

            return string.Empty;
        }

        public void SwitchToTable(string centralTableScopedName)
        {
            if (!string.IsNullOrEmpty(centralTableScopedName))
            {
                var customTemplateParameters = new Dictionary<string, object>
                {
                    { "CentralTableScopedName", centralTableScopedName }
                };

                var template = BimlTemplateLoader.ExpandTemplateFromResource(null, @"BimlTemplates/LineageGraphJson.biml", customTemplateParameters);

                // The expanded template is inserted as raw JSON, so it must be a valid JSON value.
                var json = "{ \"graphData\": " + template + ", \"profiles\": [] }";
                // Does nothing if this runs before InitializeForWebBrowser has set the browser
                // host.
                _browserHost.ExecuteScriptAsync(string.Format("GlobalEnvironment.acceptLineageGraphData({0});", json));
            }
        }

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Runs only on the transition to loaded, not while loading is still in progress.
            if (!e.IsLoading)
            {
#if DEBUG
                this._browserHost.ShowDevTools();
#endif

                string centralTableScopedName = "";
                var table = AstEngineViewModel.GetInstance().AstRootNode.Tables.FirstOrDefault();
                if (table != null)
                {
                    centralTableScopedName = table.Schema.Name + "." + table.Name;
                }

                if (!string.IsNullOrEmpty(centralTableScopedName))
                {
                    var customTemplateParameters = new Dictionary<string, object>
                                                   {
                                                       { "CentralTableScopedName", centralTableScopedName }
                                                   };

                    var template = BimlTemplateLoader.ExpandTemplateFromResource(null, @"BimlTemplates/LineageGraphJson.biml", customTemplateParameters);

                    var json = "{ \"graphData\": " + template + ", \"profiles\": [] }";
                    // The page reads these globals, so they are set before onHostInitialization is
                    // called.
                    this._browserHost.ExecuteScriptAsync("GlobalEnvironment.name = 'BimlStudio';");
                    this._browserHost.ExecuteScriptAsync("GlobalEnvironment.component = 'LineageGraph';");
                    this._browserHost.ExecuteScriptAsync("GlobalEnvironment.initialData = " + json + ";");
                    this._browserHost.ExecuteScriptAsync("GlobalEnvironment.onHostInitialization();");
                }
            }
        }

        public void NewDataAvailable()
        {
        }

        /// <summary>
        /// A null selection is ignored, and any failure while switching tables is swallowed so it
        /// never reaches the page event.
        /// </summary>
        public void BimlFlexLineageSelect(LineageDiagramSelection response)
        {
            try
            {
                if (response != null)
                {
                    SwitchToTable(response.TableName);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
