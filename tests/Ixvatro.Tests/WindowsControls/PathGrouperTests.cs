/*
 * Tests check that a grouper fed an observable collection of path providers keeps a tree of folder
 * groups in step with that collection. The tree must list folders and files in name order, drop a
 * folder once it is empty, start afresh after a clear, and move an item whose Path changes. Each
 * test builds a grouper, sets its source through the dependency property helper, changes the
 * source or an item, and then reads the root group. FileItem supplies the paths and raises a
 * change notice for Path, and Names flattens one level of a group into display names.
 */
namespace Ixvatro.Tests.WindowsControls
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    using Ixvatro.Windows.Controls.PathGrouper;
    using Ixvatro.Windows.Controls.ViewModel;

    using Xunit;

    /// <summary>
    /// SimplePathGrouper builds the folder tree of the explorer from the paths of its items.
    /// </summary>
    public class PathGrouperTests
    {
        /// <summary>
        /// The smallest path provider these tests need: setting Path raises a "Path" property
        /// change, and the move test relies on that notice.
        /// </summary>
        private sealed class FileItem : ViewModelBase, IPathProvider
        {
            private string _path;

            public FileItem(string path)
                : base(null)
            {
                _path = path;
            }

            public string Path
            {
                get
                {
                    return _path;
                }
                set
                {
                    _path = value;
                    OnPropertyChanged("Path");
                }
            }

            public string LastPathFragment
            {
                // Splits on the platform separator and keeps the last piece, so a combined "src"
                // and "a.biml" gives "a.biml", and "top.biml", having no separator, comes back
                // whole.
                get { return _path.Split(System.IO.Path.DirectorySeparatorChar).Last(); }
            }

            public void ChangeParentPath(string parentPath)
            {
                // Keeps the file name and swaps the folder: parent "old" with path "src/a.biml"
                // gives "old/a.biml"; unlike the Path setter, this raises no change notice.
                _path = System.IO.Path.Combine(parentPath, LastPathFragment);
            }
        }

        /// <summary>
        /// Maps each entry of a group's FilterCollection to a label: a folder group's Name, or
        /// otherwise the item's last fragment, with the cast assuming every non-group entry is a
        /// FileItem.
        /// </summary>
        private static string[] Names(PathGroupViewModel group)
        {
            return group.FilterCollection.Select(item => item is PathGroupViewModel ? ((PathGroupViewModel)item).Name : ((FileItem)item).LastPathFragment).ToArray();
        }

        [Fact]
        public void PathsBecomeSortedFolderGroupsWithTheirFilesUnderneath()
        {
            var grouper = new SimplePathGrouper();
            // The paths reach the grouper only through its PathsSource dependency property; they
            // are given out of order, so the expected arrays below show the grouper's sorting.
            DependencyPropertyHelper.SetValue(grouper, PathGrouperBase.PathsSourceProperty, new ObservableCollection<IPathProvider>
            {
                new FileItem(Path.Combine("src", "b.biml")),
                new FileItem("top.biml"),
                new FileItem(Path.Combine("src", "a.biml")),
                new FileItem(Path.Combine("lib", "x", "c.biml"))
            });

            var root = grouper.RootPathGroupViewModel;
            // The root lists its two folders and the loose file in name order; "b.biml" was added
            // before "a.biml" yet is expected after it.
            Assert.Equal(new[] { "lib", "src", "top.biml" }, Names(root));
            Assert.Equal(new[] { "a.biml", "b.biml" }, Names(root.PathFragmentToPathGroupMap["src"]));
            // A path two folders deep gives nested groups: "lib" holds group "x", which holds
            // "c.biml".
            Assert.Equal(new[] { "c.biml" }, Names(root.PathFragmentToPathGroupMap["lib"].PathFragmentToPathGroupMap["x"]));
        }

        [Fact]
        public void RemovingTheLastFileOfAFolderRemovesTheFolder()
        {
            var grouper = new SimplePathGrouper();
            var lonely = new FileItem(Path.Combine("lib", "x", "c.biml"));
            var source = new ObservableCollection<IPathProvider> { new FileItem("top.biml"), lonely };
            DependencyPropertyHelper.SetValue(grouper, PathGrouperBase.PathsSourceProperty, source);

            // Removing the only file under "lib/x" empties both "x" and "lib", and the test
            // expects both groups to disappear.
            source.Remove(lonely);

            Assert.Equal(new[] { "top.biml" }, Names(grouper.RootPathGroupViewModel));
            // The folder must leave the lookup map as well as the displayed list.
            Assert.False(grouper.RootPathGroupViewModel.PathFragmentToPathGroupMap.ContainsKey("lib"));
        }

        [Fact]
        public void ClearingTheSourceEmptiesTheTreeBeforeNewPathsArrive()
        {
            var grouper = new SimplePathGrouper();
            var source = new ObservableCollection<IPathProvider> { new FileItem("top.biml"), new FileItem(Path.Combine("lib", "x", "c.biml")) };
            DependencyPropertyHelper.SetValue(grouper, PathGrouperBase.PathsSourceProperty, source);

            // After the clear, the old "lib/x" branch must be gone, so the new file lands in a
            // "lib" that holds only "d.biml" and no "x".
            source.Clear();
            source.Add(new FileItem(Path.Combine("lib", "d.biml")));

            var root = grouper.RootPathGroupViewModel;
            Assert.Equal(new[] { "lib" }, Names(root));
            Assert.Equal(new[] { "d.biml" }, Names(root.PathFragmentToPathGroupMap["lib"]));
        }

        [Fact]
        public void AFileWhosePathChangesMovesToItsNewFolder()
        {
            var grouper = new SimplePathGrouper();
            var item = new FileItem(Path.Combine("src", "a.biml"));
            DependencyPropertyHelper.SetValue(grouper, PathGrouperBase.PathsSourceProperty, new ObservableCollection<IPathProvider> { item, new FileItem(Path.Combine("src", "b.biml")) });

            // The item leaves "src", which keeps "b.biml" and so survives, and a new "old" group
            // is created for it.
            item.Path = Path.Combine("old", "a.biml");

            var root = grouper.RootPathGroupViewModel;
            Assert.Equal(new[] { "old", "src" }, Names(root));
            Assert.Equal(new[] { "b.biml" }, Names(root.PathFragmentToPathGroupMap["src"]));
            Assert.Equal(new[] { "a.biml" }, Names(root.PathFragmentToPathGroupMap["old"]));
        }
    }
}
