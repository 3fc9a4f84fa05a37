using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.Dialogs;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing {
    /// <summary>
    /// Interaction logic for DirectoryBrowserDetailControl.xaml
    /// </summary>
    public partial class DirectoryBrowserDetailsControl : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryBrowserDetailsControl"/> class.
        /// </summary>
        public DirectoryBrowserDetailsControl() {
            this.InitializeComponent();
        }

        #endregion
        #region Dependency Properties
        /// <summary>
        /// Identifies the <see cref="Path"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register(
                "Path",
                typeof(string),
                typeof(DirectoryBrowserDetailsControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnPathChanged)
                )
        );

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        public string Path {
            get { return (string)this.GetValue(PathProperty); }
            set { this.SetValue(PathProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="PathProperty"/> dependency property changes value.
        /// </summary>
        /// <param name="o">A <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Information about the dependency property change.</param>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            // Lists the new path. If listing fails, the user is told and the previous path is
            // put back.
            DirectoryBrowserDetailsControl curObject = o as DirectoryBrowserDetailsControl;
            // The previous value is kept so it can be restored when the new path cannot be listed.
            string oldValue = e.OldValue as string;

            if (curObject != null) {
                try {
                    // RecomputeChildren can set DirectoryInfo before the listing fails. After a
                    // failure, DirectoryInfo may point at the new path while PathChildren still
                    // holds the old list.
                    curObject.RecomputeChildren();
                } catch (UnauthorizedAccessException exception) {
                    // Access denial is reported to the user and undone.
                    ModernConfirmationDialog.Show(
                        exception.Message,
                        "Unauthorized Access",
                        ConfirmationDialogType.Ok
                    );

                    // Writing the old value back raises this callback again, which relists the old
                    // path. If the old value was null, nothing is recomputed. Path binds two-way
                    // by default, so the restored value also flows back to a bound source.
                    curObject.Path = oldValue;
                } catch (Exception exception) {
                    // Any other failure is also reported to the user and undone.
                    ModernConfirmationDialog.Show(
                        exception.Message,
                        "Error",
                        ConfirmationDialogType.Ok
                    );

                    curObject.Path = oldValue;
                }
            }
        }


        /// <summary>
        /// Identifies the <see cref="SearchPattern"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SearchPatternProperty =
            DependencyProperty.Register(
                "SearchPattern",
                typeof(string),
                typeof(DirectoryBrowserDetailsControl),
                new FrameworkPropertyMetadata(null, OnSearchPatternChanged)
        );

        /// <summary>
        /// Gets or sets the search pattern.
        /// </summary>
        public string SearchPattern {
            get { return (string)this.GetValue(SearchPatternProperty); }
            set { this.SetValue(SearchPatternProperty, value); }
        }
        /// <summary>
        /// Called when the <see cref="SearchPatternProperty"/> dependency property changes value.
        /// </summary>
        /// <param name="o">A <see cref="DependencyObject"/> whose property has changed.</param>
        /// <param name="e">Information about the dependency property change.</param>
        private static void OnSearchPatternChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            var curUserControl = o as DirectoryBrowserDetailsControl;
            if (curUserControl != null) {
                try {
                    // A pattern change relists the current Path. Every failure here is ignored,
                    // including access denial, and the new pattern is kept.
                    curUserControl.RecomputeChildren();
                } catch (Exception) { }
            }
        }

        /// <summary>
        /// Identifies the <see cref="DirectoryInfo"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DirectoryInfoProperty =
            DependencyProperty.Register(
                "DirectoryInfo",
                typeof(DirectoryInfo),
                typeof(DirectoryBrowserDetailsControl)
        );

        /// <summary>
        /// Gets or sets the directory info.
        /// </summary>
        public DirectoryInfo DirectoryInfo {
            get { return (DirectoryInfo)this.GetValue(DirectoryInfoProperty); }
            set { this.SetValue(DirectoryInfoProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="PathChildren"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PathChildrenProperty =
            DependencyProperty.Register(
                "PathChildren",
                typeof(IEnumerable),
                typeof(DirectoryBrowserDetailsControl)
        );

        /// <summary>
        /// Gets or sets the path children.
        /// </summary>
        public IEnumerable PathChildren {
            get { return (IEnumerable)this.GetValue(PathChildrenProperty); }
            set { this.SetValue(PathChildrenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ApplySearchPatternToDirectories"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ApplySearchPatternToDirectoriesProperty =
            DependencyProperty.Register(
                "ApplySearchPatternToDirectories",
                typeof(bool),
                typeof(DirectoryBrowserDetailsControl)
        );

        /// <summary>
        /// Gets or sets a value indicating whether [apply search pattern to directories].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [apply search pattern to directories]; otherwise, <c>false</c>.
        /// </value>
        public bool ApplySearchPatternToDirectories {
            get { return (bool)this.GetValue(ApplySearchPatternToDirectoriesProperty); }
            set { this.SetValue(ApplySearchPatternToDirectoriesProperty, value); }
        }
        #endregion
        #region Details File Methods
        /// <summary>
        /// Gets the file system infos.
        /// </summary>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        public IEnumerable GetFileSystemInfos(params char[] separator) {
            // Uses DirectoryInfo as last set by RecomputeChildren, not Path. It stays null until a
            // path other than "My Computer" has been listed.
            return GetFileSystemInfos(this.DirectoryInfo, this.SearchPattern, this.ApplySearchPatternToDirectories, separator);
        }

        /// <summary>
        /// Gets the file system infos.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="searchPatterns">The search patterns.</param>
        /// <param name="applySearchPatternToDirectories">if set to <c>true</c> [apply search pattern to directories].</param>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        public static IEnumerable GetFileSystemInfos(DirectoryInfo dir, string searchPatterns, bool applySearchPatternToDirectories,
            params char[] separator) {
            var fileSystemInfos = new List<FileSystemInfo>();
            // Example: "*.txt;*.csv;" split on ';' gives "*.txt" and "*.csv", and the trailing
            // empty entry is dropped. An empty separator array splits on white space. A null
            // searchPatterns throws here.
            string[] searchPattern = searchPatterns.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            // Each pattern is applied on its own, so an entry that matches two patterns, such as
            // "a.txt" for "*.txt;a*", is listed twice.
            if (applySearchPatternToDirectories) {
                foreach (string sp in searchPattern) {
                    // Folders must match a pattern here too, or they are left out.
                    fileSystemInfos.AddRange(dir.GetFileSystemInfos(sp));
                }
            } else {
                // Otherwise every subfolder is listed once, ahead of the filtered files.
                fileSystemInfos.AddRange(dir.GetDirectories());

                foreach (string sp in searchPattern) {
                    fileSystemInfos.AddRange(dir.GetFiles(sp));
                }
            }

            return fileSystemInfos;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Recomputes the children.
        /// </summary>
        private void RecomputeChildren() {
            // fileBrowserDetailsControl is the x:Name of this control itself, so these reads and
            // writes act on this instance. A null or empty Path leaves PathChildren as it was.
            if (!string.IsNullOrEmpty(this.fileBrowserDetailsControl.Path)) {
                // This text must match MyComputerData.Name. This pseudo-path lists the drives
                // instead of a directory.
                if (this.fileBrowserDetailsControl.Path == "My Computer")
                    this.fileBrowserDetailsControl.PathChildren = MyComputerData.GetDrives();
                else {
                    this.fileBrowserDetailsControl.DirectoryInfo = new DirectoryInfo(this.fileBrowserDetailsControl.Path);

                    // With no pattern, every folder and file is listed. Otherwise the pattern is
                    // split on ';'.
                    if (string.IsNullOrEmpty(this.fileBrowserDetailsControl.SearchPattern))
                        this.fileBrowserDetailsControl.PathChildren = this.fileBrowserDetailsControl.DirectoryInfo.GetFileSystemInfos();
                    else
                        this.fileBrowserDetailsControl.PathChildren = this.fileBrowserDetailsControl.GetFileSystemInfos(';');
                }
            }
        }
        #endregion
    }
}
