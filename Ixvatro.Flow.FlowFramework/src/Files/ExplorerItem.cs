using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Files
{
    /// <summary>
    /// An entry shown in the project explorer: its display name, the logical folder it is listed
    /// under, and whether it can be edited.
    /// </summary>
    public abstract class ExplorerItem : VulcanNotifyPropertyChanged
    {
        private string _logicalDisplayFolder;
        private bool _isReadOnly;

        public abstract string Name { get; set; }

        public string LogicalDisplayFolder
        {
            get { return _logicalDisplayFolder; }
            set
            {
                if (_logicalDisplayFolder != value)
                {
                    string oldValue = _logicalDisplayFolder;
                    _logicalDisplayFolder = value;
                    VulcanOnPropertyChanged("LogicalDisplayFolder", oldValue, _logicalDisplayFolder);
                }
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    bool oldValue = _isReadOnly;
                    _isReadOnly = value;
                    VulcanOnPropertyChanged("IsReadOnly", oldValue, _isReadOnly);
                }
            }
        }

        /// <summary>
        /// Takes over the explorer settings of the item this one replaces.
        /// </summary>
        public virtual void CopyMetadata(ExplorerItem originalItem)
        {
            if (originalItem != null)
            {
                LogicalDisplayFolder = originalItem.LogicalDisplayFolder;
                IsReadOnly = originalItem.IsReadOnly;
            }
        }
    }
}
