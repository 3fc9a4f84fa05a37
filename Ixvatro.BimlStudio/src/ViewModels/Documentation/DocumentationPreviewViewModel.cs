using System;
using System.ComponentModel;
using System.IO;
using Ixvatro.BimlStudio.Managers;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.WebComponentHost.Server;
using Ixvatro.WebComponentHost.Server.Wrappers;
using Ixvatro.WebComponentHost.Wrappers.Server;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.Documentation
{    
    /// <summary>
    /// Singleton view model for the documentation preview web view; it pushes settings, template
    /// and model data into the page as scripts and refreshes them when the files or the model
    /// change.
    /// </summary>
    public class DocumentationPreviewViewModel : DocumentationViewModelBase
    {
        private static object _syncLock = new object();

        WpfBrowserHost _browserHost;
        private static DocumentationPreviewViewModel _instance;
        string _bimlJson;

        [Browsable(false)]
        public bool IsLoaded { get; private set; }
        private GenericFile CurrentSettingsFile { get; set; }
        private GenericFile CurrentTemplateFile { get; set; }

        private DocumentationPreviewViewModel(ViewModelBase treeParent)
            : base(treeParent)
        {
            // Both model events feed the same handler, so a refresh is requested whenever
            // processing state or the root node's collections change.
            AstEngineViewModel.GetInstance().BimlFileManager.IsProcessingChanged += OnBimlFileManagerProcessingChanged;
            AstEngineViewModel.GetInstance().AstRootNode.CollectionPropertyChanged += OnBimlFileManagerProcessingChanged;
            ProjectManager.GetInstance().CurrentProjectViewModel.PropertyChanged += OnProjectPropertyChanged;

            CurrentSettingsFile = ProjectManager.GetInstance().CurrentProjectViewModel.SelectedBimlDocSettingsFile;
            if (CurrentSettingsFile != null)
                CurrentSettingsFile.PropertyChanged += OnCurrentSettingsFilePropertyChanged;

            CurrentTemplateFile = ProjectManager.GetInstance().CurrentProjectViewModel.SelectedBimlDocTemplateFile;
            if (CurrentTemplateFile != null)
                CurrentTemplateFile.PropertyChanged += OnCurrentTemplateFilePropertyChanged;

            Name = "Reference Documentation Preview";
        }

        private void OnCurrentSettingsFilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes only when IsSaving turns false, so the page reads the settings file after
            // the save is done and not partway through.
            if (e.PropertyName == "IsSaving" && !CurrentSettingsFile.IsSaving)
            {
                NewSettingsAvailable();
            }
        }

        private void OnCurrentTemplateFilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSaving" && !CurrentTemplateFile.IsSaving)
            {
                NewTemplateAvailable();
            }
        }

        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedBimlDocSettingsFile")
            {
                // The new settings are pushed before the handler moves to the newly selected file,
                // so GetSettingsData already reads the new selection.
                NewSettingsAvailable();

                // The handler is detached from the old file first so a later save of that file no
                // longer refreshes the preview.
                if (CurrentSettingsFile != null)
                    CurrentSettingsFile.PropertyChanged -= OnCurrentSettingsFilePropertyChanged;

                CurrentSettingsFile = ProjectManager.GetInstance().CurrentProjectViewModel.SelectedBimlDocSettingsFile;
                if (CurrentSettingsFile != null)
                    CurrentSettingsFile.PropertyChanged += OnCurrentSettingsFilePropertyChanged;
            }

            if (e.PropertyName == "SelectedBimlDocTemplateFile")
            {
                NewTemplateAvailable();

                if (CurrentTemplateFile != null)
                    CurrentTemplateFile.PropertyChanged -= OnCurrentTemplateFilePropertyChanged;

                CurrentTemplateFile = ProjectManager.GetInstance().CurrentProjectViewModel.SelectedBimlDocTemplateFile;
                if (CurrentTemplateFile != null)
                    CurrentTemplateFile.PropertyChanged += OnCurrentTemplateFilePropertyChanged;
            }
        }

        private void OnBimlFileManagerProcessingChanged(object sender, EventArgs e)
        {
            AstEngineViewModel.GetInstance();
            // Sends an empty string, which NewDataAvailable turns into informDataChanged(null,
            // false); the page is told the data changed but is given no model JSON.
            if (ProjectManager.GetInstance().CurrentProjectViewModel.IsAutoUpdateDocumentationPreviewEnabled)
                NewDataAvailable("");
        }

        public static DocumentationPreviewViewModel GetInstance()
        {
            lock (_syncLock)
            {
                // Created under _syncLock so concurrent callers share one instance; it has no tree
                // parent.
                return _instance ?? (_instance = new DocumentationPreviewViewModel(null));
            }
        }

        public override void InitializeForWebBrowser(EventListenerHost webBrowser)
        {
            base.InitializeForWebBrowser(webBrowser);

            _browserHost = (WpfBrowserHost)webBrowser.Browser;
            _browserHost.Load("http://WebComponentHost/BimlStudioDocumentation.html");

            // The startup scripts depend on the page, so they run from OnLoadingStateChanged once
            // loading ends, not here.
            webBrowser.Browser.LoadingStateChanged += OnLoadingStateChanged;
            new HostEventHandler<DocumentationPreviewViewModel>(this, webBrowser);
        }

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading)
            {
#if DEBUG
                _browserHost.ShowDevTools();
#endif

                // Script to pass the current documentation project settings
                string documentationSettings = GetSettingsData();
                if (!string.IsNullOrEmpty(documentationSettings))
                {
                    // The settings file content is inserted as raw script text, so it must be a
                    // valid JavaScript expression such as a JSON object; an empty result skips
                    // this assignment.
                    _browserHost.ExecuteScriptAsync("GlobalEnvironment.documentationSettings = " + documentationSettings + ";");
                }

                _browserHost.ExecuteScriptAsync("GlobalEnvironment.name = 'BimlStudio';");
                _browserHost.ExecuteScriptAsync("GlobalEnvironment.component = 'Documentation';");
                // BimlJson is wrapped in braces, so it must hold object members without the outer
                // braces; for example "a":1 becomes {"a":1}.
                _browserHost.ExecuteScriptAsync("GlobalEnvironment.intialData = {" + BimlJson + "};");
                // onHostInitialization runs after the GlobalEnvironment values above are set;
                // IsLoaded is set only after it so NewDataAvailable sends nothing earlier.
                _browserHost.ExecuteScriptAsync("GlobalEnvironment.onHostInitialization();");
                IsLoaded = true;
            }
        }

        public string GetSettingsData()
        {
            string result = "";
            var file = ProjectManager.GetInstance().CurrentProjectViewModel.SelectedBimlDocSettingsFile;

            if (file != null)
            {
                // Reads the whole file on each call; a missing or locked file throws out of this
                // method.
                result = File.ReadAllText(file.FilePath);
            }

            return result;
        }

        public string GetTemplateData()
        {
            string result = "";
            var file = ProjectManager.GetInstance().CurrentProjectViewModel.SelectedBimlDocTemplateFile;

            if (file != null)
            {
                result = File.ReadAllText(file.FilePath);
            }

            return result;
        }

        public void NewSettingsAvailable()
        {
            string settingsData = GetSettingsData();
            // When no settings file is selected this sends setDocumentationSettings () with no
            // argument.
            _browserHost.ExecuteScriptAsync("GlobalEnvironment.setDocumentationSettings (" + settingsData + ");");
        }

        public void NewTemplateAvailable()
        {
            string templateData = GetTemplateData();
            // The template is placed inside a single-quoted JavaScript string after Regex.Escape,
            // which escapes regex metacharacters and whitespace; single quotes are escaped as well.
            _browserHost.ExecuteScriptAsync("GlobalEnvironment.setDocumentationTemplate ('" + System.Text.RegularExpressions.Regex.Escape(templateData).Replace("'", "\\'") + "');");
        }

        public void NewDataAvailable(string bimlJson)
        {
            // Nothing is sent before the page has finished loading and run its initialization
            // scripts.
            if (_browserHost != null && IsLoaded)
            {
                if (string.IsNullOrEmpty(bimlJson))
                {
                    _browserHost.ExecuteScriptAsync("GlobalEnvironment.informDataChanged(null, false);");
                }
                else
                {
                    // Like the initial data, bimlJson is wrapped in braces, so it must be object
                    // members without the outer braces.
                    _browserHost.ExecuteScriptAsync("GlobalEnvironment.informDataChanged({" + bimlJson + "}, true);");
                }
            }
        }

        public void ClientRequestNewData()
        {
            var viewModel = AstEngineViewModel.GetInstance();
            string bimlJson = viewModel.AstRootNode.GetJson(false, true, true, false, false);
            NewDataAvailable(bimlJson);
        }

        [Browsable(false)]
        public string BimlJson
        {
            get { return _bimlJson; }
            set 
            { 
                if (_bimlJson != value)
                {
                    _bimlJson = value;
                    OnPropertyChanged("BimlJson");
                }
            }
        }
    }
}
