using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ixvatro.BimlStudio.BimlTemplates;
using Ixvatro.BimlStudio.Engine;
using Ixvatro.BimlStudio.Managers;
using Ixvatro.BimlStudio.ViewModels.Documentation;
using Ixvatro.BimlStudio.ViewModels.LogicalView;
using Ixvatro.BimlStudio.ViewModels.ProjectView;
using Ixvatro.BimlStudio.Visualization.Styling;
using Ixvatro.BimlStudio.Visualization;
using Ixvatro.BimlStudio.WebServer;
using Ixvatro.Biml;
using Ixvatro.Biml.Extensions.ExtensionMethods;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.WebComponentHost.Server;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.Utility.Files;

using Ixvatro.BimlStudio.Visualization.Schema;
using Ixvatro.BimlStudio.Visualization.Styling.Rules;
using Ixvatro.WebComponentHost.Server.Wrappers.BrowserEvent;
using Ixvatro.WebComponentHost.Server.InterfaceModels;
using Ixvatro.WebComponentHost.Wrappers.Server;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.Documentation
{
    /// <summary>
    /// Single shared view model for the schema graph page. It loads the page and pushes the JSON
    /// for every profile after each load finishes.
    /// </summary>
    public class SchemaPreviewViewModel : DocumentationViewModelBase
    {
        private WpfBrowserHost _browserHost;
        private static SchemaPreviewViewModel _instance;

        private SchemaPreviewViewModel(ViewModelBase treeParent)
            : base(treeParent)
        {
            Name = "Schema Preview";
        }

        public static SchemaPreviewViewModel GetInstance()
        {
            return _instance ?? (_instance = new SchemaPreviewViewModel(null));
        }

        public override void InitializeForWebBrowser(EventListenerHost webBrowser)
        {
            base.InitializeForWebBrowser(webBrowser);

            new HostEventHandler<SchemaPreviewViewModel>(this, webBrowser);

            this._browserHost = (WpfBrowserHost)webBrowser.Browser;
            // The handler is attached after Load is called. That order relies on the loading-state
            // event being raised after this method returns.
            this._browserHost.Load("http://WebComponentHost/SchemaGraph.html");
            webBrowser.Browser.LoadingStateChanged += OnLoadingStateChanged;
        }

        public void SchemaGraphProfileChange(string newLabel)
        {
            // Rebuilds the profile list before the lookup, so a label refers to the current
            // project's profiles.
            var profiles = SchemaProfileHelpers.GetSchemaGraphProfiles();

            // Labels are matched exactly. An unknown label leaves the graph unchanged.
            var profile = SchemaProfileHelpers.AllSchemaGraphProfiles.FirstOrDefault(i => i.Label == newLabel);
            if (profile != null)
                profile.UpdateSchemaGraph(this._browserHost, profiles);
        }

        private void OnLoadingStateChanged(object sender, Ixvatro.WebComponentHost.Server.Wrappers.LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading)
            {
#if DEBUG
                this._browserHost.ShowDevTools();
#endif
                string schemaJson = string.Empty;

                try
                {
                    // A failure here is caught, so the page is simply left without data.
                    schemaJson = SchemaProfileHelpers.GetSchemaGraphJSForAllProfiles();
                    _browserHost.ExecuteScriptAsync("postSchemaMessage(" + schemaJson + ")");
                }
                catch (Exception ex)
                {
                    var msg = ex.Message;
                }
            }
        }

        public void NewDataAvailable()
        {
        }
    }

    public class SchemaGraphProfile
    {
        /// <summary>
        /// Used for project template files. ResourceAssembly is null for these, so the JSON comes
        /// from the Biml file.
        /// </summary>
        public SchemaGraphProfile(int index, string label, TemplateViewModel bimlDocSchemaGraphFile, Assembly resourceAssembly)
        {
            Index = index;
            Label = label;
            BimlFile = bimlDocSchemaGraphFile.BimlFile;
            Path = bimlDocSchemaGraphFile.FilePath;
            ResourceAssembly = resourceAssembly;
        }

        /// <summary>
        /// Used for embedded profiles. BimlFile stays null, so a ResourceAssembly is required here.
        /// </summary>
        public SchemaGraphProfile(int index, string label, string path, Assembly resourceAssembly)
        {
            Index = index;
            Label = label;
            Path = path;
            ResourceAssembly = resourceAssembly;
        }

        public int Index { get; private set; }
        public string Label { get; private set; }
        public BimlFile BimlFile { get; private set; }
        public string Path { get; private set; }
        public Assembly ResourceAssembly { get; private set; }

        public void UpdateSchemaGraph(IBrowserHost browserHost, string profiles)
        {
            try
            {
                string schemaJson = SchemaProfileHelpers.GetJsonForProfile(this);

                // The payload is escaped twice, by Regex.Escape and by the quote replacement,
                // because it ends up inside a string literal that is passed to eval.
                var initialJson = Regex.Escape("{ \"graphData\": " + schemaJson + ", \"profiles\": [" + profiles + "] }").Replace("\"", "\\\"");
                // A script error is logged to the page console and reported through profileError,
                // instead of breaking the page.
                browserHost.ExecuteScriptAsync("try { eval(\"GlobalEnvironment.updateSchemaGraphAfterInitialization(" + initialJson + ");\"); } catch(err) { console.log(\"" + initialJson + "\", err); GlobalEnvironment.profileError(); }");
            }
            catch (Exception)
            {
                browserHost.ExecuteScriptAsync("GlobalEnvironment.profileError();");
            }
        }
    }

    public static class SchemaProfileHelpers
    {
        /// <summary>
        /// Shared mutable list. Every rebuild clears it and fills it again.
        /// </summary>
        public static List<SchemaGraphProfile> AllSchemaGraphProfiles
        {
            get { return _allSchemaGraphProfiles; }
        }

        public static string GetSchemaGraphJSForAllProfiles()
        {
            GetSchemaGraphProfiles();

            // A profile that fails to expand contributes an empty string, which leaves an empty
            // element in the array.
            return "[" + string.Join(",", _allSchemaGraphProfiles.Select(x => GetJsonForProfile(x))) + "]";
        }

        public static string GetBuildJsForAllProfiles()
        {
            GetSchemaGraphProfiles();

            return "GlobalEnvironment.initialData = [" + string.Join(",", _allSchemaGraphProfiles.Select(x => GetJsonForProfile(x))) + "];";
        }

        /// <summary>
        /// Resolution order is embedded resource, then the parent bundle, then the project
        /// template, and finally the raw file text. Any failure returns an empty string.
        /// </summary>
        public static string GetJsonForProfile(SchemaGraphProfile profile)
        {
            try
            {
                if (profile.ResourceAssembly != null)
                {
                    return BimlTemplateLoader.ExpandTemplateFromEmbeddedResource(null, profile.ResourceAssembly, profile.Path, null);
                }

                // This is null when there is no file manager or no packages.
                var bimlScriptPrecompiledAssemblyPackageRoot =
                    AstEngineViewModel.GetInstance().BimlFileManager?.BimlScriptPrecompiledAssemblyPackages?.FirstOrDefault();

                if (profile.BimlFile.ParentBundleFile != null)
                {
                    return BimlTemplateLoader.ExpandTemplateFromBundle(
                        profile.BimlFile.ParentBundleFile, bimlScriptPrecompiledAssemblyPackageRoot, profile.Path, null);
                }
                else if (profile.BimlFile.HasTemplate)
                {
                    return BimlTemplateLoader.ExpandTemplate(profile.BimlFile, bimlScriptPrecompiledAssemblyPackageRoot, null);
                }

                return profile.BimlFile.Text;
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the profile list and returns the quoted labels joined by commas. The built-in
        /// Default profile always comes first with index 0, followed by bundle profiles and then
        /// project profiles, numbered in that order.
        /// </summary>
        public static string GetSchemaGraphProfiles()
        {
            int i = 0;

            _allSchemaGraphProfiles.Clear();

            var bimlDefaultProfile = new SchemaGraphProfile(i++, "Default", "Ixvatro.Biml.Documentation.Default.schemagraph.bimldoc", typeof(BimlResourcesRoot).Assembly);
            _allSchemaGraphProfiles.Add(bimlDefaultProfile);

            var projectViewModel = ProjectManager.GetInstance().CurrentProjectViewModel;

            if (projectViewModel != null)
            {
                foreach (var bimlDocSchemaGraphFile in projectViewModel.BundleFiles.SelectMany(q => q.AstBimlDocSchemaGraphGroup.FilterCollection.OfType<TemplateViewModel>()))
                    AddBimlDocSchemaGraphFile(bimlDocSchemaGraphFile, i++);

                foreach (var bimlDocSchemaGraphFile in projectViewModel.AstBimlDocSchemaGraphGroup.FilterCollection.OfType<TemplateViewModel>())
                    AddBimlDocSchemaGraphFile(bimlDocSchemaGraphFile, i++);
            }

            return string.Join(",", _allSchemaGraphProfiles.Select(p => "'" + p.Label + "'"));
        }

        private static void AddBimlDocSchemaGraphFile(TemplateViewModel bimlDocSchemaGraphFile, int index)
        {
            // Removes the ".schemagraph.bimldoc" suffix, ignoring case. For example
            // "Sales.schemagraph.bimldoc" gets the label "Sales", and other names are kept whole.
            var label = bimlDocSchemaGraphFile.Name.EndsWith(".schemagraph.bimldoc", StringComparison.OrdinalIgnoreCase) ? bimlDocSchemaGraphFile.Name.Substring(0, bimlDocSchemaGraphFile.Name.Length - ".schemagraph.bimldoc".Length) : bimlDocSchemaGraphFile.Name;
            var profile = new SchemaGraphProfile(index, label, bimlDocSchemaGraphFile, null);
            _allSchemaGraphProfiles.Add(profile);
        }

        private static List<SchemaGraphProfile> _allSchemaGraphProfiles = new List<SchemaGraphProfile>();
    }
}
