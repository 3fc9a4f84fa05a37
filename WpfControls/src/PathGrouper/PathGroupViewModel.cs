namespace Ixvatro.Windows.Controls.PathGrouper
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.IO;
    using Ixvatro.Windows.Controls.ViewModel;

    /// <summary>
    /// Group of files grouped by path.
    /// </summary>
    public class PathGroupViewModel : GroupViewModelBase
    {
        /// <summary>
        /// Rule: every child group with a non-null name is a key in PathFragmentToPathGroupMap
        /// under that name. viewModelToLastKnownPathFragmentMap remembers that key, so the entry
        /// can still be removed after the child is renamed. Only the collection handler and
        /// NotifyChildNameChanged change either map.
        /// </summary>
        private string name;

        /// <summary>
        /// The last known path for each child.
        /// </summary>
        private readonly Dictionary<PathGroupViewModel, string> viewModelToLastKnownPathFragmentMap;

        /// <summary>
        /// Map path fragment to path group.
        /// </summary>
        public Dictionary<string, PathGroupViewModel> PathFragmentToPathGroupMap { get; private set; }

        /// <summary>
        /// Setter of public string name.
        /// </summary>
        public override string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                // An object initializer sets the name before the group is inserted into its
                // parent. The parent calls below, if made at that point, find the group missing
                // from the parent's collection and do nothing. The group is mapped later, when the
                // CollectionChanged handler sees the insert.
                if (this.name != value)
                {
                    this.name = value;
                    PathGroupViewModel pathGroupTreeParent = this.TreeParent as PathGroupViewModel;
                    if (pathGroupTreeParent != null)
                    {
                        pathGroupTreeParent.EnsureChildSorted(this);
                        pathGroupTreeParent.NotifyChildNameChanged(this);
                    }

                    // Leaf paths leave out the top group's name. Example: top > "src" > this,
                    // renamed from "ui" to "view". The parent path is "src", so direct leaves get
                    // "src\view".
                    this.RecalculateLeafPaths(this.CalculateParentPath());

                    // notify that the name might have changed
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Insert child into collection based on current sort.
        /// </summary>
        public void AddChildWithSorting(ViewModelBase child)
        {
            // Inserting raises CollectionChanged, which registers a group child in the maps. A
            // second group with the same non-null name makes Dictionary.Add throw, so callers look
            // the name up first.
            int insertionIndex = this.GetInsertionIndex(child);
            this.FilterCollection.Insert(insertionIndex, child);
        }

        /// <summary>
        /// Insert child into collection based on current sort.
        /// </summary>
        public void EnsureChildSorted(ViewModelBase child)
        {
            // I want to send in a "dirty" item and just make sure it's still in the correct sorted location.
            int currentIndex = this.FilterCollection.IndexOf(child);
            if (currentIndex > -1)
            {
                // GetInsertionIndex counts the child itself when the child sits before its new
                // place. Example: [a, c, d] with a renamed to e gives index 3, reduced to 2 below,
                // and Move(0, 2) gives [c, d, e].
                int insertionIndex = this.GetInsertionIndex(child);

                // the child is in the same position as is already correct
                if (currentIndex < insertionIndex)
                {
                    // we always insert *before* this item so account for it being this one.
                    insertionIndex--;
                }

                // if it's still in the correct position don't move
                if (currentIndex != insertionIndex)
                {
                    this.FilterCollection.Move(currentIndex, insertionIndex);
                }
            }
        }

        /// <summary>
        /// Calculate where a new child would be inserted into this collection.
        /// </summary>
        private int GetInsertionIndex(ViewModelBase child)
        {
            PathGroupViewModel childAsPathGroupViewModel = child as PathGroupViewModel;
            IPathProvider childAsPathProvider = child as IPathProvider;

            int insertionIndex = 0;

            // Groups come first, ordered by name. A group's scan stops at the first non-group
            // item, so a group never lands among leaves. A child that is neither kind gets index
            // 0.
            if (childAsPathGroupViewModel != null)
            {
                string newName = childAsPathGroupViewModel.Name;
                foreach (ViewModelBase vm in this.FilterCollection)
                {
                    PathGroupViewModel pathGroupVm = vm as PathGroupViewModel;
                    // Only a strictly greater name stops the scan, so an equal name is placed
                    // after the existing equal ones. The order follows CurrentUICulture.
                    if (pathGroupVm == null || string.Compare(pathGroupVm.Name, newName, CultureInfo.CurrentUICulture, CompareOptions.None) >= 1)
                    {
                        break;
                    }

                    insertionIndex++;
                }
            }
            else if (childAsPathProvider != null)
            {
                string newPathFragment = childAsPathProvider.LastPathFragment;

                foreach (ViewModelBase vm in this.FilterCollection)
                {
                    // Items that aren't path providers, such as groups, are counted and passed
                    // over, so a leaf always follows every group.
                    IPathProvider pathProvider = vm as IPathProvider;
                    if (pathProvider != null && string.Compare(pathProvider.LastPathFragment, newPathFragment, CultureInfo.CurrentUICulture, CompareOptions.None) >= 1)
                    {
                        break;
                    }

                    insertionIndex++;
                }
            }

            return insertionIndex;
        }

        /// <summary>
        /// Get full path of this item's parent.
        /// </summary>
        private string CalculateParentPath()
        {
            // Returns null for a group directly under the top and for the top itself. The walk
            // stops at the group with no TreeParent, so the top group's name is never part of a
            // path. Example: top > a > b > this gives "a\b".
            string parentPath = null;
            PathGroupViewModel pathGroupViewModel = this.TreeParent as PathGroupViewModel;
            while (pathGroupViewModel != null && pathGroupViewModel.TreeParent != null)
            {
                if (parentPath == null)
                {
                    parentPath = pathGroupViewModel.Name;
                }
                else
                {
                    parentPath = pathGroupViewModel.Name + Path.DirectorySeparatorChar + parentPath;
                }

                pathGroupViewModel = pathGroupViewModel.TreeParent as PathGroupViewModel;
            }

            return parentPath;
        }

        /// <summary>
        /// Recursively visit all children and make sure that all IPathProvider's are informed when their parent path changes
        /// </summary>
        private void RecalculateLeafPaths(string parentPath)
        {
            // Iterate a copy, because handlers reacting to ChangeParentPath may add or remove
            // children here.
            foreach (ViewModelBase vm in new List<ViewModelBase>(this.FilterCollection))
            {
                string fullPath;
                if (parentPath != null)
                {
                    // Children of a group directly under the top get only this group's name.
                    fullPath = parentPath + Path.DirectorySeparatorChar + this.Name;
                }
                else
                {
                    fullPath = this.Name;
                }

                PathGroupViewModel pathGroupViewModel = vm as PathGroupViewModel;
                if (pathGroupViewModel != null)
                {
                    pathGroupViewModel.RecalculateLeafPaths(fullPath);
                }
                
                IPathProvider pathProvider = vm as IPathProvider;
                if (pathProvider != null)
                {
                    pathProvider.ChangeParentPath(fullPath);
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PathGroupViewModel( ViewModelBase parent ) : base(parent)
        {
            this.PathFragmentToPathGroupMap = new Dictionary<string, PathGroupViewModel>();
            this.viewModelToLastKnownPathFragmentMap = new Dictionary<PathGroupViewModel, string>();

            this.AddWeakEventListener(this.FilterCollection, FilterCollection_CollectionChanged);
        }

        /// <summary>
        /// Watch for collection operations on the child collection
        /// </summary>
        private void FilterCollection_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals run before additions, so a Replace with a group of the same name does not
            // collide. Unnamed groups are never mapped. A Reset carries no old items, so both maps
            // are emptied.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.PathFragmentToPathGroupMap.Clear();
                this.viewModelToLastKnownPathFragmentMap.Clear();
            }

            if (e.OldItems != null)
            {
                foreach (object oldItem in e.OldItems)
                {
                    PathGroupViewModel pathGroupViewModel = oldItem as PathGroupViewModel;
                    string oldKey;
                    if (pathGroupViewModel != null && this.viewModelToLastKnownPathFragmentMap.TryGetValue(pathGroupViewModel, out oldKey))
                    {
                        this.PathFragmentToPathGroupMap.Remove(oldKey);
                        this.viewModelToLastKnownPathFragmentMap.Remove(pathGroupViewModel);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object newItem in e.NewItems)
                {
                    PathGroupViewModel pathGroupViewModel = newItem as PathGroupViewModel;
                    if (pathGroupViewModel != null && pathGroupViewModel.Name != null)
                    {
                        this.PathFragmentToPathGroupMap.Add(pathGroupViewModel.Name, pathGroupViewModel);
                        this.viewModelToLastKnownPathFragmentMap.Add(pathGroupViewModel, pathGroupViewModel.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Handle notification that the name of one of our children may have changed.
        /// </summary>
        private void NotifyChildNameChanged(PathGroupViewModel pathGroupViewModel)
        {
            // if it's still managed by me
            if (this.FilterCollection.Contains(pathGroupViewModel))
            {
                // remove the old mapping if we have one.
                string oldKey;
                // The old key is the name the child had when it was registered, which may differ
                // from its current name.
                if (this.viewModelToLastKnownPathFragmentMap.TryGetValue(pathGroupViewModel, out oldKey))
                {
                    this.PathFragmentToPathGroupMap.Remove(oldKey);
                }

                if (pathGroupViewModel.Name != null)
                {
                    PathGroupViewModel existingSibling;
                    if (this.PathFragmentToPathGroupMap.TryGetValue(pathGroupViewModel.Name, out existingSibling))
                    {
                        // if a matching sibling already exists move all of my children to it and remove myself.
                        foreach (ViewModelBase child in pathGroupViewModel.FilterCollection)
                        {
                            existingSibling.AddChildWithSorting(child);
                        }

                        this.FilterCollection.Remove(pathGroupViewModel);
                    }
                    else
                    {
                        // no special handling needed, just remap
                        this.PathFragmentToPathGroupMap.Add(pathGroupViewModel.Name, pathGroupViewModel);
                        // Use the indexer, not Add, because the child's entry may still exist from
                        // its earlier name.
                        this.viewModelToLastKnownPathFragmentMap[pathGroupViewModel] = pathGroupViewModel.Name;
                    }
                }
                else if (oldKey != null)
                {
                    // if we didn't have a name and now don't know what to call this group.
                    this.viewModelToLastKnownPathFragmentMap.Remove(pathGroupViewModel);
                }
            }
        }

        /// <summary>
        /// Recursively delete this path group
        /// </summary>
        public override void Delete(bool confirm)
        {
            // Groups among the children remove themselves from this collection in their own
            // Delete, so the loop runs on a copy. Detaching from the parent comes last, and that
            // also drops this group's map entries in the parent.
            base.Delete( confirm );

            // Make sure that any children are also removed
            foreach( var child in new List<ViewModelBase>( this.FilterCollection ) )
            {
                child.Delete(confirm);
            }

            var pathGroupTreeParent = this.TreeParent as PathGroupViewModel;

            if( pathGroupTreeParent != null )
            {
                pathGroupTreeParent.FilterCollection.Remove( this );
            }
        }

    }
}
