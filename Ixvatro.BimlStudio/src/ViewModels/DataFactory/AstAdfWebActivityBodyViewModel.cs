/*
 * Wraps an AstAdfWebActivityBodyNode for the UI and mirrors two of its child collections, Datasets
 * and KeyValues, as collections of child view models that are built the first time they are read.
 * NotifyCollectionPropertyChanged picks a handler by property name, and that handler turns each
 * Add, Remove, Reset or Move change on the node's collection into the same change on the mirror. A
 * mirror only tracks changes once it exists, because its getter builds it from the node's contents
 * at that moment. LinkedServices is passed straight through from the node without wrapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using Ixvatro.Biml.CoreLowerer.SchemaManagement;

using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;

using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfWebActivityBodyViewModel : AstNodeViewModel
    {
        /// <summary>
        /// Both stay null until the matching property getter first runs, and the change handlers
        /// skip their work while they are null.
        /// </summary>
        private ObservableCollection<AstAdfDatasetReferenceViewModel> _datasets = null;
        private ObservableCollection<AstAdfWebActivityKeyValueViewModel> _keyValues = null;

        public AstAdfWebActivityBodyViewModel(AstAdfWebActivityBodyNode astAdfWebActivityBodyNode, ViewModelBase logicalParent, ViewModelBase treeParent)
            : base(astAdfWebActivityBodyNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfWebActivityBodyNode, logicalParent);
        }

        /// <summary>
        /// Returns the view model already registered as the node's PropertyChangeNotificationTarget
        /// if there is one, so a node gets one view model rather than a new one per call; the cast
        /// requires that target to be an AstAdfWebActivityBodyViewModel.
        /// </summary>
        public static AstAdfWebActivityBodyViewModel CreateViewModel(AstAdfWebActivityBodyNode astAdfWebActivityBodyNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            if (astAdfWebActivityBodyNode.PropertyChangeNotificationTarget != null) { return (AstAdfWebActivityBodyViewModel)astAdfWebActivityBodyNode.PropertyChangeNotificationTarget; }
            return new AstAdfWebActivityBodyViewModel(astAdfWebActivityBodyNode, logicalParent, treeParent);
        }

        /// <summary>
        /// Values that are not dataset reference nodes are ignored, and so is a node the mirror
        /// already holds, so a repeated notification cannot add a second entry; the new entry is
        /// inserted at the node's index, then selected and expanded.
        /// </summary>
        protected void OnAddToDatasets(int index, object value)
        {
            AstAdfDatasetReferenceNode castedFrameworkItem = value as AstAdfDatasetReferenceNode;

            if ((castedFrameworkItem != null) && (!_datasets.Any(i => i.AstAdfDatasetReferenceNode == castedFrameworkItem)))
            {
                AstAdfDatasetReferenceViewModel item = AstAdfDatasetReferenceViewModel.CreateViewModel(castedFrameworkItem, this, this);
                if (item != null)
                {
                    _datasets.Insert(index, item);
                    item.IsSelected = true;
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Finds the entry by node reference rather than by index.
        /// </summary>
        protected void OnRemoveFromDatasets(object value)
        {
            AstAdfDatasetReferenceViewModel itemToRemove = _datasets.FirstOrDefault(item => item.AstAdfDatasetReferenceNode == value);

            if (itemToRemove != null)
            {
                int i = _datasets.IndexOf(itemToRemove);
                // Deleting runs on the entry before it leaves the collection.
                itemToRemove.Deleting();
                _datasets.Remove(itemToRemove);
                // Moves selection to the entry that now fills the gap, or to the new last entry:
                // with three entries, removing index 2 leaves two, so i becomes 1; removing the
                // only entry makes i -1 and nothing is selected.
                if (i >= _datasets.Count)
                {
                    i = _datasets.Count - 1;
                }
                if (i >= 0)
                {
                    _datasets[i].IsSelected = true;
                }
            }
        }

        protected void OnResetDatasets()
        {
            // Walks from the end so that each removal leaves the entries not yet visited at their
            // indexes, and Deleting runs on every entry before it goes.
            for(int i = _datasets.Count-1; i >= 0; i--)
            {
                AstAdfDatasetReferenceViewModel item = _datasets[i];
                if (item != null)
                {
                    item.Deleting();
                    _datasets.Remove(item);
                }
            }
        }

        protected void OnMoveDatasets(int index1, int index2)
        {
            // Uses the node collection's indexes as they are, which holds only while the mirror
            // keeps the same order as the node's collection.
            _datasets.Move(index1, index2);
        }

        /// <summary>
        /// Same rules as OnAddToDatasets, applied to key value nodes and the KeyValues mirror.
        /// </summary>
        protected void OnAddToKeyValues(int index, object value)
        {
            AstAdfWebActivityKeyValueNode castedFrameworkItem = value as AstAdfWebActivityKeyValueNode;

            if ((castedFrameworkItem != null) && (!_keyValues.Any(i => i.AstAdfWebActivityKeyValueNode == castedFrameworkItem)))
            {
                AstAdfWebActivityKeyValueViewModel item = AstAdfWebActivityKeyValueViewModel.CreateViewModel(castedFrameworkItem, this, this);
                if (item != null)
                {
                    _keyValues.Insert(index, item);
                    item.IsSelected = true;
                    item.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Same steps as OnRemoveFromDatasets: remove by node reference, then select the entry at
        /// the same index or the new last one.
        /// </summary>
        protected void OnRemoveFromKeyValues(object value)
        {
            AstAdfWebActivityKeyValueViewModel itemToRemove = _keyValues.FirstOrDefault(item => item.AstAdfWebActivityKeyValueNode == value);

            if (itemToRemove != null)
            {
                int i = _keyValues.IndexOf(itemToRemove);
                itemToRemove.Deleting();
                _keyValues.Remove(itemToRemove);
                if (i >= _keyValues.Count)
                {
                    i = _keyValues.Count - 1;
                }
                if (i >= 0)
                {
                    _keyValues[i].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Clears the mirror from the end, calling Deleting on each entry as it goes.
        /// </summary>
        protected void OnResetKeyValues()
        {
            for(int i = _keyValues.Count-1; i >= 0; i--)
            {
                AstAdfWebActivityKeyValueViewModel item = _keyValues[i];
                if (item != null)
                {
                    item.Deleting();
                    _keyValues.Remove(item);
                }
            }
        }

        protected void OnMoveKeyValues(int index1, int index2)
        {
            _keyValues.Move(index1, index2);
        }

        private void InitializeViewModel(AstAdfWebActivityBodyNode astAdfWebActivityBodyNode, ViewModelBase logicalParent)
        {
            // Every property getter and change handler reads the node through this property.
            AstAdfWebActivityBodyNode = astAdfWebActivityBodyNode;
        }

        [Browsable(false)]
        public AstAdfWebActivityBodyNode AstAdfWebActivityBodyNode { get; private set; }

        [Category("Read Only")]
        [Description("Specifies an array of Linked Lists that are referenced by the web activity")]
        [Browsable(false)]
        [DisplayName("Linked Services")]
        public ObservableCollection<AstAdfLinkedServiceReferenceNode> LinkedServices { get { return AstAdfWebActivityBodyNode.LinkedServices; } }

        [Category("Read Only")]
        [Description("Specifies an array of Datasets that are referenced by the web activity")]
        [Browsable(false)]
        [DisplayName("Datasets")]
        public ObservableCollection<AstAdfDatasetReferenceViewModel> Datasets
        {
            get
            {
                // On first read, creates one view model per dataset node in the node's current
                // order; after that the change handlers keep it in step instead of rebuilding it.
                if (_datasets == null)
                {
                    _datasets = new ObservableCollection<AstAdfDatasetReferenceViewModel>();

                    foreach (AstAdfDatasetReferenceNode item in AstAdfWebActivityBodyNode.Datasets)
                    {
                        _datasets.Add(AstAdfDatasetReferenceViewModel.CreateViewModel(item, this, this));
                    }
                }
                return _datasets;
            }
        }

        [Category("Read Only")]
        [Description("Specifies the contents of the payload to be sent to the endpoint.")]
        [Browsable(false)]
        [DisplayName("Key Values")]
        public ObservableCollection<AstAdfWebActivityKeyValueViewModel> KeyValues
        {
            get
            {
                // Built on first read from the node's key value nodes in order, the same way as
                // Datasets.
                if (_keyValues == null)
                {
                    _keyValues = new ObservableCollection<AstAdfWebActivityKeyValueViewModel>();

                    foreach (AstAdfWebActivityKeyValueNode item in AstAdfWebActivityBodyNode.KeyValues)
                    {
                        _keyValues.Add(AstAdfWebActivityKeyValueViewModel.CreateViewModel(item, this, this));
                    }
                }
                return _keyValues;
            }
        }

        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // The two names are checked separately, and the base implementation runs afterwards
            // for every property name.
            if (propertyName == @"Datasets") { Datasets_CollectionChanged(sender, e); }
            if (propertyName == @"KeyValues") { KeyValues_CollectionChanged(sender, e); }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void Datasets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // With no mirror yet, the change is dropped, which loses nothing because the getter
            // will build from the node's current contents.
            if (_datasets != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Each added item goes to the starting index plus its position in
                        // NewItems: two items added at index 3 land at 3 and 4.
                        int index = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                        {
                            OnAddToDatasets(index, item);
                            index++;
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Each old item is matched by node reference, so the event's
                        // OldStartingIndex is not used here.
                        foreach (var item in e.OldItems)
                        {
                            OnRemoveFromDatasets(item);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        OnResetDatasets();
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // Only the starting indexes are passed on, so this moves the one entry at
                        // OldStartingIndex to NewStartingIndex.
                        int oldIndex = e.OldStartingIndex;
                        int newIndex = e.NewStartingIndex;
                        OnMoveDatasets(oldIndex, newIndex);
                        break;
                }
            }
        }
        /// <summary>
        /// Follows the same Add, Remove, Reset and Move steps as Datasets_CollectionChanged,
        /// applied to the KeyValues mirror.
        /// </summary>
        private void KeyValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_keyValues != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Two key values added at starting index 5 are inserted at 5 and 6.
                        int index = e.NewStartingIndex;
                        foreach (var item in e.NewItems)
                        {
                            OnAddToKeyValues(index, item);
                            index++;
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in e.OldItems)
                        {
                            OnRemoveFromKeyValues(item);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        OnResetKeyValues();
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // As with Datasets, only the entry at OldStartingIndex is moved, to
                        // NewStartingIndex.
                        int oldIndex = e.OldStartingIndex;
                        int newIndex = e.NewStartingIndex;
                        OnMoveKeyValues(oldIndex, newIndex);
                        break;
                }
            }
        }
    }
}
