using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    /// <summary>
    /// Summary description for SetPathOnDoubleClickBehavior.
    /// </summary>
    public static class SetPathOnDoubleClickBehavior
    {
        /// <summary>
        /// The dependency property for the attached behavior.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(SetPathOnDoubleClickBehavior),
                new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsEnabledChanged))
        );

        /// <summary>Returns the value of the attached property from the specified <see cref="DependencyObject"/>.</summary>
        /// <param name="obj">The object to get the attached property value from.</param>
        /// <returns>The value of the attached property.</returns>
        public static bool GetIsEnabled(DependencyObject obj) {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>Returns the value of the specified dependency property from the specified <see cref="DependencyObject"/>.</summary>
        /// <param name="obj">The object to set the attached property value to.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetIsEnabled(DependencyObject obj, bool value) {
            obj.SetValue(IsEnabledProperty, value);
        }
 
        /// <summary>
        /// Handles the change of the value of the <see cref="IsEnabledProperty"/> dependency property 
        /// hooking and unhooking of the <see cref="Control.MouseDoubleClick"/> event.
        /// </summary>
        /// <param name="obj">The dependency object reporting the change.</param>
        /// <param name="e">The dependency property change event data.</param>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            // Element types other than DataGrid are ignored.
            DataGrid dataGrid = obj as DataGrid;
            if (dataGrid == null)
                return;  // DataGrid isn't set, or wrong type of object attached

            if ( !(e.NewValue is bool))
                return;  // IsEnabledProperty set to null (which shouldn't be possible

            // Runs only on a real change, so the handler is never added twice. A new delegate
            // still unsubscribes, because delegates to the same static method compare equal.
            if ( (bool)e.NewValue  == true) {
                dataGrid.MouseDoubleClick +=
                    new MouseButtonEventHandler(OnMouseDoubleClick);
            } else {
                dataGrid.MouseDoubleClick -=
                    new MouseButtonEventHandler(OnMouseDoubleClick);
            }
        }

        /// <summary>
        /// Called when the mouse double clicks within the control.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event data.</param>
        private static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            DataGrid dataGrid = sender as DataGrid;
            // Only full-row selection is handled. With cell selection, double-clicks do nothing.
            if ((dataGrid != null) && (dataGrid.SelectionUnit == DataGridSelectionUnit.FullRow)) {
                // Clicks on headers or empty space have no DataGridRow ancestor and are ignored.
                DataGridRow curRow = (e.OriginalSource as DependencyObject).GetVisualTreeAncestor<DataGridRow>();
                if (curRow != null) {
                    // The grid must sit inside a DirectoryBrowserDetailsControl, whose Path is
                    // set. SetCurrentValue keeps the two-way binding on Path.
                    DirectoryBrowserDetailsControl curControl = (sender as DependencyObject).GetVisualTreeAncestor<DirectoryBrowserDetailsControl>();
                    if (curControl != null) {
                        // Folders and files are tested first and pass their FullName. Setting Path
                        // makes the control relist through OnPathChanged.
                        var val = curRow.Item as FileSystemInfo;
                        if (val != null) {
                            curControl.SetCurrentValue(DirectoryBrowserDetailsControl.PathProperty, val.FullName);
                        } else {
                            // Drive rows come from the "My Computer" listing and pass their root
                            // name, such as "C:\".
                            var drive = curRow.Item as DriveData;
                            if (drive != null) {
                                curControl.SetCurrentValue(DirectoryBrowserDetailsControl.PathProperty, drive.DriveInfo.Name);
                            }
                        }
                    }
                }
            }
        }
    }
}
