namespace Ixvatro.Windows.Controls.PathGrouper
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using global::Ixvatro.Windows.Controls.ViewModel;

    /// <summary>
    /// Self-managed tree, sorted by path.
    /// </summary>
    public abstract class PathGrouperBase : DependencyObject
    {
        /// <summary>
        /// PathsSource DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PathsSourceProperty = DependencyProperty.Register(
            "PathsSource",
            typeof(IEnumerable),
            typeof(PathGrouperBase),
            new PropertyMetadata(OnPathsSourceChanged));

        /// <summary>
        /// Creates the root node in the tree.
        /// </summary>
        protected PathGrouperBase()
        {
            // The top group has no parent, so its name never appears in paths computed below it,
            // and setting it skips the parent re-sort.
            this.RootPathGroupViewModel = new PathGroupViewModel( null )
            {
                Name = "Files"
            };
        }

        /// <summary>
        /// Root of the tree.
        /// </summary>
        public PathGroupViewModel RootPathGroupViewModel { get; private set; }

        /// <summary>
        /// Collection of path providers.
        /// </summary>
        /// <remarks>This is the control's primary DataBinding property.</remarks>
        public IEnumerable PathsSource
        {
            get { return (IEnumerable)this.GetValue(PathsSourceProperty); }
            
            set { this.SetValue(PathsSourceProperty, value); }
        }

        /// <summary>
        /// Handle <see cref="PathsSourceProperty"/> PropertyChanged.
        /// </summary>
        /// <param name="o">Formerly OneWay-bound object.</param>
        /// <param name="e">Property event args.</param>
        private static void OnPathsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PathGrouperBase tree = o as PathGrouperBase;
            INotifyCollectionChanged oldNotifyCollectionChanged = e.OldValue as INotifyCollectionChanged;
            INotifyCollectionChanged newNotifyCollectionChanged = e.NewValue as INotifyCollectionChanged;

            if (tree != null)
            {
                // Only sources that implement INotifyCollectionChanged are used; a plain
                // IEnumerable is neither loaded nor cleared. Clearing the top group drops
                // everything that was displayed for the old source.
                if (oldNotifyCollectionChanged != null)
                {
                    // clear anything that came from this source
                    tree.RootPathGroupViewModel.FilterCollection.Clear();

                    // Remove handler.
                    oldNotifyCollectionChanged.CollectionChanged -= tree.PathsSourceCollectionChanged;
                }

                if (newNotifyCollectionChanged != null)
                {
                    IEnumerable newItemSource = newNotifyCollectionChanged as IEnumerable;

                    if (newItemSource != null)
                    {
                        // The foreach cast throws InvalidCastException for any item that doesn't
                        // implement IPathProvider.
                        foreach (IPathProvider pathProvider in newItemSource)
                        {
                            tree.OnAddPath(pathProvider);
                        }
                    }

                    // Add handler.
                    newNotifyCollectionChanged.CollectionChanged += tree.PathsSourceCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Handle <see cref="PathsSource"/> INotifyPropertyChanged events.
        /// </summary>
        protected void PathsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals run first, so a Replace or Move re-places the same provider instead of
            // adding it twice.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset carries no items, so rebuild from whatever the source now holds.
                this.RootPathGroupViewModel.FilterCollection.Clear();

                IEnumerable resetSource = sender as IEnumerable;
                if (resetSource != null)
                {
                    foreach (IPathProvider pathProvider in resetSource)
                    {
                        this.OnAddPath(pathProvider);
                    }
                }

                return;
            }

            if (e.OldItems != null)
            {
                foreach (IPathProvider pathProvider in e.OldItems)
                {
                    this.OnRemovePath(pathProvider);
                }
            }

            if (e.NewItems != null)
            {
                foreach (IPathProvider pathProvider in e.NewItems)
                {
                    this.OnAddPath(pathProvider);
                }
            }
        }

        /// <summary>
        /// Implementations place the provider under RootPathGroupViewModel, and OnRemovePath undoes
        /// that placement.
        /// </summary>
        protected abstract void OnAddPath(IPathProvider pathProvider);

        protected abstract void OnRemovePath(IPathProvider pathProvider);


        /// <summary>
        /// Search the entire existing tree for parent to hold "path"
        /// </summary>
        /// <returns>null if requested folder does not exist, otherwise existing folder</returns>
        protected PathGroupViewModel FindPathParent(string path)
        {
            PathGroupViewModel pathGroupViewModel = this.RootPathGroupViewModel;

            int lastDirectorySeparatorIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastDirectorySeparatorIndex == -1)
            {
                // the path was just a file name, return root
                return pathGroupViewModel;
            }

            //forget the file name for now
            path = path.Substring(0, lastDirectorySeparatorIndex);

            // Traverse the tree to find where our new leaf goes.
            bool madeProgress = true;
            while (madeProgress)
            {
                madeProgress = false;
                // After each match the loop starts over on the new group's keys. The break also
                // ends the enumeration of the dictionary that was just left.
                foreach (var key in pathGroupViewModel.PathFragmentToPathGroupMap.Keys)
                {
                    if (path.StartsWith(key, StringComparison.CurrentCulture))
                    {
                        // make sure we stop on a path separator - don't want to accept "FooBar" as a child of "Foo"
                        if (path.Length == key.Length || path[key.Length] == Path.DirectorySeparatorChar)
                        {
                            pathGroupViewModel = pathGroupViewModel.PathFragmentToPathGroupMap[key];
                            path = path.Length == key.Length ? string.Empty : path.Substring(key.Length + 1);
                            madeProgress = true;

                            // don't like altering the dictionary during a loop.
                            break;
                        }
                    }
                }
            }

            // Any text left over means some folder on the path has no group yet.
            if (!string.IsNullOrEmpty(path))
            {
                return null;
            }

            return pathGroupViewModel;
        }
    }
}
