/*
 * Keeps a tree of folder groups for view models in step with each view model's
 * LogicalDisplayFolder path, in which '/' and '\' separate segments. AddItem, MoveItem and
 * RemoveItem pick a target group through one of two placement strategies: one makes a group per
 * path segment, the other stores several segments in a single group name and splits or merges
 * names as items arrive and leave. A group holds its child groups and view models in Groups,
 * ViewModels and the base FilterCollection, which are kept in step, and shows them through the
 * sorted Items view. Refreshes of that view go through TryItemsRefresh, which defers while a
 * shared static flag disables sorting and catches up when that flag's change event reports it
 * cleared. Label counts sum over the subtree, and delete-all gathers deletable items from the
 * whole subtree; the object-selector and root group types at the end add a hosted object, or a
 * fixed name and icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Windows.Controls.Command;

namespace Ixvatro.Windows.Controls.ViewModel
{
    /// <summary>
    /// The LogicalDisplayFolderGroupViewModel class is a special grouping mechanism that in addition to filtering also has the
    /// function of using the '/' and '\' characters in a group name as file system like formatted paths. The LogicalDisplayFolder
    /// property of each viewmodel that is a member of the group can be thought of as the file name, and the logical display
    /// folder is path of the file.
    /// </summary>
    public class LogicalDisplayFolderGroupViewModel : GroupViewModelBase
    {
        /// <summary>
        /// Set when a refresh was skipped because sorting was disabled; cleared once the deferred
        /// refresh runs in the static flag's change handler.
        /// </summary>
        private bool _hasPendingItemsRefresh;
        /// <summary>
        /// Top of the tree this group belongs to; MoveItem searches from here, so a moved item can
        /// land anywhere in the tree, not just below this group.
        /// </summary>
        private readonly LogicalDisplayFolderGroupViewModel _rootGroup;
        private string _name;
        private string _tag;
        /// <summary>
        /// Chooses the placement strategy in GetTargetGroup and enables merging of single-child
        /// folders in RemoveViewModel; groups created by the combining strategy have it set to
        /// true.
        /// </summary>
        private bool _combineNestedFoldersWithoutLeafNodes;
        private ImageSource _icon16;

        public LogicalDisplayFolderGroupViewModel(ViewModelBase parent, LogicalDisplayFolderGroupViewModel rootGroup, ImageSource icon16, string contextMenuName)
            : base(parent)
        {
            // Every instance registers on the shared static event, so a refresh deferred in any
            // group runs once sorting is re-enabled.
            VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSortingChanged += VulcanNotifyPropertyChangedOnDisableLogicalDisplayFolderSortingChanged;
            DeleteAll = new DelegateCommand(OnDeleteAll, OnCanDeleteAll);

            ContextMenuName = contextMenuName;

            // A null root means this group is the top of its own tree, as for
            // RootLogicalDisplayFolderGroupViewModel, which passes null.
            _rootGroup = rootGroup ?? this;
            Groups = new ObservableCollection<LogicalDisplayFolderGroupViewModel>();
            ViewModels = new ObservableCollection<ViewModelBase>();

            // Null when the parent is not a folder group; FullPath, RemoveViewModel and the
            // combining walk all stop climbing at a null ParentGroup.
            ParentGroup = parent as LogicalDisplayFolderGroupViewModel;

            // Items is a sorted view over FilterCollection, so SelectFirstLeafNode, the expand and
            // collapse walks and neighbour selection on removal follow the displayed order rather
            // than insertion order.
            Items = new ListCollectionView(FilterCollection) { CustomSort = LogicalDisplayFolderChildSorter.GetInstance() };

            // Without an explicit icon the group shows the application's shared folder icon
            // resource.
            if (icon16 == null)
            {
                _icon16 = (ImageSource)Application.Current.FindResource("icon16_Folder");
            }
            else
            {
                _icon16 = icon16;
            }
        }

        /// <summary>
        /// Forces a manual refresh for deferred items.
        /// </summary>
        private void VulcanNotifyPropertyChangedOnDisableLogicalDisplayFolderSortingChanged(
            object sender, bool newValue)
        {
            // Runs only on the transition to sorting enabled; if no refresh was skipped meanwhile,
            // nothing is done.
            if (!newValue && _hasPendingItemsRefresh)
            {
                _hasPendingItemsRefresh = false;
                Items.Refresh();
            }
        }

        /// <summary>
        /// Respects the DisableLogicalDisplayFolderSorting static property
        /// by deferring the Items.Refresh operation.
        /// </summary>
        private void TryItemsRefresh()
        {
            // While sorting is disabled the request is only recorded, so several changes made
            // during that time cost one refresh later.
            if (VulcanNotifyPropertyChanged.DisableLogicalDisplayFolderSorting)
            {
                _hasPendingItemsRefresh = true;
            }
            else
            {
                Items.Refresh();
            }
        }

        /// <summary>
        /// Depth-first search in view order: a child group is searched first and, if it holds no
        /// leaf, the next sibling is tried; the first non-group child found is selected. Returns
        /// false when the subtree holds no leaf at all, for example a chain of empty groups.
        /// </summary>
        public bool SelectFirstLeafNode()
        {
            foreach (ViewModelBase child in Items)
            {
                LogicalDisplayFolderGroupViewModel group = child as LogicalDisplayFolderGroupViewModel;
                if (group != null)
                {
                    if (group.SelectFirstLeafNode())
                    {
                        return true;
                    }
                }
                else
                {
                    child.IsSelected = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Recurses through child groups in the Items view; groups the view does not list are not
        /// reached.
        /// </summary>
        public void ExpandAllGroups()
        {
            IsExpanded = true;
            foreach (ViewModelBase viewModel in Items)
            {
                LogicalDisplayFolderGroupViewModel logicalDisplayFolderGroupViewModel = viewModel as LogicalDisplayFolderGroupViewModel;
                if (logicalDisplayFolderGroupViewModel != null)
                {
                    logicalDisplayFolderGroupViewModel.ExpandAllGroups();
                    logicalDisplayFolderGroupViewModel.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Mirrors ExpandAllGroups, setting IsExpanded to false down the same view-order walk.
        /// </summary>
        public void CollapseAllGroups()
        {
            IsExpanded = false;
            foreach (ViewModelBase viewModel in Items)
            {
                LogicalDisplayFolderGroupViewModel logicalDisplayFolderGroupViewModel = viewModel as LogicalDisplayFolderGroupViewModel;
                if (logicalDisplayFolderGroupViewModel != null)
                {
                    logicalDisplayFolderGroupViewModel.CollapseAllGroups();
                    logicalDisplayFolderGroupViewModel.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Static, so switching it affects the DisplayLabel of every non-root group at once.
        /// </summary>
        [Browsable(false)]
        public static bool ShowCounts { get; set; }

        [Browsable(false)]
        public LogicalDisplayFolderGroupViewModel RootGroup
        {
            get { return _rootGroup; }
        }

        [Browsable(false)]
        public ObservableCollection<LogicalDisplayFolderGroupViewModel> Groups
        {
            get; private set;
        }

        [Browsable(false)]
        public ObservableCollection<ViewModelBase> ViewModels
        {
            get; private set;
        }

        [Browsable(false)]
        public ListCollectionView Items
        {
            get; private set;
        }

        [Browsable(false)]
        public virtual string DisplayLabel
        {
            get 
            {
                // With counts on, a group named Models whose subtree shows 3 of 5 items reads
                // "Models (3/5)".
                if (ShowCounts)
                {
                    return String.Format(CultureInfo.CurrentCulture, "{0} ({1})", Name, FilterCountDisplay);
                }
                else
                {
                    return Name;
                }
            }
        }

        [Browsable(false)]
        public override string Name
        {
            get { return _name; }
            set
            {
                // DisplayLabel also changes because it is built from Name, so bindings to the
                // label are told as well.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("DisplayLabel");
                }
            }
        }

        [Browsable(false)]
        public string Tag
        {
            get { return _tag; }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Gets the full path of all nested groups, denoted by '/' separators.
        /// </summary>
        [Browsable(false)]
        public string FullPath
        {
            get
            {
                // Collects names from this group upward, then reverses them, so the result reads
                // from the topmost group down.
                List<string> groupPath = new List<string>();
                LogicalDisplayFolderGroupViewModel group = this;
                while (group != null)
                {
                    groupPath.Add(group.Name);
                    // The climb stops below a parent implementing
                    // IRootLogicalDisplayFolderGroupViewModel, so the root's own name is left out:
                    // a group B under group A under the root gives "A/B". Names that already hold
                    // several segments, as the combining strategy makes, appear joined as they
                    // are.
                    group = group.ParentGroup is IRootLogicalDisplayFolderGroupViewModel ? null : group.ParentGroup; 
                }
                if (groupPath.Count > 0)
                {
                    groupPath.Reverse();
                    return string.Join("/", groupPath);
                }

                return null;
            }
        }

        [Browsable(false)]
        public bool IsEmpty
        {
            // Used by RemoveViewModel to prune emptied groups and by the combining placement to
            // detect a tree with no groups yet.
            get { return Groups.Count == 0 && ViewModels.Count == 0; }
        }

        [Browsable(false)]
        public LogicalDisplayFolderGroupViewModel ParentGroup
        {
            get;
            set;
        }

        [Browsable(false)]
        protected int HierarchyVisibleCount
        {
            get
            {
                // FilterCollection holds child groups alongside view models, so one is subtracted
                // per unfiltered child group to drop that group's own entry and count only its
                // contents. With 2 visible items plus 1 visible child group (VisibleCount 3) whose
                // subtree shows 4, the result is 3 + 4 - 1 = 6.
                return VisibleCount + Groups.Sum(i => i.HierarchyVisibleCount) - Groups.Count(i => !i.IsFiltered);
            }
        }

        [Browsable(false)]
        public int HierarchyCollectionCount
        {
            get
            {
                // Same sum over all items, subtracting every child group's entry; filtering does
                // not apply here.
                return CollectionCount + Groups.Sum(i => i.HierarchyCollectionCount) - Groups.Count;
            }
        }

        /// <summary>
        /// Gets an overridable filter count display.
        /// </summary>
        [Browsable(false)]
        public override string FilterCountDisplay
        {
            get
            {
                var visibleCount = HierarchyVisibleCount;
                var collectionCount = HierarchyCollectionCount;
                // Shows "visible/total" only when filtering hides something, for example "3/5",
                // and the plain total such as "5" otherwise.
                if (visibleCount != collectionCount)
                {
                    return visibleCount + "/" + collectionCount;
                }

                return collectionCount.ToString(CultureInfo.CurrentCulture);
            }
        }

        [Browsable(false)]
        public virtual string ToolTip
        {
            get { return String.Format(CultureInfo.CurrentCulture, "{0} ({1})", Name, FilterCountDisplay); }
        }

        /// <summary>
        /// Groups and FilterCollection must stay in step; ParentGroup is not set here, so the
        /// caller's constructor argument or MoveItemsToGroup has to set it.
        /// </summary>
        private void AddGroup(LogicalDisplayFolderGroupViewModel logicalDisplayFolderGroupViewModel)
        {
            Groups.Add(logicalDisplayFolderGroupViewModel);
            FilterCollection.Add(logicalDisplayFolderGroupViewModel);
        }

        private void RemoveGroup(LogicalDisplayFolderGroupViewModel logicalDisplayFolderGroupViewModel)
        {
            Groups.Remove(logicalDisplayFolderGroupViewModel);
            FilterCollection.Remove(logicalDisplayFolderGroupViewModel);
        }

        private void AddViewModel(ViewModelBase viewModelBase)
        {
            // The back-reference lets MoveItem and RemoveItem find the item's current group
            // without searching the tree.
            viewModelBase.LogicalDisplayFolderGroupViewModel = this;
            ViewModels.Add(viewModelBase);
            FilterCollection.Add(viewModelBase);
            // The listener re-sorts this group's view when the item's name edit finishes;
            // RemoveViewModel and MoveItemsToGroup detach it again.
            AddWeakEventListener(viewModelBase, OnViewModelPropertyChanged);
        }

        private void RemoveViewModel(ViewModelBase viewModelBase)
        {
            viewModelBase.LogicalDisplayFolderGroupViewModel = null;
            // Removes the item from FilterCollection and selects a neighbour in the view before
            // the group is emptied or reshaped below.
            OnRemovingFromFilterCollection(viewModelBase);
            ViewModels.Remove(viewModelBase);
            RemoveWeakEventListener(viewModelBase, OnViewModelPropertyChanged);
            LogicalDisplayFolderGroupViewModel group = this;
            // Climbs from this group toward the root, pruning groups left empty and, when
            // combining, merging a group whose only content is one child group; the walk stops at
            // the first group needing neither change or at a group with a null Name. Each prune
            // can empty the parent, which the next step handles.
            while (group != null && group.Name != null)
            {
                if (group.IsEmpty && group.ParentGroup != null)
                {
                    group.ParentGroup.RemoveGroup(group);
                }
                else if (CombineNestedFoldersWithoutLeafNodes && group.ViewModels.Count == 0 && group.Groups.Count == 1)
                {
                    // combine empty hierarchical groups with single middle group
                    LogicalDisplayFolderGroupViewModel child = group.Groups[0];
                    // Example: group "A" left with no items and only child "B" becomes "A/B" and
                    // takes over B's child groups and items.
                    string childName = child.Name;
                    group.RemoveGroup(child);
                    group.Name += "/" + childName;
                    MoveItemsToGroup(child, group);
                }
                else
                {
                    break;
                }

                // Continues with the parent, whose contents may have changed through the prune or
                // merge just made.
                group = group.ParentGroup;
            }
        }

        private void MoveItemsToGroup(LogicalDisplayFolderGroupViewModel sourceGroup, LogicalDisplayFolderGroupViewModel targetGroup)
        {
            // Copies are iterated because the source collections are modified inside the loops.
            // Moved groups get the target as their new ParentGroup.
            foreach (var group in sourceGroup.Groups.ToList())
            {
                // The item is taken out of FilterCollection directly rather than through
                // OnRemovingFromFilterCollection, so moving does not change the selection.
                sourceGroup.FilterCollection.Remove(group);
                sourceGroup.Groups.Remove(group);
                group.ParentGroup = targetGroup;
                targetGroup.AddGroup(group);
            }
            foreach (var viewModel in sourceGroup.ViewModels.ToList())
            {
                sourceGroup.FilterCollection.Remove(viewModel);
                sourceGroup.ViewModels.Remove(viewModel);
                // The source's listener is detached here and AddViewModel attaches the target's,
                // so each item keeps exactly one group listening to it.
                RemoveWeakEventListener(viewModel, sourceGroup.OnViewModelPropertyChanged);
                targetGroup.AddViewModel(viewModel);
            }
            // Only the target's view is refreshed; the source's view updates through its
            // FilterCollection changes.
            targetGroup.TryItemsRefresh();
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // force a refresh if we change the name of an item

            IReferenceableViewModel referenceableViewModel = sender as IReferenceableViewModel;
            // Renames re-sort the view only once editing ends: while IsInEditMode is true, name
            // changes are ignored, and leaving edit mode triggers the refresh. Senders that are
            // not IReferenceableViewModel never trigger a refresh.
            if (referenceableViewModel != null && !referenceableViewModel.IsInEditMode &&
                (e.PropertyName == "Name" || e.PropertyName == "IsInEditMode"))
            {
                TryItemsRefresh();
            }
        }

        private void OnRemovingFromFilterCollection(ViewModelBase viewModelToDelete)
        {
            // The index is taken before removal so the item that slides into that slot becomes
            // selected. Removing c from [a, b, c] leaves index 2 past the end, so it becomes 1 and
            // b is selected; removing b selects c, now at index 1. An item not in the view gives
            // -1, and an emptied list gives -1 after the adjustment, and nothing is selected.
            int index = Items.IndexOf(viewModelToDelete);

            FilterCollection.Remove(viewModelToDelete);
            if (index >= Items.Count)
            {
                // select the last item in the list
                index = Items.Count - 1;
            }

            // select an item if the list is not empty
            if (index >= 0)
            {
                ((ViewModelBase)Items.GetItemAt(index)).IsSelected = true;
            }
        }

        /// <summary>
        /// Adds an child viewmodel to the most hierarchically matching child group based on its LogicalDisplayFolder.
        /// It's possible that no new groups are created.
        /// </summary>
        public void AddItem(ViewModelBase viewModelBase)
        {
            // Searches from this group, not from the tree root, creating missing groups as needed;
            // a null result leaves the item where it is.
            LogicalDisplayFolderGroupViewModel group = GetTargetGroup(viewModelBase, this, true);
            if (group != null)
            {
                // The item leaves its previous group first, which may prune or merge that group's
                // ancestors before it joins the new group.
                if (viewModelBase.LogicalDisplayFolderGroupViewModel != null)
                {
                    viewModelBase.LogicalDisplayFolderGroupViewModel.RemoveViewModel(viewModelBase);
                }
                group.AddViewModel(viewModelBase);
                group.TryItemsRefresh();
            }
        }

        /// <summary>
        /// Moves the viewmodel from its current group to its new target group based on the view model's LogicalDisplayFolder.
        /// </summary>
        public void MoveItem(ViewModelBase viewModelBase)
        {
            LogicalDisplayFolderGroupViewModel currentGroup = viewModelBase.LogicalDisplayFolderGroupViewModel;
            // Placement is recomputed from the tree root using the item's current
            // LogicalDisplayFolder.
            LogicalDisplayFolderGroupViewModel newGroup = GetTargetGroup(viewModelBase, _rootGroup, true);

            // When the path still resolves to the same group nothing is done, which also covers
            // the no-combine case of renaming the item's own group in place. A null new group
            // leaves the item removed and placed nowhere.
            if (currentGroup != newGroup)
            {
                if (currentGroup != null)
                {
                    currentGroup.RemoveViewModel(viewModelBase);
                }

                if (newGroup != null)
                {
                    newGroup.AddViewModel(viewModelBase);
                    newGroup.TryItemsRefresh();
                }
            }
        }

        /// <summary>
        /// Removes the child viewmodel from its current group.
        /// </summary>
        public void RemoveItem(ViewModelBase viewModelBase)
        {
            // Acts on the item's current group, wherever it sits in the tree, rather than on this
            // group.
            LogicalDisplayFolderGroupViewModel currentGroup = viewModelBase.LogicalDisplayFolderGroupViewModel;
            if (currentGroup != null)
            {
                currentGroup.RemoveViewModel(viewModelBase);
            }
        }

        /// <summary>
        /// Removes all viewmodels under this group.
        /// </summary>
        public void Clear()
        {
            // Empties the collections directly rather than through RemoveViewModel, so no
            // neighbour is selected and no ancestor groups are pruned or merged.
            Groups.Clear();
            ViewModels.Clear();
            FilterCollection.Clear();
            TryItemsRefresh();
        }

        private LogicalDisplayFolderGroupViewModel GetTargetGroup(ViewModelBase viewModelBase, LogicalDisplayFolderGroupViewModel rootGroup, bool createMissingGroups)
        {
            // The strategy is chosen by this group's flag, not the flag of the group passed as
            // root.
            return CombineNestedFoldersWithoutLeafNodes
                ? GetTargetGroupWithCombine(viewModelBase, rootGroup, createMissingGroups)
                : GetTargetGroupNoCombine(viewModelBase, rootGroup, createMissingGroups);
        }

        /// <summary>
        /// Combines empty, sparsely populated groups to save space in the project explorer
        /// </summary>
        private LogicalDisplayFolderGroupViewModel GetTargetGroupWithCombine(ViewModelBase viewModelBase, LogicalDisplayFolderGroupViewModel rootGroup, bool createMissingGroups)
        {
            // Any exception during placement returns null, so AddItem leaves the item in place and
            // MoveItem leaves it removed.
            try
            {
            // An empty or whitespace folder falls through to the end and places the item directly
            // in the root group.
            string logicalDisplayFolder = viewModelBase.LogicalDisplayFolder;
            if (rootGroup != null && !string.IsNullOrWhiteSpace(logicalDisplayFolder))
            {
                // handle case where there are no other groups
                if (rootGroup.IsEmpty)
                {
                    // The first group created under an empty root takes the whole folder string,
                    // unsplit, as its name, for example "A/B/C".
                    LogicalDisplayFolderGroupViewModel group = new LogicalDisplayFolderGroupViewModel(rootGroup, rootGroup, null, rootGroup.ContextMenuName)
                                                                   {
                                                                       Name = logicalDisplayFolder,
                                                                       IsExpanded = true,
                                                                       CombineNestedFoldersWithoutLeafNodes = true,
                                                                       Tag = rootGroup.Tag
                                                                   };
                    rootGroup.AddGroup(group);
                    return group;
                }
                
                // find group with common root based on first character of display folder
                LogicalDisplayFolderGroupViewModel foundGroup = null;
                // The first character is compared, and the first segment must match as well. MaxMatch
                // then decides how much of the path really matches.
                foreach (LogicalDisplayFolderGroupViewModel candidateGroup in rootGroup.Groups)
                {
                    // A candidate qualifies when its first character equals the folder's and
                    // MaxMatch finds a match ending at a segment boundary; the first qualifying
                    // child in Groups order is used.
                    if (!string.IsNullOrWhiteSpace(candidateGroup.Name) && candidateGroup.Name.Length > 0 && logicalDisplayFolder.Length > 0 && candidateGroup.Name[0] == logicalDisplayFolder[0]
                        && MaxMatch(candidateGroup.Name, logicalDisplayFolder.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries)).Item1 > -1)
                    {
                        foundGroup = candidateGroup;
                        break;
                    }
                }

                // no matching group with common, so add directly
                if (foundGroup == null)
                {
                    LogicalDisplayFolderGroupViewModel group = new LogicalDisplayFolderGroupViewModel(rootGroup, rootGroup, null, rootGroup.ContextMenuName)
                        {
                            Name = logicalDisplayFolder,
                            IsExpanded = true,
                            CombineNestedFoldersWithoutLeafNodes = true,
                            Tag = rootGroup.Tag
                        };
                    rootGroup.AddGroup(group);
                    return group;
                }

                // found a matching root, compare with longest prefix
                string[] remainingGroupPathElements = logicalDisplayFolder.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                // MaxMatch returns the index of the last matching character of the group name and
                // the folder segments it did not consume, or null when all were consumed.
                int prefixLength = -1;
                Tuple<int, string[]> prefixResult = MaxMatch(foundGroup.Name, remainingGroupPathElements);
                prefixLength = prefixResult.Item1;
                remainingGroupPathElements = prefixResult.Item2;

                // compare if the common prefix reached all the way up the hierarchy
                // iteratively go from group to group, comparing the longest prefix
                // as we go, if we find a common prefix, try to go deeper in the hierarchy
                // if we can't go deeper in the hierarchy, then compare the remainder of the LogicalDisplayFolder against
                // each path segment, adding to the deepest point in the hierarchy
                // eg: Matching foundGroup.Name = "A/B/C/D" and logicalDisplayFolder = "A/B/C/E/F" means that "A/B/C" is split into sub groups "D" and "E/F"
                while (true)
                {
                    if (prefixLength == -1)
                    {
                        // no common prefix, abort
                        return null;
                    }

                    // isolate the remainder of group name that doesn't match the prefix
                    if (foundGroup.Name.Length > prefixLength + 1)
                    {
                        // split parent
                        string groupPrefix = foundGroup.Name.Substring(0, prefixLength + 1);
                        // prefixLength + 1 is the length of the matched prefix and prefixLength +
                        // 2 skips the separator after it. For name "A/B/C/D" matched with prefix
                        // length 4, the group becomes "A/B/C" and the remainder "D".
                        string groupRemainder = foundGroup.Name.Substring(prefixLength + 2);
                        foundGroup.Name = groupPrefix;
                        // The new group for the remainder must be filled by MoveItemsToGroup
                        // before being added to foundGroup, otherwise it would be moved into
                        // itself. It keeps foundGroup's expanded state so the old contents look
                        // unchanged.
                        LogicalDisplayFolderGroupViewModel splitGroup = new LogicalDisplayFolderGroupViewModel(foundGroup, rootGroup, null, rootGroup.ContextMenuName)
                            {
                                Name = groupRemainder,
                                IsExpanded = foundGroup.IsExpanded,
                                CombineNestedFoldersWithoutLeafNodes = true,
                                Tag = rootGroup.Tag
                            };

                        // move all children from parent to child
                        MoveItemsToGroup(foundGroup, splitGroup);

                        // finally add the partial-match remainder to the top-level parent
                        foundGroup.AddGroup(splitGroup);

                        // add new group containing the remainder of the LogicalDisplayFolder
                        if (remainingGroupPathElements != null && remainingGroupPathElements.Length > 0)
                        {
                            // deeper hierarchy folder names
                            string nextNestedGroupName = string.Join("/", remainingGroupPathElements);
                            // Example: splitting "A/B/C/D" for folder "A/B/C/E/F" leaves "A/B/C"
                            // holding "D" and the new "E/F", and the item goes into "E/F".
                            LogicalDisplayFolderGroupViewModel nextNestedGroup = new LogicalDisplayFolderGroupViewModel(foundGroup, rootGroup, null, rootGroup.ContextMenuName)
                                                                                     {
                                                                                         Name = nextNestedGroupName,
                                                                                         IsExpanded = true,
                                                                                         CombineNestedFoldersWithoutLeafNodes = true,
                                                                                         Tag = rootGroup.Tag
                                                                                     };
                            foundGroup.AddGroup(nextNestedGroup);
                            return nextNestedGroup;
                        }
                        // No folder segments remain, so the item belongs in the shortened prefix
                        // group itself; for name "A/B" and folder "A" the group becomes "A" with
                        // child "B".
                        return foundGroup;
                    }

                    // Reached when the whole group name matched, for example name "A/B" and folder
                    // "A/B/C" leaving ["C"].
                    if (remainingGroupPathElements != null && remainingGroupPathElements.Length > 0)
                    {
                        // common prefix consumed the entire group name, try to find a deeper match
                        bool matched = false;
                        // The first child whose name matches the remaining segments at a segment
                        // boundary becomes the new foundGroup, and the loop repeats to split or
                        // descend further.
                        foreach (LogicalDisplayFolderGroupViewModel childGroup in foundGroup.Groups)
                        {
                            Tuple<int, string[]> possibleNewMatch = MaxMatch(childGroup.Name, remainingGroupPathElements);
                            if (possibleNewMatch.Item1 > -1)
                            {
                                foundGroup = childGroup;
                                prefixLength = possibleNewMatch.Item1;
                                remainingGroupPathElements = possibleNewMatch.Item2;
                                matched = true;
                                break;
                            }
                        }

                        if (matched)
                        {
                            continue;
                        }

                        // the remainder of the LogicalDisplayFolder didn't match any subgroups so add the remainder of the LogicalDisplayFolder as a subgroup
                        LogicalDisplayFolderGroupViewModel newGroup = new LogicalDisplayFolderGroupViewModel(foundGroup, rootGroup, null, rootGroup.ContextMenuName)
                                                                          {
                                                                              Name = string.Join("/", remainingGroupPathElements),
                                                                              IsExpanded = true,
                                                                              CombineNestedFoldersWithoutLeafNodes = true,
                                                                              Tag = rootGroup.Tag
                                                                          };
                        // No child shares a prefix, so the remaining segments become one new
                        // group, for example "C/D", below foundGroup.
                        foundGroup.AddGroup(newGroup);
                        return newGroup;
                    }

                    // the original name hit the end, so add to this path
                    return foundGroup;
                }
            }
            }
            catch (Exception)
            {
                // abort because an error occurred
                return null;
            }

            // ungrouped, add to root
            return rootGroup;
        }

        /// <summary>
        /// Compares a group name character by character with the folder segments joined by '/',
        /// treating '\' in the name as '/'. A match counts only up to a segment boundary: the index
        /// recorded is the character before a matching separator, or the last character when the
        /// name ends inside matching text. Name "A/B/C/D" against ["A","B","C","E","F"] stops at
        /// 'D' versus 'E' and returns (4, ["E","F"]); name "AB" against ["A"] fails at 'B' versus
        /// '/' and returns -1. Returns null for a blank name.
        /// </summary>
        private static Tuple<int, string[]> MaxMatch(string candidate, string[] groupPathElements)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                return null;
            }
            int groupPathIndex = 0;
            // Callers pass the split folder path; the first segment is compared first.
            string groupPath = groupPathElements[groupPathIndex];
            int groupPathSegmentIndex = 0;
            int maxMatchIndex = -1;

            for (int candidateIndex = 0; candidateIndex < candidate.Length; candidateIndex++)
            {
                char groupPathChar = '\0';
                // Takes the next character of the current segment while it has any left.
                if (groupPath.Length > groupPathSegmentIndex)
                {
                    groupPathChar = groupPath[groupPathSegmentIndex++];
                }
                else
                {
                    // Past the current segment: move to the next one and compare a virtual '/'
                    // against the name, so segment ends line up with separators in the name.
                    if (groupPathElements.Length <= groupPathIndex)
                    {
                        break;
                    }

                    groupPathIndex++;
                    groupPathSegmentIndex = 0;
                    // When no segment follows, groupPath keeps the exhausted last segment, which
                    // then restarts from its first character on the next name character.
                    groupPathChar = '/'; // handle logic as if it was a path separator
                    if (groupPathElements.Length > groupPathIndex)
                    {
                        groupPath = groupPathElements[groupPathIndex];
                    }
                }

                char candidateChar = candidate[candidateIndex];
                if (candidateChar == '\\')
                {
                    candidateChar = '/';
                }

                if (groupPathChar != candidateChar)
                {
                    break;
                }
                // A matching separator means everything before it matched whole segments, so the
                // boundary is recorded at the previous character.
                if (candidateChar == '/')
                {
                    maxMatchIndex = candidateIndex - 1;
                }
                else if (candidateIndex + 1 == candidate.Length)
                {
                    // The name ended inside matching text; if the current segment ended at the
                    // same character, that segment counts as consumed and is left out of the
                    // remainder.
                    maxMatchIndex = candidateIndex;
                    if (groupPath.Length == groupPathSegmentIndex)
                    {
                        groupPathIndex++;
                    }
                }
            }

            // The remainder starts at the first segment not fully consumed; for name "A/B" against
            // ["A","B"] it is null, meaning an exact match.
            return new Tuple<int, string[]>(maxMatchIndex, GetSubArray(groupPathElements, groupPathIndex));
        }

        /// <summary>
        /// Returns null rather than an empty array when nothing remains, which the combining
        /// placement treats as no segments left.
        /// </summary>
        private static string[] GetSubArray(string[] source, int startIndex)
        {
            if (startIndex < source.Length)
            {
                int remainingLength = source.Length - startIndex;
                string[] remaining = new string[remainingLength];
                for (int i = 0; i < remainingLength; i++)
                {
                    remaining[i] = source[i + startIndex];
                }

                return remaining;
            }

            return null;
        }

        /// <summary>
        /// Walks the split folder path one segment per level, matching child groups by exact,
        /// case-sensitive name, and returns the group for the last segment; a blank folder or null
        /// root places the item in the root.
        /// </summary>
        private static LogicalDisplayFolderGroupViewModel GetTargetGroupNoCombine(ViewModelBase viewModelBase, LogicalDisplayFolderGroupViewModel rootGroup, bool createMissingGroups)
        {
            string logicalDisplayFolder = viewModelBase.LogicalDisplayFolder;
            if (rootGroup == null || string.IsNullOrWhiteSpace(logicalDisplayFolder))
            {
                // ungrouped, add to root
                return rootGroup;
            }

            // iterate down the rootGroup hierarchy to find the existing group
            string[] groupPathElements = logicalDisplayFolder.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // Separators at either end or doubled are dropped by the split, so "/A//B/" resolves
            // like "A/B".
            LogicalDisplayFolderGroupViewModel existingGroup = rootGroup;
            foreach (string groupPathElement in groupPathElements)
            {
                LogicalDisplayFolderGroupViewModel currentGroup = existingGroup;
                // With several children of the same name, the first in Groups order is used.
                existingGroup = currentGroup.Groups.FirstOrDefault(i => i.Name == groupPathElement);
                if (createMissingGroups)
                {
                    if (existingGroup == null)
                    {
                        // check the special case that the viewmodel's parent group has the viewmodel as its only child
                        LogicalDisplayFolderGroupViewModel parentGroup = viewModelBase.LogicalDisplayFolderGroupViewModel;
                        // If the item's current group holds just one entry in total and sits
                        // directly under this level, it is renamed and reused instead of creating
                        // a sibling. Example: an item alone in "Old" under the root, moved to
                        // folder "New", leaves "Old" renamed "New" and MoveItem sees no change of
                        // group.
                        if (parentGroup != null && parentGroup.Groups.Count + parentGroup.ViewModels.Count == 1 && currentGroup.Groups.Contains(parentGroup))
                        {
                            existingGroup = parentGroup;
                            parentGroup.Name = groupPathElement;
                            parentGroup.IsExpanded = true;
                        }
                        else
                        {
                            // Segment groups use the root's icon and context menu and are expanded
                            // so the new path is visible.
                            existingGroup = new LogicalDisplayFolderGroupViewModel(currentGroup, rootGroup, rootGroup.Icon16, rootGroup.ContextMenuName)
                                                {
                                                    Name = groupPathElement,
                                                    IsExpanded = true,
                                                    CanUpdateParent = true,
                                                    Tag = rootGroup.Tag
                                                };
                            currentGroup.AddGroup(existingGroup);
                            currentGroup.TryItemsRefresh();
                        }
                    }
                    // Every level walked while creating groups is expanded, including existing
                    // ones.
                    currentGroup.IsExpanded = true;
                }
            }
            return existingGroup;
        }

        [Browsable(false)]
        public bool CombineNestedFoldersWithoutLeafNodes
        {
            // Changing this does not regroup items already placed; it affects later placements and
            // removals.
            get { return _combineNestedFoldersWithoutLeafNodes; }
            set
            {
                if (_combineNestedFoldersWithoutLeafNodes != value)
                {
                    _combineNestedFoldersWithoutLeafNodes = value;
                    OnPropertyChanged("CombineNestedFoldersWithoutLeafNodes");
                }
            }
        }

        [Browsable(false)]
        public ImageSource Icon16
        {
            // Always non-null: either the constructor argument or the shared folder icon resource.
            get { return _icon16; }
        }

        [Browsable(false)]
        public ICommand DeleteAll
        {
            get;
            private set;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "We know the types to be there.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We know the types to be there.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "We know the types to be there.")]
        public void OnDeleteAll()
        {
            // Gathers deletable items from this group and all descendant groups.
            List<ViewModelBase> itemsToDelete = new List<ViewModelBase>();
            GetDeletableItems(itemsToDelete);

            if (itemsToDelete.Count > 0)
            {
                // Calls OnDeleteItemList to support the scaffolding ObjectSelectorViewModel
                if (itemsToDelete.All(i => i is IExplorerItemViewModel))
                {
                    // When every item is an IExplorerItemViewModel, the whole list is handed to
                    // the first one's DeleteItemList, so one call deletes all of them.
                    itemsToDelete.OfType<IExplorerItemViewModel>().First().DeleteItemList(itemsToDelete);
                    return;
                }
            }

            // Also reached with an empty list, which is passed to this group's own DeleteItemList.
            DeleteItemList(itemsToDelete);
        }

        /// <summary>
        /// Gets a list of ViewModelBase's that can be deleted in this group and child groups.
        /// </summary>
        /// <param name="itemsToDelete">The list of ViewModelBase's to delete.</param>
        public void GetDeletableItems(List<ViewModelBase> itemsToDelete)
        {
            // Appends to the caller's list without clearing it: this group's deletable items
            // first, then each child group's, depth-first.
            itemsToDelete.AddRange(ViewModels.Where(i => i.CanDelete()));

            foreach (LogicalDisplayFolderGroupViewModel childGroup in Groups)
            {
                childGroup.GetDeletableItems(itemsToDelete);
            }
        }

        public bool OnCanDeleteAll()
        {
            // True as soon as any descendant group or any item of this group can be deleted;
            // evaluation stops at the first hit.
            if (!Groups.Any(i => i.OnCanDeleteAll()))
            {
                return ViewModels.Any(node => node.CanDelete());
            }

            return true;
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "8", Justification = "Auto Suppressed While Scaffolding.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "6", Justification = "We are confident that this is a reference.")]
    public class ObjectSelectorGroupViewModel : GroupViewModelBase
    {
        private object _hostedObject;

        /// <summary>
        /// Gets the object being edited by this view model.
        /// </summary>
        public object HostedObject
        {
            get { return _hostedObject; }
        }

        /// <summary>
        /// Wraps a group around an arbitrary hosted object that is set once here and exposed
        /// read-only.
        /// </summary>
        public ObjectSelectorGroupViewModel(ViewModelBase treeParent, object hostedObject): base(treeParent)
        {
            _hostedObject = hostedObject;
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "8", Justification = "Auto Suppressed While Scaffolding.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "6", Justification = "We are confident that this is a reference.")]
    public class ObjectSelectorGroupViewModel<T> : ObjectSelectorGroupViewModel where T : class
    {
        public T TypedHostedObject
        {
            // Returns the object given to the constructor cast to T, or null when null was given.
            get { return HostedObject as T; }
        }

        public ObjectSelectorGroupViewModel(ViewModelBase treeParent, T hostedObject): base(treeParent, hostedObject)
        {
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "6", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "8", Justification = "Auto Suppressed While Scaffolding.")]
    public class ObjectSelectorViewModel : ViewModelBase
    {
        private object _hostedObject;

        /// <summary>
        /// Gets the object being edited by this view model.
        /// </summary>
        public object HostedObject
        {
            get { return _hostedObject; }
        }

        /// <summary>
        /// Wraps a single item around an arbitrary hosted object that is set once here and exposed
        /// read-only.
        /// </summary>
        public ObjectSelectorViewModel(ViewModelBase treeParent, object hostedObject): base(treeParent)
        {
            _hostedObject = hostedObject;
        }
    }
    
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "6", Justification = "We are confident that this is a reference.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "8", Justification = "Auto Suppressed While Scaffolding.")]
    public class ObjectSelectorViewModel<T> : ObjectSelectorViewModel where T : class
    {
        public T TypedHostedObject
        {
            // Returns the object given to the constructor cast to T, or null when null was given.
            get { return HostedObject as T; }
        }

        public ObjectSelectorViewModel(ViewModelBase treeParent, T hostedObject): base(treeParent, hostedObject)
        {
        }
    }

    /// <summary>
    /// Represents the root of a type of LogicalDisplayFolder. See LogicalDisplayFolderGroupViewModel.
    /// </summary>
    public abstract class RootLogicalDisplayFolderGroupViewModel : LogicalDisplayFolderGroupViewModel, IRootLogicalDisplayFolderGroupViewModel
    {
        /// <summary>
        /// Fixed name returned by Name; renaming through the inherited setter does not change what
        /// Name returns.
        /// </summary>
        private readonly string _coreName;

        /// <summary>
        /// Passes null as root so this group becomes the top of its own tree. The icon is looked up
        /// by resource key, and a resource that is not an ImageSource yields null, which makes the
        /// base use the folder icon.
        /// </summary>
        protected RootLogicalDisplayFolderGroupViewModel(ViewModelBase parent, string coreName, string icon16ResourceKey, string contextMenuName)
            : base(parent, null, Application.Current.FindResource(icon16ResourceKey) as ImageSource, contextMenuName)
        {
            ContextMenuName = contextMenuName;
            _coreName = coreName;
        }

        /// <summary>
        /// Gets the name of this group.
        /// </summary>
        public override string Name
        {
            // Because this name is never null, the upward walk in RemoveViewModel reaches this
            // root and can prune its direct children.
            get { return _coreName; }
        }

        [Browsable(false)]
        public override string ToolTip
        {
            get { return Name; }
        }

        [Browsable(false)]
        public override string DisplayLabel
        {
            get
            {
                // Unlike the base label, counts are shown whatever ShowCounts is set to, for
                // example "Models (3/5)".
                return String.Format(CultureInfo.CurrentCulture, "{0} ({1})", Name, FilterCountDisplay);
            }
        }
    }
}
