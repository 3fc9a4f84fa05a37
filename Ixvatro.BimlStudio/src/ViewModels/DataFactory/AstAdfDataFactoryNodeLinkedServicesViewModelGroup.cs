/*
 * Mirrors the LinkedServices collection of a data factory node as a tree group of linked service
 * view models. The children are built once in InitializeViewModel. Later edits reach the group
 * through NotifyCollectionPropertyChanged under the property name "LinkedServices" and are
 * replayed on FilterCollection as insert, remove, move or clear. Because adds and moves are
 * applied by position, FilterCollection has to stay in the same order as the node's collection.
 * Children are found again by comparing their AstAdfLinkedServiceBaseNode with the changed node by
 * reference. The group label carries the child count, and the icon is resolved from application
 * resources into a static cache shared by all instances.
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
    /// AstAdfDataFactoryNodeLinkedServicesViewModelGroup
    /// </summary>
    public class AstAdfDataFactoryNodeLinkedServicesViewModelGroup : GroupViewModelBase
    {
        public AstAdfDataFactoryNodeLinkedServicesViewModelGroup(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(treeParent)
        {
            // The children are built before the constructor returns, so the group is complete from
            // the start.
            InitializeViewModel(astAdfDataFactoryNode, treeParent);
        }

        #region InitializeViewModel

        private void InitializeViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent)
        {
            AstAdfDataFactoryNode = astAdfDataFactoryNode;
            // When the parent passed in is not an AstAdfDataFactoryViewModel, this as-cast yields
            // null, and CreateViewModel then receives null both here and in OnAddToLinkedServices.
            AstAdfDataFactoryViewModel = logicalParent as AstAdfDataFactoryViewModel;
            // Initial children keep the node's order and are not selected or expanded, unlike
            // children added later through OnAddToLinkedServices.
            foreach (AstAdfLinkedServiceBaseNode linkedService in AstAdfDataFactoryNode.LinkedServices)
            {
                FilterCollection.Add(AstAdfLinkedServiceBaseViewModel.CreateViewModel(linkedService, AstAdfDataFactoryViewModel, this));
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
            // Any other property name skips the local handling and only reaches the base class.
            if (propertyName == "LinkedServices")
            {
                LinkedServices_CollectionChanged(sender, e);
            }
            // The base handler is called after the children were updated, so it works on the
            // changed FilterCollection.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void LinkedServices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Actions without a case, such as Replace, leave FilterCollection untouched.
            switch (e.Action)
            {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    // Each new item is placed one position after the previous one, starting at
                    // NewStartingIndex: three linked services added at 0 go to 0, 1 and 2; the
                    // counter advances even for items that are skipped.
                    int index = e.NewStartingIndex;
                    foreach (object addItem in e.NewItems)
                    {
                        OnAddToLinkedServices(index, addItem);
                        index++;
                    }
                    break;
                }
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                // Each removed node is looked up by reference, independent of where it sat in
                // OldItems.
                foreach (object removeItem in e.OldItems)
                {
                    OnRemoveFromLinkedServices(removeItem);
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                OnResetLinkedServices();
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                {
                    // The move is replayed by position, which picks the right child only while
                    // FilterCollection and the node's collection share one order.
                    int index1 = e.OldStartingIndex;
                    int index2= e.NewStartingIndex;
                    OnMoveLinkedServices(index1, index2);
                    break;
                }
            }
        }

        /// <summary>
        /// OnAddToLinkedServices
        /// </summary>
        protected void OnAddToLinkedServices(int index, object value)
        {
            // Anything that is not a linked service node is ignored.
            var castedFrameworkItem = value as AstAdfLinkedServiceBaseNode;
            if (castedFrameworkItem != null)
            {
                // A node that already has a child is skipped, so the group never shows one linked
                // service twice.
                if (!FilterCollection.Any(i=>((AstAdfLinkedServiceBaseViewModel)i).AstAdfLinkedServiceBaseNode == castedFrameworkItem))
                {
                    AstAdfLinkedServiceBaseViewModel frameworkItemViewModel = AstAdfLinkedServiceBaseViewModel.CreateViewModel(castedFrameworkItem, AstAdfDataFactoryViewModel, this);
                    if (null != frameworkItemViewModel)
                    {
                        FilterCollection.Insert(index, frameworkItemViewModel);
                        // The inserted child is left selected and expanded.
                        frameworkItemViewModel.IsSelected = true;
                        frameworkItemViewModel.IsExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// OnRemoveFromLinkedServices
        /// </summary>
        protected void OnRemoveFromLinkedServices(object value)
        {
            // Every child is cast to AstAdfLinkedServiceBaseViewModel for the comparison; when no
            // child matches, nothing happens.
            var itemViewModel = FilterCollection.FirstOrDefault(item=>((AstAdfLinkedServiceBaseViewModel)item).AstAdfLinkedServiceBaseNode == value);
            if (itemViewModel != null)
            {
                // The position is captured first so that a neighbour can be selected once the
                // child is gone.
                var index = FilterCollection.IndexOf(itemViewModel);
                // Deleting runs before the child leaves FilterCollection.
                itemViewModel.Deleting();
                FilterCollection.Remove(itemViewModel);
                // The index is clamped to the new last position: removing index 4 of five children
                // leaves a count of 4, so the child at 3 is selected, while removing the only
                // child gives -1 and selects nothing.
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
        /// OnResetLinkedServices
        /// </summary>
        protected void OnResetLinkedServices()
        {
            // Iterating backwards means each removal only shifts children that have already been
            // handled.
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
        /// OnMoveLinkedServices
        /// </summary>
        protected void OnMoveLinkedServices(int index1, int index2)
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
                // Built fresh on each read, so the label follows the count, e.g. "Linked Services
                // (2)" when FilterCountDisplay reads 2.
                return string.Format(CultureInfo.CurrentCulture, "Linked Services ({0})", this.FilterCountDisplay);
            }
        }
        #endregion Name

        #region GroupIcon16

        /// <summary>
        /// Static, so every linked service group shares one cached icon.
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
                // The cache fills only when the lookup finds an ImageSource; a null result is
                // stored as null and the resource is searched again on the next read.
                return _groupIcon16 ?? (_groupIcon16 = Application.Current.TryFindResource("groupIcon16_AstAdfLinkedServiceNode") as ImageSource);
            }
        }

        #endregion GroupIcon16

        #endregion General Properties 
    }
}
