using System.Windows;
using ActiproSoftware.Windows.Controls.Navigation;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing 
{
    /// <summary>
    /// Defines a behavior that can be attached to a <see cref="Breadcrumb"/> in order
    /// to set the <see cref="FileSystemBreadcrumb.Path"/> property of an associated <see cref="FileSystemBreadcrumb"/>
    /// to the <see cref="Breadcrumb.SelectedPath"/> of the <see cref="Breadcrumb"/> upon a conversion request.
    /// </summary>
    public static class SetPathOnBreadcrumbPathChangedBehavior
    {
        /// <summary>
        /// The dependency property for the attached behavior.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = 
            DependencyProperty.RegisterAttached(
                "IsEnabled", 
                typeof(bool), 
                typeof(SetPathOnBreadcrumbPathChangedBehavior), 
                new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsEnabledChanged))
        );

        /// <summary>Returns the value of the attached property from the specified <see cref="DependencyObject"/>.</summary>
        /// <param name="obj">The object to get the attached property value from.</param>
        /// <returns>The value of the attached property.</returns>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>Returns the value of the specified dependency property from the specified <see cref="DependencyObject"/>.</summary>
        /// <param name="obj">The object to set the attached property value to.</param>
        /// <param name="value">The value of the attached property.</param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }
        
        /// <summary>
        /// Handles the change of the value of the <see cref="IsEnabledProperty"/> dependency property 
        /// hooking and unhooking of breadcrumb conversion event appropriately.
        /// </summary>
        /// <param name="obj">The dependency object reporting the change.</param>
        /// <param name="e">The dependency property change event data.</param>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Element types other than Breadcrumb are ignored.
            Breadcrumb breadcrumb = obj as Breadcrumb;
            if (breadcrumb == null)
                return;  // breadcrumb isn't set, or wrong type of object attached
            
            if (! (e.NewValue is bool))
                return;  // IsEnabledProperty set to null (which shouldn't be possible

            // Runs only on a real change, so this property never adds the handler twice. A new
            // delegate still unsubscribes, because delegates to the same static method compare
            // equal.
            if ( (bool)e.NewValue  == true) {
                breadcrumb.ConvertItem +=
                    new System.EventHandler<BreadcrumbConvertItemEventArgs>(OnConvertItem);
            } else {
                breadcrumb.ConvertItem -=
                    new System.EventHandler<BreadcrumbConvertItemEventArgs>(OnConvertItem);
            }
        }

        /// <summary>
        /// Handles the <see cref="Breadcrumb.ConvertItem"/> event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event data.</param>
        private static void OnConvertItem(object sender, BreadcrumbConvertItemEventArgs e) {
            // The path is copied on every ConvertItem event, not on a selection change.
            var breadcrumb = sender as Breadcrumb;

            if (breadcrumb != null) {
                // The breadcrumb must sit inside a FileSystemBreadcrumb. Without such an ancestor,
                // the event is ignored.
                var curControl = breadcrumb.GetVisualTreeAncestor<FileSystemBreadcrumb>();
                if (curControl != null) {
                    // SetCurrentValue keeps any binding on Path.
                    // FileSystemBreadcrumb.OnPathChanged writes the same value back to
                    // SelectedPath, and the echo stops because nothing changes.
                    curControl.SetCurrentValue(FileSystemBreadcrumb.PathProperty, breadcrumb.SelectedPath );
                }
            }
        }
    }
}
