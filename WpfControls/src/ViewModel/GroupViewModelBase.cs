/*
 * Serves as the base for tree-node view models that own child view models, track how many children
 * exist and how many are visible, filter those children by text, and propagate tri-state
 * selection. The constructor subscribes to the child collection, so every change updates
 * CollectionCount and VisibleCount, and newly added children are filtered at once. The public
 * Filter walks the children and recurses into nested groups, and each child whose IsFiltered flips
 * moves VisibleCount by one. SetIsSelected pushes a state down to the children with updateParent
 * off, and it asks the parent to recompute through VerifyCheckState. VerifyCheckState derives an
 * aggregate state and applies it with updateChildren off, so the two never bounce between each
 * other. BeginEdit, EndEdit and CancelEdit keep a copy of Name so an edit can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Security.Permissions;
using Ixvatro.Utility.Naming;

namespace Ixvatro.Windows.Controls.ViewModel
{
    /// <summary>
    /// Base implementation for items having child items.
    /// </summary>
    public abstract class GroupViewModelBase : ViewModelBase, IReferenceableViewModel, IEditableObject, INamedObject
    {
        #region Private fields

        /// <summary>
        /// Counts the children that are not hidden by the filter. It is kept incrementally, so it
        /// stays correct only while every change to a child's IsFiltered passes through the private
        /// Filter or the collection handler.
        /// </summary>
        private int _visibleCount;
        private int _collectionCount;
        private bool _isFiltered;
        private bool _editing;
        /// <summary>
        /// Holds the flag given to the public Filter so that the private Filter can pass the same
        /// value to nested groups.
        /// </summary>
        private bool _filterEmptyFolders;
        /// <summary>
        /// Holds the Name captured by BeginEdit, which CancelEdit restores. It is reset to empty
        /// after EndEdit or CancelEdit.
        /// </summary>
        private string _cachedName = string.Empty;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupViewModelBase"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        protected GroupViewModelBase(ViewModelBase parent) : base(parent)
        {
            // The collection is created and watched from construction, so every add or remove,
            // including the first, updates the counts.
            this.FilterCollection = new ObservableCollection<ViewModelBase>();
            this.AddWeakEventListener(
                this.FilterCollection,
                this.FilterCollection_CollectionChanged);
        }

        #region Protected properties

        /// <summary>
        /// Gets or sets a value indicating whether can update parent on selection.
        /// </summary>
        /// <value><c>true</c> if can update parent; otherwise, <c>false</c>.</value>
        protected bool CanUpdateParent
        {
            // Defaults to false, so SetIsSelected does not notify the parent until derived code
            // turns this on.
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Browsable(false)]
        public virtual string Name
        {
            get;
            set;
        }

        [Browsable(false)]
        public virtual string ScopedName 
        { 
            // With an empty ScopedName, any item matched under FilterType.ScopedName is hidden
            // whenever the filter text is non-empty.
            get { return string.Empty; } 
        }
  
        [Browsable(false)]
        public virtual Boolean IsEditEligible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets if the item is filtered.
        /// </summary>
        /// <value>A <see cref="System.Boolean"/> indicating whether or not the item is filtered.</value>
        [Browsable(false)]
        public bool IsFiltered
        {
            get
            {
                return this._isFiltered;
            }
            set
            {
                if (this._isFiltered != value)
                {
                    this._isFiltered = value;
                    this.OnPropertyChanged("IsFiltered");
                }
            }
        }

        [Browsable(false)]
        public bool IsInEditMode
        {
            get
            {
                return this._editing;
            }
            private set
            {
                if (this._editing != value)
                {
                    this._editing = value;
                    this.OnPropertyChanged("IsInEditMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets the child items so they are filtered when requested.
        /// </summary>
        /// <value>The items to filter.</value>
        [Browsable(false)]
        public ObservableCollection<ViewModelBase> FilterCollection { get; private set; }

        /// <summary>
        /// Gets or sets the text used to filter the child items.
        /// </summary>
        /// <value>The text to filter by.</value>
        [Browsable(false)]
        public string FilterText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether updating children.
        /// </summary>
        /// <value><c>true</c> if updating children; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        protected bool UpdatingChildren { get; private set; }

        /// <summary>
        /// Gets the number of visible children.
        /// </summary>
        /// <value>The number of visible children.</value>
        [Browsable(false)]
        public int VisibleCount
        {
            get
            {
                return this._visibleCount;
            }

            protected set
            {
                // Raises notifications even when the value is unchanged, so that the count text
                // and the properties derived from the counts are re-read by bindings.
                this._visibleCount = value;
                this.OnPropertyChanged("FilterCountDisplay");
                this.OnPropertyChanged("Name");
                this.OnPropertyChanged("ToolTip");
                this.OnPropertyChanged("DisplayLabel");
            }
        }

        [Browsable(false)]
        protected int CollectionCount
        {
            get
            {
                return this._collectionCount;
            }

            set
            {
                this._collectionCount = value;
                this.OnPropertyChanged("FilterCountDisplay");
                this.OnPropertyChanged("Name");
                this.OnPropertyChanged("ToolTip");
                this.OnPropertyChanged("DisplayLabel");
            }
        }

        [Browsable(false)]
        public virtual string FilterCountDisplay
        {
            get
            {
                // For example, 3 visible of 5 children gives "3/5", and 5 of 5 gives just "5".
                if (this.VisibleCount != this.CollectionCount)
                {
                    return string.Concat(this.VisibleCount.ToString(), "/", this.CollectionCount.ToString());
                }
                else
                {
                    return this.CollectionCount.ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Keeps CollectionCount equal to the child count and adjusts VisibleCount incrementally.
        /// Add and Remove change VisibleCount step by step; other actions recount the visible children.
        /// </summary>
        private void FilterCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.CollectionCount = this.FilterCollection.Count;

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ViewModelBase item in e.NewItems)
                {
                    // Each new child is first counted as visible. Filter then decrements the count
                    // if that child's IsFiltered turns from false to true, because it compares the
                    // state before and after filtering.
                    this.VisibleCount++;

                    IReferenceableViewModel refViewModel = item as IReferenceableViewModel;
                    if (refViewModel != null)
                    {
                        // Root assets are matched on ScopedName; every other referenceable child
                        // is matched on Name.
                        bool isRootAsset = item is IAssetViewModel && ((IAssetViewModel)item).IsRootAsset;
                        this.Filter(refViewModel, (isRootAsset ? FilterType.ScopedName : FilterType.Name));
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Only children that were visible reduce the count. Items that are not
                // IReferenceableViewModel always count as visible.
                foreach (var item in e.OldItems)
                {
                    IReferenceableViewModel refViewModel = item as IReferenceableViewModel;
                    if (refViewModel == null || !refViewModel.IsFiltered)
                    {
                        this.VisibleCount--;
                    }
                }
            }
            else
            {
                // Replace, Move and Reset cannot be tracked step by step, so the visible children
                // are recounted from scratch.
                this.VisibleCount = this.FilterCollection.Count(vm =>
                {
                    IReferenceableViewModel refViewModel = vm as IReferenceableViewModel;
                    return refViewModel == null || !refViewModel.IsFiltered;
                });
            }
        }

        /// <summary>
        /// Filters this group by filter text.
        /// </summary>
        /// <returns>bool is filtered.</returns>
        public bool Filter(FilterType filterType, bool filterEmptyFolders)
        {
            // Stored before the loop because the private Filter reads it when it recurses into
            // child groups.
            this._filterEmptyFolders = filterEmptyFolders;

            // Starts true so that a group with no referenceable children reports true, and the &=
            // keeps it true only if every referenceable child ends up filtered.
            bool filtered = true;
            foreach (ViewModelBase vm in this.FilterCollection)
            {
                IReferenceableViewModel referenceableViewModel = vm as IReferenceableViewModel;
                if (referenceableViewModel == null)
                {
                    continue;
                }

                filtered &= this.Filter(referenceableViewModel, filterType);                
            }

            // The group hides itself only when the filter text is non-empty and filterEmptyFolders
            // is set; otherwise it stays visible even when all of its children are hidden. The
            // return value is still the aggregate, so for example text "ab" with all children
            // hidden and the flag off returns true while IsFiltered is false.
            if (!string.IsNullOrEmpty(this.FilterText) & filterEmptyFolders)
            {
                this.IsFiltered = filtered;
            }
            else
            {
                this.IsFiltered = false;
            }

            return filtered;
        }

        /// <summary>
        /// Decides whether one child is hidden and adjusts this group's VisibleCount to match. The
        /// result is the child's own IsFiltered value, not the value returned by a nested Filter.
        /// </summary>
        private bool Filter(IReferenceableViewModel referenceableViewModel, FilterType filterType)
        {
            bool isFilteredBefore = referenceableViewModel.IsFiltered;

            var filterableChildren = referenceableViewModel as IFilterableChildrenViewModel;
            var groupViewModel = referenceableViewModel as GroupViewModelBase;

            // A child that still has at least one unfiltered child of its own stays visible
            // without a name check. If all of its children are filtered, it falls through to the
            // group or name checks.
            if (filterableChildren != null && !filterableChildren.AreAllChildrenFiltered(this.FilterText))
            {
                referenceableViewModel.IsFiltered = false;
            }
            else if (groupViewModel != null)
            {
                // Copies the text into the nested group before recursing, because the nested group
                // filters by its own FilterText and sets its own IsFiltered.
                groupViewModel.FilterText = this.FilterText;
                groupViewModel.Filter(filterType, this._filterEmptyFolders);
            }
            else
            {
                bool isFilteredByName = false;
                switch (filterType)
                {
                    case FilterType.Name:
                    {
                        // Matching is a case-insensitive substring search under the current
                        // culture. For example, the text "log" keeps "Catalog" (IndexOf gives 4)
                        // and hides "Data" (IndexOf gives -1). Empty text hides nothing, and an
                        // empty name is hidden whenever there is text.
                        isFilteredByName = !String.IsNullOrEmpty(FilterText) &&
                            (String.IsNullOrEmpty(referenceableViewModel.Name) ||
                                referenceableViewModel.Name.IndexOf(this.FilterText, StringComparison.CurrentCultureIgnoreCase) < 0);
                        break;
                    }
                    case FilterType.ScopedName:
                    {
                        isFilteredByName = !String.IsNullOrEmpty(this.FilterText) &&
                            (String.IsNullOrEmpty(referenceableViewModel.ScopedName) ||
                                referenceableViewModel.ScopedName.IndexOf(this.FilterText, StringComparison.CurrentCultureIgnoreCase) < 0);
                        break;
                    }
                }

                // Always false here, so the result equals the name check.
                bool isFilteredByCustom = false;
                referenceableViewModel.IsFiltered = isFilteredByName | isFilteredByCustom;
            }
            
            // The count moves only when the state actually flipped, which keeps VisibleCount
            // consistent without a recount.
            if (isFilteredBefore != referenceableViewModel.IsFiltered)
            {
                if (referenceableViewModel.IsFiltered)
                {
                    this.VisibleCount--;
                }
                else
                {
                    this.VisibleCount++;
                }
            }

            return referenceableViewModel.IsFiltered;
        }

        public void BeginEdit()
        {
            // Calling BeginEdit twice overwrites the cached name with the current, possibly
            // already edited, name.
            this._cachedName = this.Name;
            this.IsInEditMode = true;
        }

        [EnvironmentPermissionAttribute(SecurityAction.Demand, Unrestricted = true)]
        public void EndEdit()
        {
            // Outside edit mode this does nothing; inside edit mode the current Name is kept and
            // the cache is discarded.
            if (this.IsInEditMode)
            {
                this._cachedName = string.Empty;
                this.IsInEditMode = false;
            }
        }

        public void CancelEdit()
        {
            if (this.IsInEditMode)
            {
                // If Name was null at BeginEdit, the cache is null, so cancelling leaves the
                // edited name in place.
                if (this._cachedName != null)
                {
                    this.Name = this._cachedName;
                }

                this._cachedName = string.Empty;    
                this.IsInEditMode = false;
            }
        }

        /// <summary>
        /// Sets the selected state.
        /// </summary>
        /// <param name="value">New state value.</param>
        /// <param name="updateChildren">Whether or not child items are updated.</param>
        /// <param name="updateParent">Whether or not the parent is updated.</param>
        public override void SetIsSelected(bool? value, bool updateChildren, bool updateParent)
        {
            // Returns early when the state is unchanged, which also stops the mutual calls with
            // VerifyCheckState once nothing changes.
            if (this.IsTriSelectedBackingField != value)
            {
                this.IsTriSelectedBackingField = value;

                // The indeterminate state (null) is never pushed down, so the children keep their
                // own mixed states.
                if (updateChildren && this.IsTriSelectedBackingField != null)
                {
                    this.UpdatingChildren = true;

                    foreach (ViewModelBase childViewModel in this.FilterCollection)
                    {
                        // Children are told not to update their parent, so they do not trigger
                        // this group's VerifyCheckState while the loop is still running.
                        childViewModel.SetIsSelected(this.IsTriSelectedBackingField, true, false);
                    }

                    this.UpdatingChildren = false;
                }

                if (this.CanUpdateParent && updateParent)
                {
                    GroupViewModelBase parent = this.TreeParent as GroupViewModelBase;
                    if (parent != null)
                    {
                        parent.VerifyCheckState();
                    }
                    else if (this.TreeParent != null)
                    {
                        this.TreeParent.VerifyCheckState();
                    }
                }

                if (this.FireIsTriSelectedPropertyChanged)
                {
                    this.OnPropertyChanged("IsTriSelected");
                }
            }
        }

        /// <summary>
        /// Determines whether the check state for all children matches this items check state.
        /// </summary>
        public override void VerifyCheckState()
        {
            // With no children, the group keeps its own state; otherwise the first child sets the
            // starting value.
            bool? value = this.FilterCollection.Count > 0 ? null : this.IsTriSelected;

            for (int i = 0; i < this.FilterCollection.Count; i++)
            {
                GroupViewModelBase childGroup = this.FilterCollection[i] as GroupViewModelBase;
                bool? child = childGroup != null ? childGroup.IsTriSelected : this.FilterCollection[i].IsTriSelected;

                // For example, children true, true, false give true and then null at the third
                // child; children that are all true give true.
                if (i == 0)
                {
                    value = child;
                }
                else if (value != child)
                {
                    value = null;
                    break;
                }
            }
            
            // updateChildren is false so the aggregate state is not pushed back onto the children,
            // and updateParent is true so the recomputation continues upward when CanUpdateParent
            // is set.
            this.SetIsSelected(value, false, true);
        }
    }
}
