/*
 * Keeps a tree group of dataset view models in step with the Datasets collection of a data factory
 * node. InitializeViewModel creates one child for each dataset the node already holds. After that,
 * change notifications that arrive through NotifyCollectionPropertyChanged under the name
 * "Datasets" become inserts, removals, moves or a full clear of FilterCollection, so the children
 * follow the node's collection position for position. Each child is matched to its node by
 * reference through AstAdfDatasetBaseNode. Name shows the child count, and the group icon is read
 * from application resources and kept in a static field shared by every instance.
 */
using System;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;


namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    /// <summary>
    /// AstAdfDataFactoryNodeDatasetsViewModelGroup
    /// </summary>
    public class AstAdfDataFactoryNodeDatasetsViewModelGroup : GroupViewModelBase
    {
        public AstAdfDataFactoryNodeDatasetsViewModelGroup(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(treeParent)
        {
            // Population runs inside the constructor, so FilterCollection already holds one child
            // per dataset when construction returns.
            InitializeViewModel(astAdfDataFactoryNode, treeParent);
        }

        #region InitializeViewModel

        private void InitializeViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent)
        {
            AstAdfDataFactoryNode = astAdfDataFactoryNode;
            // The as-cast gives null when the parent passed in is not an
            // AstAdfDataFactoryViewModel, and that null is then handed to every CreateViewModel
            // call here and in OnAddToDatasets.
            AstAdfDataFactoryViewModel = logicalParent as AstAdfDataFactoryViewModel;
            // Children are appended in the node's own order, which the index-based Add and Move
            // handling below relies on; unlike OnAddToDatasets, this path marks nothing selected
            // or expanded.
            foreach (AstAdfDatasetBaseNode dataset in AstAdfDataFactoryNode.Datasets)
            {
                FilterCollection.Add(AstAdfDatasetBaseViewModel.CreateViewModel(dataset, AstAdfDataFactoryViewModel, this));
            }
        }

        #endregion

        #region AstAdfDataFactoryNode

        /// <summary>
        /// AstAdfDataFactoryViewModel
        /// </summary>
        [Browsable(false)]
        public AstAdfDataFactoryViewModel AstAdfDataFactoryViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// AstAdfDataFactoryNode
        /// </summary>
        [Browsable(false)]
        public AstAdfDataFactoryNode AstAdfDataFactoryNode
        {
            get;
            private set;
        }
        #endregion AstAdfDataFactoryNode

        #region Collection Changed Infrastructure

        /// <summary>
        /// NotifyCollectionPropertyChanged
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Notifications for any other property name go straight to the base handler without
            // touching this group's children.
            if (propertyName == "Datasets")
            {
                Datasets_CollectionChanged(sender, e);
            }
            // The base handler runs after the local update, so it sees FilterCollection already
            // changed.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void Datasets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace, or any action not listed, matches no case and leaves the children as they
            // are.
            switch (e.Action)
            {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    // Items from one Add event go to consecutive positions starting at
                    // NewStartingIndex, so two datasets added at 2 land at 2 and 3; the index
                    // still advances when an item is skipped as a duplicate or as a non-dataset.
                    int index = e.NewStartingIndex;
                    foreach (object addItem in e.NewItems)
                    {
                        OnAddToDatasets(index, addItem);
                        index++;
                    }
                    break;
                }
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                // Removal matches by node reference, so an item's position inside OldItems plays
                // no part.
                foreach (object removeItem in e.OldItems)
                {
                    OnRemoveFromDatasets(removeItem);
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                OnResetDatasets();
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                {
                    // Old and new positions go straight to FilterCollection, which moves the right
                    // child only while the children mirror the node's collection order.
                    int index1 = e.OldStartingIndex;
                    int index2= e.NewStartingIndex;
                    OnMoveDatasets(index1, index2);
                    break;
                }
            }
        }

        /// <summary>
        /// OnAddToDatasets
        /// </summary>
        protected void OnAddToDatasets(int index, object value)
        {
            // Values that are not dataset nodes are ignored.
            var castedFrameworkItem = value as AstAdfDatasetBaseNode;
            if (castedFrameworkItem != null)
            {
                // A node that already has a child view model is not added a second time, which
                // keeps one child per dataset.
                if (!FilterCollection.Any(i=>((AstAdfDatasetBaseViewModel)i).AstAdfDatasetBaseNode == castedFrameworkItem))
                {
                    AstAdfDatasetBaseViewModel frameworkItemViewModel = AstAdfDatasetBaseViewModel.CreateViewModel(castedFrameworkItem, AstAdfDataFactoryViewModel, this);
                    if (null != frameworkItemViewModel)
                    {
                        FilterCollection.Insert(index, frameworkItemViewModel);
                        // The new child is left selected and expanded.
                        frameworkItemViewModel.IsSelected = true;
                        frameworkItemViewModel.IsExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// OnRemoveFromDatasets
        /// </summary>
        protected void OnRemoveFromDatasets(object value)
        {
            // The cast assumes every child is an AstAdfDatasetBaseViewModel; a value with no
            // matching child leaves the group unchanged.
            var itemViewModel = FilterCollection.FirstOrDefault(item=>((AstAdfDatasetBaseViewModel)item).AstAdfDatasetBaseNode == value);
            if (itemViewModel != null)
            {
                // The position is read before removal so a neighbour can be selected afterwards.
                var index = FilterCollection.IndexOf(itemViewModel);
                // Deleting is called on the child while it is still in the collection.
                itemViewModel.Deleting();
                FilterCollection.Remove(itemViewModel);
                // Selection moves to the child that slid into the freed slot, or to the new last
                // child: with three children, removing index 2 leaves a count of 2, so the index
                // becomes 1, and removing the only child gives -1, so nothing is selected.
                if (index >= FilterCollection.Count)
                {
                    index = FilterCollection.Count - 1;
                }
                if (index >= 0)
                {
                    FilterCollection[index].IsSelected = true;
                }
            }
        }

        /// <summary>
        /// OnResetDatasets
        /// </summary>
        protected void OnResetDatasets()
        {
            // Walking from the end keeps the indices of children not yet visited stable while
            // earlier-visited ones are removed.
            for (int i = FilterCollection.Count - 1; i >= 0; i--)
            {
                var viewModelTemplateItems = FilterCollection[i];
                if (viewModelTemplateItems != null)
                {
                    viewModelTemplateItems.Deleting();
                    FilterCollection.Remove(viewModelTemplateItems);
                }
            }
        }

        /// <summary>
        /// OnMoveDatasets
        /// </summary>
        protected void OnMoveDatasets(int index1, int index2)
        {
            FilterCollection.Move(index1, index2);
        }

        #endregion Collection Changed Infrastructure

        #region General Properties 

        #region Name

        /// <summary>
        /// Name
        /// </summary>
        [Browsable(false)]
        public override string Name
        {
            get
            {
                // The label is rebuilt on every read, for example "Datasets (3)" when
                // FilterCountDisplay reads 3.
                return string.Format(CultureInfo.CurrentCulture, "Datasets ({0})", this.FilterCountDisplay);
            }
        }
        #endregion Name

        #region GroupIcon16

        /// <summary>
        /// Static, so one icon is shared by all dataset groups.
        /// </summary>
        private static ImageSource _groupIcon16;

        /// <summary>
        /// GroupIcon16
        /// </summary>
        [Browsable(false)]
        public ImageSource GroupIcon16
        {
            get
            {
                // The field is set only on first read; if the lookup returns null or something
                // that is not an ImageSource, the field stays null and the lookup repeats on the
                // next read.
                return _groupIcon16 ?? (_groupIcon16 = Application.Current.TryFindResource("groupIcon16_AstAdfDatasetNode") as ImageSource);
            }
        }

        #endregion GroupIcon16

        #endregion General Properties 
    }
}
