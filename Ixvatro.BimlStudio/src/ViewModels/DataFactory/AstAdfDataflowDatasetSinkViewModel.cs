/*
 * Exposes a dataflow dataset sink node to the designer. Scalar settings such as the allow flags,
 * table action, duplicate-column skipping and input stream read and write straight through to the
 * node. Column mappings are instead mirrored as a collection of child view models, built lazily
 * the first time ColumnMappings is read. After that, change notifications for the node's
 * ColumnMappings arrive through NotifyCollectionPropertyChanged and are routed by action to the
 * add, remove, reset and move handlers, which keep the mirror in the node's order. Notifications
 * that arrive before the first read are dropped, because the later build copies the node's current
 * contents anyway.
 */
using Ixvatro.Windows.Controls.ViewModel;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.VisualStudioExtensionInterop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Windows.Controls.Common;
using System.Collections.ObjectModel;
using Ixvatro.Windows.KeyBinding;
using Ixvatro.Languages.Biml;
using Ixvatro.Windows.Controls;
using Ixvatro.Windows.Controls.PropertyGrid;
using System.Linq;
using Ixvatro.Windows.Controls.Editors;
using Ixvatro.Windows.Controls.AutoFilter;
using System.Collections.Specialized;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfDataflowDatasetSinkViewModel : AstAdfDataflowDatasetBaseViewModel
    {
        /// <summary>
        /// The base constructor runs first, so the typed AstAdfDataflowDatasetSinkNode property
        /// stays null until InitializeViewModel runs here.
        /// </summary>
        public AstAdfDataflowDatasetSinkViewModel(AstAdfDataflowDatasetSinkNode astAdfDataflowDatasetSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(astAdfDataflowDatasetSinkNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfDataflowDatasetSinkNode, logicalParent);
        }
        /// <summary>
        /// When the node already has a PropertyChangeNotificationTarget, that object is reused
        /// instead of wrapping the node again. If that target is not a sink view model, the cast
        /// throws InvalidCastException.
        /// </summary>
        public static AstAdfDataflowDatasetSinkViewModel CreateViewModel(AstAdfDataflowDatasetSinkNode astAdfDataflowDatasetSinkNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            return astAdfDataflowDatasetSinkNode.PropertyChangeNotificationTarget != null ?
                (AstAdfDataflowDatasetSinkViewModel)astAdfDataflowDatasetSinkNode.PropertyChangeNotificationTarget :
                new AstAdfDataflowDatasetSinkViewModel(astAdfDataflowDatasetSinkNode, logicalParent, treeParent);
        }
        /// <summary>
        /// The mirror of the node's ColumnMappings, which stays null until the ColumnMappings
        /// getter first runs. The handlers below are reached through
        /// ColumnMappings_CollectionChanged only after it has checked that this is non-null.
        /// </summary>
        private ObservableCollection<AstAdfDataflowComponentColumnBaseViewModel> _columnMappings;
        
        protected void OnAddToColumnMappings(int index, object value)
        {
            // Values that are not column nodes turn into null here and are ignored.
            var castedFrameworkItem = value as AstAdfDataflowComponentColumnBaseNode;
            if (castedFrameworkItem != null)
            {
                // Skips a node that already has a view model in the mirror, so a repeated
                // notification for the same mapping does not add it twice.
                if (!_columnMappings.Any(i => i.AstAdfDataflowComponentColumnBaseNode == castedFrameworkItem))
                {
                    var itemViewModel = AstAdfDataflowComponentColumnBaseViewModel.CreateViewModel(castedFrameworkItem, this, this);
                    // A null result from CreateViewModel leaves the mirror unchanged, and nothing
                    // is inserted at this index.
                    if (itemViewModel != null)
                    {
                        _columnMappings.Insert(index, itemViewModel);
                        // The newly added mapping becomes selected and expanded, so it stands out
                        // in the tree.
                        itemViewModel.IsSelected = true;
                        itemViewModel.IsExpanded = true;
                    }
                }
            }
        }
        
        protected void OnRemoveFromColumnMappings(object value)
        {
            // Matches by reference against the node each view model wraps. A value with no view
            // model in the mirror is ignored.
            var item = _columnMappings.FirstOrDefault(candidate => candidate.AstAdfDataflowComponentColumnBaseNode == value);
            if (item != null)
            {
                var index = _columnMappings.IndexOf(item);
                // Deleting is called while the item is still in the collection, before it is
                // removed.
                item.Deleting();
                _columnMappings.Remove(item);
                // Moves the selection to a neighbour of the removed item. For example, removing
                // index 2 of three items leaves two, so the index is clamped to 1. Removing the
                // only item gives -1, and nothing is selected.
                if (index >= _columnMappings.Count)
                {
                    index = _columnMappings.Count - 1;
                }
                if (index >= 0)
                {
                    _columnMappings[index].IsSelected = true;
                }
            }
        }
        
        protected void OnResetColumnMappings()
        {
            // Walks from the end so that removing an item never shifts the positions of items not
            // yet visited. Each item gets Deleting before it is removed.
            for (int i = _columnMappings.Count - 1; i >= 0; i--)
            {
                var item = _columnMappings[i];
                if (item != null)
                {
                    item.Deleting();
                    _columnMappings.Remove(item);
                }
            }
        }
        
        protected void OnMoveColumnMappings(int index1, int index2)
        {
            // Both indexes refer to positions in the mirror, which is in the node's order.
            _columnMappings.Move(index1, index2);
        }
        private void InitializeViewModel(AstAdfDataflowDatasetSinkNode astAdfDataflowDatasetSinkNode, ViewModelBase logicalParent)
        {
            AstAdfDataflowDatasetSinkNode = astAdfDataflowDatasetSinkNode;
        }
        /// <summary>
        /// This is the typed reference to the wrapped node, set once by InitializeViewModel.
        /// Browsable(false) keeps it out of the property grid.
        /// </summary>
        [Browsable(false)]
        public AstAdfDataflowDatasetSinkNode AstAdfDataflowDatasetSinkNode { get; private set; }
        
        /// <summary>
        /// This property and the other settings below hold no value of their own: each getter reads
        /// the node and each setter writes it, so a change is visible on the node at once.
        /// </summary>
        [DisplayName("Allow Insert")]
        [Category("Optional")]
        [Description("Allow rows to be inserted in the sink.")]
        [Browsable(true)]
        public bool AllowInsert
        {
            get { return AstAdfDataflowDatasetSinkNode.AllowInsert; }
            set
            {
                AstAdfDataflowDatasetSinkNode.AllowInsert = value;
            }
        }
        [DisplayName("Allow Delete")]
        [Category("Optional")]
        [Description("Allow rows to be deleted in the sink.")]
        [Browsable(true)]
        public bool AllowDelete
        {
            get { return AstAdfDataflowDatasetSinkNode.AllowDelete; }
            set
            {
                AstAdfDataflowDatasetSinkNode.AllowDelete = value;
            }
        }
        [DisplayName("Allow Upsert")]
        [Category("Optional")]
        [Description("Allow rows to be upserted in the sink.")]
        [Browsable(true)]
        public bool AllowUpsert
        {
            get { return AstAdfDataflowDatasetSinkNode.AllowUpsert; }
            set
            {
                AstAdfDataflowDatasetSinkNode.AllowUpsert = value;
            }
        }
        [DisplayName("Allow Update")]
        [Category("Optional")]
        [Description("Allow rows to be updated in the sink.")]
        [Browsable(true)]
        public bool AllowUpdate
        {
            get { return AstAdfDataflowDatasetSinkNode.AllowUpdate; }
            set
            {
                AstAdfDataflowDatasetSinkNode.AllowUpdate = value;
            }
        }
        [DisplayName("Table Action")]
        [Category("Optional")]
        [Description("Select the table action: None, Truncate, Recreate.")]
        [Browsable(true)]
        public AdfDataflowSinkTableAction TableAction
        {
            get { return AstAdfDataflowDatasetSinkNode.TableAction; }
            set
            {
                AstAdfDataflowDatasetSinkNode.TableAction = value;
            }
        }
        /// <summary>
        /// There is no setter; the property exposes whatever collection the node's PreSqlScripts
        /// returns. Browsable(false) keeps it out of the property grid.
        /// </summary>
        [DisplayName("Pre Sql Scripts")]
        [Category("Optional")]
        [Description("This is a collection of scripts to run before the sink action.")]
        [Browsable(false)]
        public ObservableCollection<string> PreSqlScripts
        {
            get { return AstAdfDataflowDatasetSinkNode.PreSqlScripts; }
        }
        [DisplayName("Post Sql Scripts")]
        [Category("Optional")]
        [Description("This is a collection of scripts to run after the sink action.")]
        [Browsable(false)]
        public ObservableCollection<string> PostSqlScripts
        {
            get { return AstAdfDataflowDatasetSinkNode.PostSqlScripts; }
        }
        /// <summary>
        /// The setting is true or false only, and it is stored on the node like the others.
        /// </summary>
        [DisplayName("Skip Duplicate Input Columns")]
        [Category("Required")]
        [Description("If the same input column is used in more than one mapping, then any instance after the first will be skipped.")]
        [Browsable(true)]
        public bool SkipDuplicateInputColumns
        {
            get { return AstAdfDataflowDatasetSinkNode.SkipDuplicateInputColumns; }
            set
            {
                AstAdfDataflowDatasetSinkNode.SkipDuplicateInputColumns = value;
            }
        }
        [DisplayName("Skip Duplicate Output Columns")]
        [Category("Required")]
        [Description("If a mapping will produce an output column that matches another column, then each instance after the first will be skipped.")]
        [Browsable(true)]
        public bool SkipDuplicateOutputColumns
        {
            get { return AstAdfDataflowDatasetSinkNode.SkipDuplicateOutputColumns; }
            set
            {
                AstAdfDataflowDatasetSinkNode.SkipDuplicateOutputColumns = value;
            }
        }
        [DisplayName("Column Mappings")]
        [Description("This is a collection of column mappings that are used to map the columns to the sink.")]
        [Browsable(false)]
        public ObservableCollection<AstAdfDataflowComponentColumnBaseViewModel> ColumnMappings
        {
            get
            {
                // Built on first read from the node's current mappings, in order. Later changes
                // reach it only through ColumnMappings_CollectionChanged.
                if (_columnMappings == null)
                {
                    _columnMappings = new ObservableCollection<AstAdfDataflowComponentColumnBaseViewModel>();
                    foreach (AstAdfDataflowComponentColumnBaseNode frameworkItem in AstAdfDataflowDatasetSinkNode.ColumnMappings)
                    {
                        _columnMappings.Add(AstAdfDataflowComponentColumnBaseViewModel.CreateViewModel(frameworkItem, this, this));
                    }
                }
                return _columnMappings;
            }
        }
        [DisplayName("Input Stream")]
        [Category("Required")]
        [Description("A reference to a previous component's output stream.")]
        [Browsable(true)]
        public AstAdfDataflowOutputStreamNode InputStream
        {
            get { return AstAdfDataflowDatasetSinkNode.InputStream; }
            set
            {
                AstAdfDataflowDatasetSinkNode.InputStream = value;
            }
        }
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Only ColumnMappings is mirrored here. The base class still receives every
            // notification, this one included, after the mirror has been updated.
            if (propertyName == "ColumnMappings")
            {
                ColumnMappings_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        private void ColumnMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // If the mirror has never been read there is nothing to update, because the getter
            // will copy the node's state when it is first read.
            if (_columnMappings != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // New items go in at consecutive positions. For example, two items added
                        // at NewStartingIndex 3 are inserted at 3 and then 4.
                        var index = e.NewStartingIndex;
                        foreach (object newItem in e.NewItems)
                        {
                            OnAddToColumnMappings(index, newItem);
                            index++;
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Removal matches each old node by reference rather than by
                        // OldStartingIndex.
                        foreach (object oldItem in e.OldItems)
                        {
                            OnRemoveFromColumnMappings(oldItem);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset clears the whole mirror, and each removed view model is notified
                        // through Deleting.
                        OnResetColumnMappings();
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // Only the starting indexes are used, so a single item is moved from
                        // oldIndex to newIndex.
                        int oldIndex = e.OldStartingIndex;
                        int newIndex = e.NewStartingIndex;
                        OnMoveColumnMappings(oldIndex, newIndex);
                        break;
                }
            }
        }
    }
}
