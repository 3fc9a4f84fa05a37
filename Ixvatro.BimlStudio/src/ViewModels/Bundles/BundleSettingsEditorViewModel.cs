namespace Ixvatro.BimlStudio.ViewModels.Bundles
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Web.Script.Serialization;
    using Ixvatro.BimlStudio.ViewModels.Documentation;
    using Ixvatro.BimlStudio.ViewModels.LogicalView;
    using Ixvatro.Flow.FlowFramework.Bundles;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.WebComponentHost.Server;
    using Ixvatro.WebComponentHost.Server.Wrappers;
    using Ixvatro.WebComponentHost.Wrappers.Server;
    using Ixvatro.Windows.Controls.ViewModel;

    /// <summary>
    /// Bundle settings editor for a web view: the bundle's setting categories are sent to the page
    /// as JSON, and edited values come back through notifyServer.
    /// </summary>
    public class BundleSettingsEditorViewModel : ViewModelBase, IWebBrowserUserInterfaceViewModel
    {
        public BundleFileViewModel BundleFileViewModel { get; set; }

        private IBrowserHost _webBrowser;
        private JavascriptEventHandler<string> _changedJavascriptEventHandler;
        private JavascriptPostInitializationCode _javascriptPostInitializationCode;

        public BundleSettingsEditorViewModel(BundleFileViewModel bundleFileViewModel)
            : base(null)
        {
            BundleFileViewModel = bundleFileViewModel;
        }

        public void InitializeForWebBrowser(EventListenerHost webBrowser)
        {
            _webBrowser = webBrowser.Browser;

            // The initial data JSON is built once here, so setting changes made outside the page
            // after this point are not resent.
            _javascriptPostInitializationCode = new JavascriptPostInitializationCode(
                webBrowser.Browser, "GlobalEnvironment.Settings.setInitialData(" + CreateSettingsJson() + ");");
            _changedJavascriptEventHandler = new JavascriptEventHandler<string>(
                webBrowser.Browser, "GlobalEnvironment.Settings.model", "notifyServer", OnNotifyServer);
            _webBrowser.LoadingStateChanged += OnLoadingStateChanged;
        }

        private void OnLoadingStateChanged(object sender, WebComponentHost.Server.Wrappers.LoadingStateChangedEventArgs e)
        {
            if (!e.IsLoading)
            {
#if DEBUG
                _webBrowser.ShowDevTools();
#endif
                _webBrowser.ExecuteScriptAsync("GlobalEnvironment.name = 'BimlStudio';");
                _webBrowser.ExecuteScriptAsync("GlobalEnvironment.component = 'FlexSettings';");
                _webBrowser.ExecuteScriptAsync("GlobalEnvironment.onHostInitialization();");
            }
        }

        public void SetupWebBrowserInitialData(IBrowserHost webBrowser)
        {
            // Always throws; this view model sends its data through the post-initialization code
            // instead.
            throw new NotImplementedException("This viewmodel does not support live sync.");
        }

        private string CreateSettingsJson()
        {
            List<InputCategory> inputCategories = new List<InputCategory>();
            foreach (BundleSettingCategory category in BundleFileViewModel.BundleFile.SettingCategories)
            {
                inputCategories.Add(ToInputCategory(category));
            }

            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            return javaScriptSerializer.Serialize(inputCategories);
        }

        private InputCategory ToInputCategory(BundleSettingCategory category)
        {
            InputCategory inputCategory = new InputCategory();

            inputCategory.Name = category.Name;
            inputCategory.Collapsed = category.IsCollapsed;

            inputCategory.Categories = new List<InputCategory>();
            // Categories and Settings are always set, to an empty list when the source has none,
            // so the page never gets null lists.
            if (category.Categories != null && category.Categories.Count > 0)
            {
                foreach (BundleSettingCategory subCategory in category.Categories)
                {
                    InputCategory newInputCategory = ToInputCategory(subCategory);
                    inputCategory.Categories.Add(newInputCategory);
                }
            }

            inputCategory.Settings = new List<Input>();
            if (category.Settings != null && category.Settings.Count > 0)
            {
                foreach (BundleSettingBase setting in category.Settings)
                {
                    Input newInput = ToInput(setting);
                    inputCategory.Settings.Add(newInput);
                }
            }

            return inputCategory;
        }

        private Input ToInput(BundleSettingBase setting)
        {
            Input input = new Input();

            input.Name = setting.Name;
            input.DisplayName = setting.DisplayName;
            input.Description = setting.Description;
            // GetInputType already returns a string, so ToString changes nothing.
            input.Type = GetInputType(setting).ToString();
            input.Value = setting.GetValue();

            if (setting is BundleSelectSetting)
            {
                var bundleSelectSetting = setting as BundleSelectSetting;

                if (bundleSelectSetting.PermittedValues != null && bundleSelectSetting.PermittedValues.Count > 0)
                {
                    // Fixed permitted values take priority over data-bound options.
                    input.Options = setting.PermittedValues.Select(i => i.Value).ToList();
                }
                else if (bundleSelectSetting.DataBoundOptions != null)
                {
                    string optionsSupplierTypeName = bundleSelectSetting.DataBoundOptions.OptionsSupplierTypeName;
                    string optionsSupplierScopedName = bundleSelectSetting.DataBoundOptions.OptionsSupplierScopedName;
                    string optionsPropertyPath = bundleSelectSetting.DataBoundOptions.OptionsPropertyPath;
                    string optionsFilterPath = bundleSelectSetting.DataBoundOptions.OptionsFilterPath;
                    string optionsFilterSetting = bundleSelectSetting.DataBoundOptions.OptionsFilterSetting?.Name;
                    string optionsFilterValue = bundleSelectSetting.DataBoundOptions.OptionsFilterValue;

                    // Type.GetType returns null for a name it cannot resolve, and the setting then
                    // gets no options.
                    Type itemType = Type.GetType(optionsSupplierTypeName);

                    if (itemType != null)
                    {
                        IReferenceableItem item = AstEngineViewModel.GetInstance().AstRootNode.SymbolTable[itemType, optionsSupplierScopedName];

                        if (item != null)
                        {
                            object value = TraversePropertyPath(item, optionsPropertyPath);

                            // Data-bound options are used only when the value is an enumerable;
                            // non-string items are dropped by OfType<string>.
                            if (input.Type == "select")
                            {
                                if (value is System.Collections.IEnumerable)
                                {
                                    input.Options = ((System.Collections.IEnumerable)value).OfType<string>().ToList();
                                }
                            }
                        }
                    }
                }
            }

            return input;
        }

        /// <summary>
        /// Every type not listed here falls back to "string".
        /// </summary>
        private string GetInputType(BundleSettingBase setting)
        {
            if (setting is BundleSelectSetting)
            {
                return "select";
            }
            else if (setting is BundleBooleanSetting)
            {
                return "boolean";
            }
            else if (setting is BundleInt32Setting || setting is BundleInt64Setting)
            {
                return "int";
            }
            else if (setting is BundleStringSetting)
            {
                var stringSetting = setting as BundleStringSetting;
                if (stringSetting.IsMasked)
                {
                    return "maskedString";
                }
                else
                {
                    return "string";
                }
            }

            return "string";
        }

        private object TraversePropertyPath(object baseObject, string propertyPath)
        {
            // Each dot-separated segment is a public property read by reflection; for example
            // "Columns.Names" reads item.Columns and then its Names.
            string[] itemNames = propertyPath.Split('.');
            object element = baseObject;

            foreach (string itemName in itemNames)
            {
                PropertyInfo property = element.GetType().GetProperty(itemName);

                // At an unknown property name the walk stops and returns the last object reached,
                // not null.
                if (property == null)
                {
                    break;
                }
                else
                {
                    // A null property value ends the walk and null is returned.
                    element = property.GetValue(element);
                    if (element == null)
                    {
                        break;
                    }
                }
            }

            return element;
        }

        public void OnNotifyServer(object sender, String changeJson)
        {
            try
            {
                var serializer = new JavaScriptSerializer();
                var changeObject = serializer.Deserialize<ChangeObject>(changeJson);

                // Only top-level bundle settings are searched, with names compared
                // case-insensitively; the first match wins.
                BundleSettingBase setting = BundleFileViewModel.BundleFile.Settings.FirstOrDefault(i => String.Equals(i.Name, changeObject.Name, StringComparison.OrdinalIgnoreCase));

                if (setting != null)
                {
                    setting.SetValue(changeObject.Value);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Private Types

        internal class ChangeObject
        {
            public string Name { get; set; }

            public string Value { get; set; }
        }

        #endregion
    }

    /// <summary>
    /// JSON shape sent to the settings page: categories nest recursively and each holds its own
    /// inputs.
    /// </summary>
    public class InputCategory
    {
        public string Name { get; set; }
        public bool Collapsed { get; set; }
        public List<InputCategory> Categories { get; set; }
        public List<Input> Settings { get; set; }
    }

    public class Input
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Value can be any type, so the serializer writes it as a string, number, boolean or null.
        /// </summary>
        public object Value { get; set; }

        public List<string> Options { get; set; }
    }
}
