/*
 * Tree node view model for a file, folder or drive, used to show a checkable file system tree.
 * Children are loaded lazily the first time Subitems is read. Files whose extension is not in the
 * filter list are skipped, and each child gets this node as its ParentItem. Checking is tri-state:
 * setting IsSelected pushes the value down to the descendants, and each change asks the parent to
 * recompute its own state from its children, which climbs toward the root. Expanding a node also
 * expands all of its ancestors.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Ixvatro.Windows.Controls.Dialogs.FileFolderSelector
{
    public class FileFolderItem : INotifyPropertyChanged
    {
        #region Fields

        private readonly FileType _fileType;
        private FileFolderItem _parentItem;
        private readonly FileSystemInfo _fileSystemInfo;
        private readonly Collection<string> _fileFilters;
        private bool _expanded;
        /// <summary>
        /// Null means the children are mixed. A new node starts unchecked.
        /// </summary>
        private bool? _selected = false;
        /// <summary>
        /// Stays null until Subitems is first read. After that the list is never reloaded.
        /// </summary>
        private ObservableCollection<FileFolderItem> _subItems;

        #endregion //Fields

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        private FileFolderItem(Collection<string> fileFilters)
        {
            _fileFilters = fileFilters;
        }

        public FileFolderItem(FileSystemInfo info, Collection<string> fileFilters)
            : this(fileFilters)
        {
            _fileSystemInfo = info;

            // A DirectoryInfo or FileInfo is classed by its Directory attribute alone. Drives come
            // only from the DriveInfo constructor.
            _fileType = (_fileSystemInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory ? FileType.Folder : FileType.File;
        }

        public FileFolderItem(DriveInfo driveInfo, Collection<string> fileFilters)
            : this(fileFilters)
        {
            _fileSystemInfo = driveInfo.RootDirectory;
            _fileType = FileType.Drive;
        }

        #endregion // Constructors
        
        private void PopulateSubitems()
        {
            // Created before the listing starts, so an access-denied folder or a plain file still
            // ends up with an empty, non-null list and is not listed again.
            _subItems = new ObservableCollection<FileFolderItem>();

            if ((_fileSystemInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                try
                {
                    FileSystemInfo[] folders = ((DirectoryInfo)_fileSystemInfo).GetFileSystemInfos();

                    if (folders.Length != 0)
                    {
                        foreach (FileSystemInfo folder in folders)
                        {
                            var subitem = new FileFolderItem(folder, _fileFilters);
                            
                            // Filtered files are dropped here, so they never appear as children
                            // and never count toward the parent's check state.
                            if (subitem.IsFiltered)
                                continue;

                            subitem.ParentItem = this;
                            _subItems.Add(subitem);
                        }
                    }
                }
                catch (UnauthorizedAccessException) {}
            }
        }

        #region Properties

        public string Name { get { return _fileSystemInfo.Name; } }
        public string FullName { get { return _fileSystemInfo.FullName; } }

        private enum FileType
        {
            Drive,
            Folder,
            File
        }

        public bool IsDrive { get { return _fileType == FileType.Drive; } }
        public bool IsFolder { get { return FileType.Folder == _fileType; } }
        public bool IsFile { get { return FileType.File == _fileType; } }

        /// <summary>
        /// True only for files whose extension matches none of the filters, compared
        /// case-insensitively. Extension includes the dot, so a filter of ".txt" keeps "a.TXT". A
        /// null filter list keeps every file, while an empty list drops every file. Folders and
        /// drives are never filtered.
        /// </summary>
        [Browsable(false)]
        public bool IsFiltered
        {
            get { return IsFile && (_fileFilters != null) && !_fileFilters.Any(filter => _fileSystemInfo.Extension.Equals(filter, StringComparison.CurrentCultureIgnoreCase)); }
        }

        public FileFolderItem ParentItem
        {
            get { return _parentItem; }
            set { _parentItem = value; }
        }
        
        public ObservableCollection<FileFolderItem> Subitems
        {
            get
            {
                if (_subItems == null)
                    PopulateSubitems();

                return _subItems;
            }
        }

        public bool? IsSelected
        {
            get { return _selected; }
            set { SetIsSelected(value, true, true); }
        }

        /// <summary>
        /// Returns early when the value is unchanged, which stops the propagation both up and down.
        /// A non-null value is copied to every child with updateParent false, so this node asks its
        /// parent to reverify once rather than once per child. Reading each child's Subitems loads
        /// the whole subtree below. A null value leaves the children untouched.
        /// </summary>
        private void SetIsSelected(bool? value, bool updateChildren, bool updateParent)
        {
            if (_selected == value)
                return;

            _selected = value;

            if (updateChildren && _selected.HasValue)
            {
                foreach (var item in Subitems)
                {
                    item.SetIsSelected(_selected, true, false);
                }
            }

            if (updateParent && _parentItem != null)
                _parentItem.VerifyCheckState();

            OnPropertyChanged("IsSelected");
        }

        /// <summary>
        /// Takes the first child's state and switches to null at the first child that differs.
        /// Children true, true give true; true, true, false give null; no children give null. The
        /// result is applied without touching the children and is then passed on upward.
        /// </summary>
        private void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Subitems.Count; ++i)
            {
                bool? current = Subitems[i].IsSelected;
                if (i == 0)
                    state = current;

                else
                    if (state != current)
                    {
                        state = null;
                        break;
                    }
            }

            SetIsSelected(state, false, true);
        }

        public bool IsExpanded
        {
            get { return _expanded; }
            set
            {
                // Collapsing affects only this node; its ancestors stay open.
                if (_expanded != value)
                {
                    _expanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // need to put this in whether values changed or not to expand the parent tree items
                if (_expanded && _parentItem != null)
                    _parentItem.IsExpanded = true;
            }
        }
        #endregion // Properties

        #region Event Handlers
        
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // Event Handlers
    }
}
