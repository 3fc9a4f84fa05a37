/*
 * A dialog whose code-behind supplies two lists to its markup: assemblies read from the global
 * assembly cache and type libraries read from the registry. Five boolean dependency properties,
 * named for tabs and all defaulting to true, are exposed for the markup to bind to. SelectedItems
 * is a list object that stays the same for the dialog's whole lifetime. Both lists are queried
 * again on every property read rather than cached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ixvatro.Utility.ComTypeLib;
using Ixvatro.Utility.Gac;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for AssemblyPickerDialog.xaml
    /// </summary>
    public partial class AssemblyPickerDialog : Dialog
    {
        #region Dependency Properties

        /// <summary>
        /// Each flag is registered with a default of true, so all five are on unless a caller or
        /// the markup sets one to false.
        /// </summary>
        public static readonly DependencyProperty ShowNetTabProperty = DependencyProperty.Register("ShowNetTab", typeof(bool), typeof(AssemblyPickerDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowComTabProperty = DependencyProperty.Register("ShowComTab", typeof(bool), typeof(AssemblyPickerDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowProjectsTabProperty = DependencyProperty.Register("ShowProjectsTab", typeof(bool), typeof(AssemblyPickerDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowBrowseTabProperty = DependencyProperty.Register("ShowBrowseTab", typeof(bool), typeof(AssemblyPickerDialog), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowRecentTabProperty = DependencyProperty.Register("ShowRecentTab", typeof(bool), typeof(AssemblyPickerDialog), new PropertyMetadata(true));

        #endregion

        #region Constructors

        public AssemblyPickerDialog()
        {
            // Created before InitializeComponent so that any binding evaluated while the markup
            // loads sees a list rather than null; the setter is private, so outside code can
            // change the contents but never swap the instance.
            SelectedItems = new List<object>();

            InitializeComponent();
        }

        #endregion

        #region Public Methods

        #region Dependency Properties

        public bool ShowNetTab
        {
            get { return (bool)GetValue(ShowNetTabProperty); }
            set { SetValue(ShowNetTabProperty, value); }
        }

        public bool ShowComTab
        {
            get { return (bool)GetValue(ShowComTabProperty); }
            set { SetValue(ShowComTabProperty, value); }
        }

        public bool ShowProjectsTab
        {
            get { return (bool)GetValue(ShowProjectsTabProperty); }
            set { SetValue(ShowProjectsTabProperty, value); }
        }

        public bool ShowBrowseTab
        {
            get { return (bool)GetValue(ShowBrowseTabProperty); }
            set { SetValue(ShowBrowseTabProperty, value); }
        }

        public bool ShowRecentTab
        {
            get { return (bool)GetValue(ShowRecentTabProperty); }
            set { SetValue(ShowRecentTabProperty, value); }
        }

        #endregion

        #region Non-Dependency Properties

        public IEnumerable<AssemblyInfo> AssemblyList
        {
            get
            {
                // Nothing is cached, so every read of AssemblyList calls GetAllAssemblies again
                // and repeats the cache query.
                return GlobalAssemblyCache.GetAllAssemblies();
            }
        }

        public List<object> SelectedItems { get; private set; }

        public IEnumerable<TypeLibrary> TypeLibraries
        {
            // GetAllFromRegistry is called on every read of the property, while the Where filter
            // runs lazily when the result is enumerated; entries whose FullName is null or empty
            // are dropped.
            get { return TypeLibraryStore.GetAllFromRegistry().Where(item => !string.IsNullOrEmpty(item.FullName)); }
        }

        #endregion

        #endregion
    }
}
