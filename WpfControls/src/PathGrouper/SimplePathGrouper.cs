namespace Ixvatro.Windows.Controls.PathGrouper
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using global::Ixvatro.Windows.Controls.ViewModel;

    /// <summary>
    /// Self-managed tree, sorted by path.
    /// </summary>
    public class SimplePathGrouper : PathGrouperBase
    {
        /// <summary>
        /// Creates the root node in the tree.
        /// </summary>
        public SimplePathGrouper()
        {
            // Maps each leaf to the group it was placed in, so removal still works after the
            // leaf's Path has changed.
            this.lastKnownPathGroup = new Dictionary<ViewModelBase, PathGroupViewModel>();
        }

        /// <summary>
        /// Keep track of the last known parent group.
        /// </summary>
        private readonly Dictionary<ViewModelBase, PathGroupViewModel> lastKnownPathGroup;

        /// <summary>
        /// Handle PathProvider on property changed.
        /// </summary>
        private void pathProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IPathProvider pathProvider = sender as IPathProvider;
            if (pathProvider != null && e.PropertyName == "Path")
            {
                // trigger a potential recalculation
                var oldParent = this.FindPathParent(pathProvider.Path ?? string.Empty);

                var item = pathProvider as ViewModelBase;
                if (item != null)
                {
                    // The indexer throws for an untracked item. Items become tracked in OnAddPath,
                    // the same call that subscribes this handler.
                    if (this.lastKnownPathGroup[item] != oldParent)
                    {
                        // thing has moved and sort is wrong.  Cheaper to remove and add than to trigger collection
                        // const restarts.
                        this.OnRemovePath(pathProvider);
                        this.OnAddPath(pathProvider);
                    }
                    else
                    {
                        // in the same path location but won't have the correct sort position.
                        oldParent.EnsureChildSorted(item);
                    }
                }
            }
        }

        protected override void OnAddPath( IPathProvider pathProvider )
        {
            // parse this item's pathname
            string itemPath = pathProvider.Path;
            if (itemPath == null)
            {
                itemPath = string.Empty;
            }

            var currentPathGroup = this.RootPathGroupViewModel;
            string[] pathElements = itemPath.Split(Path.DirectorySeparatorChar);

            // ignore the last item because it's "the object itself".
            for (int i = 0; i < pathElements.Length - 1; i++)
            {
                string pathFragment = pathElements[i];

                PathGroupViewModel existingPathGroup = null;
                
                if (currentPathGroup.PathFragmentToPathGroupMap.TryGetValue(pathFragment, out existingPathGroup))
                {
                    currentPathGroup = existingPathGroup;
                }
                else
                {
                    // create a new path segment
                    PathGroupViewModel newPathGroup = new PathGroupViewModel(currentPathGroup)
                    {
                        Name = pathFragment
                    };

                    // Adding the group registers it in the map, so later items with the same
                    // fragment reuse it.
                    currentPathGroup.AddChildWithSorting(newPathGroup);

                    currentPathGroup = newPathGroup;
                }
            }

            var item = pathProvider as ViewModelBase;
            if (item != null)
            {
                currentPathGroup.AddChildWithSorting(item);
                this.lastKnownPathGroup[item] = currentPathGroup;
            }

            pathProvider.PropertyChanged += this.pathProvider_PropertyChanged;
        }

        protected override void OnRemovePath( IPathProvider pathProvider )
        {
            pathProvider.PropertyChanged -= this.pathProvider_PropertyChanged;
            PathGroupViewModel startingParent = null;
            var item = pathProvider as ViewModelBase;
            if (item != null && this.lastKnownPathGroup.TryGetValue(item, out startingParent))
            {
                this.lastKnownPathGroup.Remove(item);
                startingParent.FilterCollection.Remove(item);
            }

            // Walk up, deleting groups left empty. Deleting a group detaches it from its parent,
            // which may then be empty in turn. The parent is read before Delete runs.
            for (var pathGroup = startingParent; pathGroup != null; )
            {
                var parent = pathGroup.TreeParent as PathGroupViewModel;
                if (pathGroup.FilterCollection.Count == 0)
                {
                    pathGroup.Delete(true);
                }

                pathGroup = parent;
            }
        }
    }
}
