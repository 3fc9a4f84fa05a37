using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Windows.Controls.Settings
{
    /// <summary>
    /// The settings tree shown by the settings editor: a root group holding one group per category, each holding one
    /// setting per property of the application settings. A changed setting value is written back to the settings.
    /// </summary>
    public class SettingsViewModel
    {
        /// <summary>
        /// Category of properties that carry no CategoryAttribute.
        /// </summary>
        private const string DefaultCategory = "Misc";

        private readonly ApplicationSettingsBase _settings;

        private SettingsViewModel(ApplicationSettingsBase settings)
        {
            _settings = settings;
            RootSettingGroup = new SettingGroupViewModel(null) { Name = string.Empty };
        }

        /// <summary>
        /// Gets the root group; its children are the category groups.
        /// </summary>
        public SettingGroupViewModel RootSettingGroup { get; private set; }

        /// <summary>
        /// Builds the tree for <paramref name="settings"/>. Null settings give an empty tree.
        /// </summary>
        public static SettingsViewModel Load(ApplicationSettingsBase settings)
        {
            var settingsViewModel = new SettingsViewModel(settings);
            if (settings == null)
            {
                return settingsViewModel;
            }

            var properties = settings.Properties.Cast<SettingsProperty>().OrderBy(property => property.Name);
            foreach (var categoryProperties in properties.GroupBy(property => GetCategory(settings, property)).OrderBy(group => group.Key))
            {
                var group = new SettingGroupViewModel(settingsViewModel.RootSettingGroup) { Name = categoryProperties.Key };
                settingsViewModel.RootSettingGroup.FilterCollection.Add(group);

                foreach (SettingsProperty property in categoryProperties)
                {
                    var setting = new SettingViewModel(group)
                    {
                        Name = property.Name,
                        DataType = property.PropertyType,
                        Value = settings[property.Name],
                        DefaultValue = property.DefaultValue,
                        IsReadOnly = property.IsReadOnly
                    };
                    setting.PropertyChanged += settingsViewModel.OnSettingPropertyChanged;
                    group.FilterCollection.Add(setting);
                }
            }

            return settingsViewModel;
        }

        private static string GetCategory(ApplicationSettingsBase settings, SettingsProperty property)
        {
            PropertyInfo propertyInfo = settings.GetType().GetProperty(property.Name);
            var category = propertyInfo == null ? null : propertyInfo.GetCustomAttributes(typeof(CategoryAttribute), true).OfType<CategoryAttribute>().FirstOrDefault();
            return category != null ? category.Category : DefaultCategory;
        }

        private void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var setting = (SettingViewModel)sender;
            if (e.PropertyName == "Value" && !setting.IsReadOnly)
            {
                _settings[setting.Name] = setting.Value;
            }
        }
    }
}
