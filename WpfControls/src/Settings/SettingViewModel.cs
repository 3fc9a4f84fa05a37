/*
 * Holds one setting's name, type, value, default and read-only flag as a view model that raises a
 * change notification whenever one of those properties actually changes. It also implements
 * IEditableObject so a name edit can be started, committed or rolled back: BeginEdit remembers the
 * current name, EndEdit drops that copy, and CancelEdit restores it. All three edit methods act
 * only when IsEditEligible is true. EndEdit and CancelEdit also need an edit in progress, so
 * calling them out of order does nothing.
 */
using System;
using System.ComponentModel;
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Utility.Naming;

namespace Ixvatro.Windows.Controls.Settings
{
    public class SettingViewModel : ViewModelBase, IReferenceableViewModel, IEditableObject, INamedObject
    {
        private string _name;
        private Type _dataType;
        private Object _value;
        private bool _isReadOnly;
        private Object _defaultValue;
        private bool _editing;

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; OnPropertyChanged("Name"); } }
        }

        public Type DataType
        {
            get { return _dataType; }
            set { if (_dataType != value) { _dataType = value; OnPropertyChanged("DataType"); } }
        }

        public Object Value
        {
            get { return _value; }
            // The comparison is on object references, so assigning a separately boxed value equal
            // to the current one still counts as a change and raises the notification.
            set { if (_value != value) { _value = value; OnPropertyChanged("Value"); } }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { if (_isReadOnly != value) { _isReadOnly = value; OnPropertyChanged("IsReadOnly"); } }
        }

        public Object DefaultValue
        {
            get { return _defaultValue; }
            set { if (_defaultValue != value) { _defaultValue = value; OnPropertyChanged("DefaultValue"); } }
        }

        public string ScopedName { get; private set; } //NOTE: this is set only initially

        public bool IsEditEligible { get; private set; } //NOTE: this is set only initially

        private bool _isFiltered;
        [Browsable(false)]
        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                if (_isFiltered != value)
                {
                    _isFiltered = value;
                    OnPropertyChanged("IsFiltered");
                }
            }
        }

        [Browsable(false)]
        public bool IsInEditMode
        {
            get { return _editing; }
            // Private setter: the flag moves only through BeginEdit, EndEdit and CancelEdit.
            private set
            {
                if (_editing != value)
                {
                    _editing = value;
                    OnPropertyChanged("IsInEditMode");
                }
            }
        }

        /// <summary>
        /// Name captured by BeginEdit for CancelEdit to restore; reset to empty after each commit
        /// or cancel.
        /// </summary>
        private string _cachedName = string.Empty;

        public SettingViewModel(ViewModelBase treeParent)
            : base(treeParent)
        {
            ScopedName = null;
            // Both start unset, and their setters are private, so only this class can change them.
            IsEditEligible = false;
        }

        #region IEditableObject Implementation

        public void BeginEdit()
        {
            if (IsEditEligible)
            {
                _cachedName = Name;
                IsInEditMode = true;
            }
        }

        public void EndEdit()
        {
            if (IsEditEligible && IsInEditMode)
            {
                _cachedName = string.Empty;
                IsInEditMode = false;
            }
        }

        public void CancelEdit()
        {
            if (IsEditEligible && IsInEditMode)
            {
                if (_cachedName != null)
                {
                    Name = _cachedName;
                }
                
                _cachedName = string.Empty;
                IsInEditMode = false;
            }
        }

        #endregion
    }
}
