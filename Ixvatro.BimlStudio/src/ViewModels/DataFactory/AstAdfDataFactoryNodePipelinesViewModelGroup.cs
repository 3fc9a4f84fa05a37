/*
 * Shows a data factory node's Pipelines collection as a tree group of pipeline view models and
 * keeps it current. InitializeViewModel fills FilterCollection with one child per pipeline already
 * present. Afterwards NotifyCollectionPropertyChanged passes changes named "Pipelines" to a
 * handler that turns each collection action into an insert, removal, move or clear on
 * FilterCollection. Adds and moves use positions from the event, so the children must stay in the
 * node's order. A child is tied to its pipeline by reference through AstAdfPipelineNode. Name
 * reports the child count, and the icon comes from application resources through a static cache
 * shared across instances.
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
    /// AstAdfDataFactoryNodePipelinesViewModelGroup
    /// </summary>
    public class AstAdfDataFactoryNodePipelinesViewModelGroup : GroupViewModelBase
    {
        public AstAdfDataFactoryNodePipelinesViewModelGroup(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent, ViewModelBase treeParent) : base(treeParent)
        {
            // Children are created during construction, so FilterCollection is filled as soon as
            // the group exists.
            InitializeViewModel(astAdfDataFactoryNode, treeParent);
        }

        #region InitializeViewModel

        private void InitializeViewModel(AstAdfDataFactoryNode astAdfDataFactoryNode, ViewModelBase logicalParent)
        {
            AstAdfDataFactoryNode = astAdfDataFactoryNode;
            // A parent that is not an AstAdfDataFactoryViewModel makes this as-cast return null,
            // and that null is what CreateViewModel receives here and in OnAddToPipelines.
            AstAdfDataFactoryViewModel = logicalParent as AstAdfDataFactoryViewModel;
            // Appending in the node's order sets up the position match that later Add and Move
            // events depend on; these initial children are not selected or expanded.
            foreach (AstAdfPipelineNode pipeline in AstAdfDataFactoryNode.Pipelines)
            {
                FilterCollection.Add(AstAdfPipelineViewModel.CreateViewModel(pipeline, AstAdfDataFactoryViewModel, this));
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
            // Other property names bypass the pipeline handling and go only to the base class.
            if (propertyName == "Pipelines")
            {
                Pipelines_CollectionChanged(sender, e);
            }
            // Runs after the local handling, so the base class sees FilterCollection as already
            // updated.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void Pipelines_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // An action with no case here, Replace among them, changes nothing.
            switch (e.Action)
            {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    // Consecutive positions keep the added pipelines in event order: two items at
                    // NewStartingIndex 5 go to 5 and 6, and the position still advances past an
                    // item that is skipped.
                    int index = e.NewStartingIndex;
                    foreach (object addItem in e.NewItems)
                    {
                        OnAddToPipelines(index, addItem);
                        index++;
                    }
                    break;
                }
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                // Matching is by node reference, so an item's place in OldItems does not matter.
                foreach (object removeItem in e.OldItems)
                {
                    OnRemoveFromPipelines(removeItem);
                }
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                OnResetPipelines();
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                {
                    // Positions are handed straight to FilterCollection, which moves the right
                    // child only while it mirrors the node's collection order.
                    int index1 = e.OldStartingIndex;
                    int index2= e.NewStartingIndex;
                    OnMovePipelines(index1, index2);
                    break;
                }
            }
        }

        /// <summary>
        /// OnAddToPipelines
        /// </summary>
        protected void OnAddToPipelines(int index, object value)
        {
            // Values that are not pipeline nodes are ignored.
            var castedFrameworkItem = value as AstAdfPipelineNode;
            if (castedFrameworkItem != null)
            {
                // Skips a pipeline that already has a child, so none appears twice.
                if (!FilterCollection.Any(i=>((AstAdfPipelineViewModel)i).AstAdfPipelineNode == castedFrameworkItem))
                {
                    AstAdfPipelineViewModel frameworkItemViewModel = AstAdfPipelineViewModel.CreateViewModel(castedFrameworkItem, AstAdfDataFactoryViewModel, this);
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
        /// OnRemoveFromPipelines
        /// </summary>
        protected void OnRemoveFromPipelines(object value)
        {
            // The comparison casts each child to AstAdfPipelineViewModel; if none holds the
            // removed node, the group stays as it is.
            var itemViewModel = FilterCollection.FirstOrDefault(item=>((AstAdfPipelineViewModel)item).AstAdfPipelineNode == value);
            if (itemViewModel != null)
            {
                // The index is taken before removal so a nearby child can be selected afterwards.
                var index = FilterCollection.IndexOf(itemViewModel);
                // Deleting is invoked while the child is still part of FilterCollection.
                itemViewModel.Deleting();
                FilterCollection.Remove(itemViewModel);
                // With two children, removing index 1 leaves a count of 1, so the index falls back
                // to 0 and the remaining child is selected; removing the only child yields -1 and
                // no selection.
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
        /// OnResetPipelines
        /// </summary>
        protected void OnResetPipelines()
        {
            // Removing from the end first keeps each remaining index valid for the next step.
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
        /// OnMovePipelines
        /// </summary>
        protected void OnMovePipelines(int index1, int index2)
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
                // Recomputed on every read, for example "Pipelines (4)" when FilterCountDisplay
                // reads 4.
                return string.Format(CultureInfo.CurrentCulture, "Pipelines ({0})", this.FilterCountDisplay);
            }
        }
        #endregion Name

        #region GroupIcon16

        /// <summary>
        /// Static, so one icon is shared by every pipeline group.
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
                // Stays null until the resource is found as an ImageSource, so a missing resource
                // is searched for again on each read.
                return _groupIcon16 ?? (_groupIcon16 = Application.Current.TryFindResource("groupIcon16_AstAdfPipelineNode") as ImageSource);
            }
        }

        #endregion GroupIcon16

        #endregion General Properties 
    }
}
