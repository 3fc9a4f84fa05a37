/*
 * Shows an application settings object through a user control. Assigning Settings builds a
 * SettingsViewModel from it and makes that the control's data context. Setting FilterText pushes
 * the text into each group under the root setting group and re-runs name filtering there.
 */
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.Settings
{
    public partial class SettingsEditor : UserControl
    {
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(ApplicationSettingsBase), typeof(SettingsEditor), new FrameworkPropertyMetadata(OnSettingsChanged));

        private SettingsViewModel _settingsViewModel;
        private string _filterText;

        public SettingsEditor()
            : base()
        {
            InitializeComponent();
        }

        public ApplicationSettingsBase Settings
        {
            get { return (ApplicationSettingsBase)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var settingsEditor = d as SettingsEditor;
            if (settingsEditor != null)
            {
                var settings = e.NewValue as ApplicationSettingsBase;
                settingsEditor._settingsViewModel = SettingsViewModel.Load(settings);
                // SetCurrentValue changes the data context without replacing any binding that may
                // be set on it.
                settingsEditor.SetCurrentValue(FrameworkElement.DataContextProperty, settingsEditor._settingsViewModel);
            }
        }

        [Browsable(false)]
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                // There is no equality check, so every assignment, even of the same text, re-runs
                // the filter.
                _filterText = value;
                FilterAssets();
            }
        }

        private void FilterAssets()
        {
            // Before Settings is assigned, or when there is no root group, the text is only stored
            // and nothing is filtered.
            if (_settingsViewModel != null && _settingsViewModel.RootSettingGroup != null)
            {
                foreach (GroupViewModelBase group in _settingsViewModel.RootSettingGroup.FilterCollection)
                {
                    group.FilterText = FilterText;
                    group.Filter(FilterType.Name, true);
                }
            }
        }
    }
}
