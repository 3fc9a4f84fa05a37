using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs.FileFolderSelector
{
    /// <summary>
    /// Interaction logic for FileFolderSelectorControl.xaml
    /// </summary>
    public partial class FileFolderSelectorControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFolderSelectorControl"/> class.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public FileFolderSelectorControl(Collection<string> filters)
            : this()
        {
            // The parameterless constructor runs first, so the tree is built once with an empty
            // filter collection and then rebuilt here. The Filters property keeps that empty
            // collection; only the tree uses these filters.
            this.PopulateDrives(filters);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileFolderSelectorControl"/> class.
        /// </summary>
        public FileFolderSelectorControl()
        {
            // Drives must exist before the Filters value below is set, because that raises
            // OnFiltersChanged, which clears and refills Drives.
            this.Drives = new ObservableCollection<FileFolderItem>();
            this.InitializeComponent();

            // Going from the default null to a new collection counts as a change, so this call
            // fills the tree through OnFiltersChanged.
            this.SetValue(FiltersProperty, new Collection<string>());
        }
        #endregion

        #region FiltersDependencyProperty
        /// <summary>
        /// Identified the <see cref="Filters"/> dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="Filters"/> dependency property.</returns>
        public static readonly DependencyProperty FiltersProperty =
            DependencyProperty.Register(
            "Filters",
            typeof(Collection<string>),
            typeof(FileFolderSelectorControl),
            new FrameworkPropertyMetadata(OnFiltersChanged));

        /// <summary>
        /// Gets or sets the Filters.
        /// </summary>
        /// <value>
        /// The filters.
        /// </value>
        public Collection<string> Filters
        {
            get
            {
                return (Collection<string>)GetValue(FiltersProperty);
            }
            set
            {
                SetValue(FiltersProperty, value);
            }
        }

        /// <summary>
        /// Called when <see cref="Filters"/> property is changed.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnFiltersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FileFolderSelectorControl fileFolderSelectorControl = o as FileFolderSelectorControl;
            // NewValue is null when Filters is set to null; it is passed on to the items
            // unchanged.
            Collection<string> fileFilters = (Collection<string>)e.NewValue;

            if (fileFolderSelectorControl != null)
            {
                fileFolderSelectorControl.PopulateDrives(fileFilters);
            }
        }
        #endregion

        /// <summary>
        /// Gets the roots drives.
        /// </summary>
        /// <value>The drives.</value>
        public ObservableCollection<FileFolderItem> Drives { get; private set; }

        /// <summary>
        /// Populates the drive view.
        /// </summary>
        /// <param name="fileFilters">The file filters.</param>
        private void PopulateDrives(Collection<string> fileFilters)
        {
            // Every rebuild replaces all items, so ticks and expansion state are lost whenever
            // Filters is replaced.
            Drives.Clear();

            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                // Only fixed drives that report ready are listed. Removable, network and optical
                // drives never appear.
                if (driveInfo.DriveType == DriveType.Fixed && driveInfo.IsReady)
                {
                    var driveItem = new FileFolderItem(driveInfo, fileFilters);
                    Drives.Add(driveItem);
                }
            }
        }

        /// <summary>
        /// Gets the selected file paths.
        /// </summary>
        public ICollection<string> SelectedItemNames
        {
            get
            {
                // A new list is built on each read, so callers get a snapshot of the ticks at that
                // moment.
                var selectedItems = new List<string>();
                DrillIntoSubitems(Drives, selectedItems);

                return selectedItems;
            }
        }

        /// <summary>
        /// Drills into subitems.
        /// </summary>
        /// <param name="subitems">The sub items.</param>
        /// <param name="selectedItems">The selected items.</param>
        private static void DrillIntoSubitems(IEnumerable<FileFolderItem> subitems, ICollection<string> selectedItems)
        {
            foreach (FileFolderItem item in subitems)
            {
                // IsSelected is three-state. True lists the item and still descends, so ticked
                // descendants of a ticked folder are listed too. Null (partly ticked) descends
                // without listing the item. False skips the whole subtree.
                if (item.IsSelected == true)
                {
                    selectedItems.Add(item.FullName);
                    DrillIntoSubitems(item.Subitems, selectedItems);
                }
                else if (item.IsSelected == null)
                {
                    DrillIntoSubitems(item.Subitems, selectedItems);
                }
            }
        }

        /// <summary>
        /// Populates the selected item paths.
        /// </summary>
        /// <param name="names">The names.</param>
        public void PopulateSelectedItemNames(IEnumerable<string> names)
        {
            //first deselect all items
            foreach (string selectedItemName in SelectedItemNames)
            {
                // SelectedItemNames returned a fresh list, so clearing IsSelected here does not
                // change the collection being looped over.
                FileFolderItem item = GetItem(selectedItemName);
                if (item != null)
                {
                    item.IsSelected = false;
                }
            }

            //now select all the appropriate items
            foreach (string name in names)
            {
                // Names that do not resolve to an item in the current tree are skipped.
                FileFolderItem item = GetItem(name);
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Gets an item at a given path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>A <see cref="FileFolderItem"/> at a given path.</returns>
        private FileFolderItem GetItem(string path)
        {
            //split path into proper pieces
            char[] portionSeparator = { Path.DirectorySeparatorChar };
            // The path needs at least one non-empty segment, or portions[0] below throws. For
            // example, "C:\Data\a.txt" gives "C:", "Data", "a.txt". Only DirectorySeparatorChar
            // splits, so '/' stays inside a segment.
            string[] portions = path.Split(portionSeparator, StringSplitOptions.RemoveEmptyEntries);

            //drill into each available drive view to locate port
            FileFolderItem item = null;
            foreach (FileFolderItem rootItem in Drives)
            {
                // A drive item's name is cut at its first separator, so "C:\" compares as "C:".
                // The comparison is ordinal and case-sensitive, so "c:" does not match.
                if (rootItem.Name.Substring(0, rootItem.Name.IndexOf(Path.DirectorySeparatorChar)).Equals(portions[0]))
                {
                    item = rootItem;
                    break;
                }
            }

            //parse through rest of portions
            int i = 1;
            while (i < portions.Length && item != null)
            {
                try
                {
                    // Each later segment must equal a child's Name exactly, including case.
                    // SingleOrDefault runs immediately, so the lambda sees the current value of i.
                    item = item.Subitems.SingleOrDefault(item1 => item1.Name.Equals(portions[i]));
                }
                catch (InvalidOperationException)
                {
                    //will be thrown if SingleOrDefault is threated with multiple matches, treat as no match found
                    item = null;
                }

                i++;
            }

            // Null when the drive or any segment is not found, or when a segment matches more than
            // one child.
            return item;
        }

        /// <summary>
        /// Expands to path in the <see cref="FileFolderSelectorControl"/> control.
        /// </summary>
        /// <param name="path">The path.</param>
        public void ExpandToPath(string path)
        {
            FileFolderItem item = GetItem(path);
            if (item != null)
            {
                // Only the item at the path is expanded; its ancestors are left as they are.
                item.IsExpanded = true;
            }
        }

        /// <summary>
        /// A bubbling event; handlers are added through the CheckBoxClick wrapper below.
        /// </summary>
        public static readonly RoutedEvent CheckBoxClickEvent = EventManager.RegisterRoutedEvent
            ("CheckBoxClick",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(FileFolderSelectorControl));

        ///<summary>

        /// A CLR event wrapper

        ///</summary>

        public event RoutedEventHandler CheckBoxClick
        {
            add { AddHandler(CheckBoxClickEvent, value); }
            remove { RemoveHandler(CheckBoxClickEvent, value); }
        }
    }
}
