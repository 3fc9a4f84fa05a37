/*
 * Presents the Triggers collection of a data factory node as a tree group of trigger view models
 * and keeps it in step. InitializeViewModel creates a child for each existing trigger. Later,
 * NotifyCollectionPropertyChanged forwards changes named "Triggers" to a handler that mirrors each
 * action on FilterCollection as an insert, removal, move or full clear. Since adds and moves are
 * applied by position, the children must keep the node's order. Each child is linked to its
 * trigger by reference through AstAdfTriggerBaseNode. The group name includes the child count, and
 * the icon is loaded from application resources into a static cache used by all instances.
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
    /// AstAdfDataFactoryNodeTriggersViewModelGroup
    /// </summary>
    public class AstAdfDataFactoryNodeTriggersViewModelGroup : GroupViewModelBase
    {
        public AstAdfDataFactoryNodeTriggersViewModelGroup(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(treeParent)
        {
            // Children are built inside the constructor, so the group holds one child per trigger
            // once construction is done.
            InitializeViewModel(astAdfDataFactoryNode, treeParent);
        }

        #region InitializeViewModel

        private void InitializeViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent)
        {
            AstAdfDataFactoryNode = astAdfDataFactoryNode;
            // This as-cast returns null for a parent of another type, and that null goes to
            // CreateViewModel both here and in OnAddToTriggers.
            AstAdfDataFactoryViewModel = logicalParent as AstAdfDataFactoryViewModel;
            // Appending in the node's order keeps the positions that later Add and Move events
            // use; these children are not selected or expanded.
            foreach (AstAdfTriggerBaseNode trigger in AstAdfDataFactoryNode.Triggers)
            {
                FilterCollection.Add(AstAdfTriggerBaseViewModel.CreateViewModel(trigger, AstAdfDataFactoryViewModel, this));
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
            // Notifications for other properties are passed only to the base class.
            if (propertyName == "Triggers")
            {
                Triggers_CollectionChanged(sender, e);
            }
            // Called after the local handling, so the base class works on the changed
            // FilterCollection.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void Triggers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Replace and any action without a case leave the children unchanged.
            switch (e.Action)
            {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    // Added triggers are placed one after another from NewStartingIndex: a single
                    // item at 0 goes to the top, and two items at 1 go to 1 and 2; skipped items
                    // still move the position on.
                    int index = e.NewStartingIndex;
                    foreach (object addItem in e.NewItems)
                    {
                        OnAddToTriggers(index, addItem);
                        index++;
                    }
                    break;
                }
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                // Each removed trigger is found by node reference, not by its place in OldItems.
                foreach (object removeItem in e.OldItems)
                {
                    OnRemoveFromTriggers(removeItem);
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                OnResetTriggers();
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                {
                    // The move uses the event's positions as they are, which is right only while
                    // FilterCollection matches the node's collection order.
                    int index1 = e.OldStartingIndex;
                    int index2= e.NewStartingIndex;
                    OnMoveTriggers(index1, index2);
                    break;
                }
            }
        }

        /// <summary>
        /// OnAddToTriggers
        /// </summary>
        protected void OnAddToTriggers(int index, object value)
        {
            // Values that are not trigger nodes are ignored.
            var castedFrameworkItem = value as AstAdfTriggerBaseNode;
            if (castedFrameworkItem != null)
            {
                // A trigger that already has a child is not added again.
                if (!FilterCollection.Any(i=>((AstAdfTriggerBaseViewModel)i).AstAdfTriggerBaseNode == castedFrameworkItem))
                {
                    AstAdfTriggerBaseViewModel frameworkItemViewModel = AstAdfTriggerBaseViewModel.CreateViewModel(castedFrameworkItem, AstAdfDataFactoryViewModel, this);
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
        /// OnRemoveFromTriggers
        /// </summary>
        protected void OnRemoveFromTriggers(object value)
        {
            // Each child is cast to AstAdfTriggerBaseViewModel for the match; with no match the
            // group is left alone.
            var itemViewModel = FilterCollection.FirstOrDefault(item=>((AstAdfTriggerBaseViewModel)item).AstAdfTriggerBaseNode == value);
            if (itemViewModel != null)
            {
                // The index is captured first so selection can move to a neighbour.
                var index = FilterCollection.IndexOf(itemViewModel);
                // Deleting is called before the child is taken out of FilterCollection.
                itemViewModel.Deleting();
                FilterCollection.Remove(itemViewModel);
                // Removing the first of three children leaves index 0 within the count of 2, so
                // the former second child is selected; removing the last shifts the index back by
                // one, and an empty group gives -1 and no selection.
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
        /// OnResetTriggers
        /// </summary>
        protected void OnResetTriggers()
        {
            // The reverse walk means each removal shifts only children that were already handled.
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
        /// OnMoveTriggers
        /// </summary>
        protected void OnMoveTriggers(int index1, int index2)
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
                // Rebuilt on each read, e.g. "Triggers (1)" when FilterCountDisplay reads 1.
                return string.Format(CultureInfo.CurrentCulture, "Triggers ({0})", this.FilterCountDisplay);
            }
        }
        #endregion Name

        #region GroupIcon16

        /// <summary>
        /// Static, so all trigger groups share a single icon.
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
                // Only a found ImageSource fills the cache; otherwise the field stays null and the
                // next read looks the resource up again.
                return _groupIcon16 ?? (_groupIcon16 = Application.Current.TryFindResource("groupIcon16_AstAdfTriggerBaseNode") as ImageSource);
            }
        }

        #endregion GroupIcon16

        #endregion General Properties 
    }
}
