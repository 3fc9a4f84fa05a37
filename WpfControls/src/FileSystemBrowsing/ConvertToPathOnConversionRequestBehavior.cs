using System.Windows;
using ActiproSoftware.Windows.Controls.Navigation;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing     
{    
    /// <summary>
    /// Defines a behavior that can be attached to a <see cref="Breadcrumb"/> in order
    /// for it to set the <see cref="Breadcrumb.SelectedPath"/> property upon a conversion request.
    /// </summary>
    /// <remarks>
    /// This attached behavior assumes that the conversions are from old versions to string
    /// values that represent file system paths.
    /// </remarks>
    public static class ConvertToPathOnConversionRequestBehavior
    {
        /// <summary>
        /// The dependency property for the attached behavior.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = 
            DependencyProperty.RegisterAttached(
                "IsEnabled", 
                typeof(bool), 
                typeof(ConvertToPathOnConversionRequestBehavior), 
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
        /// hooking and unhooking of breadcrumb conversion events appropriately.
        /// </summary>
        /// <param name="obj">The dependency object reporting the change.</param>
        /// <param name="e">The dependency property change event data.</param>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Attaching this to anything other than a Breadcrumb is accepted but has no effect.
            Breadcrumb breadcrumb = obj as Breadcrumb;
            if (breadcrumb == null)
                return;  // breadcrumb isn't set, or wrong type of object attached
            
            if (! (e.NewValue is bool))
                return;  // IsEnabledProperty set to null (which shouldn't be possible

            // The callback runs only when the value actually changes, so setting true twice cannot
            // subscribe the handler twice.
            if ( (bool)e.NewValue  == true) {
                breadcrumb.ConvertItem +=
                    new System.EventHandler<BreadcrumbConvertItemEventArgs>(OnConvertItem);
            } else {
                // A new delegate still removes the earlier one, because delegates to the same
                // static method compare equal.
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
            // The handler is static and keeps no reference to the breadcrumb. PathConverter calls
            // the same helper, so both share one conversion rule.
            ConvertItemHelper.HandleConvertItem(sender, e);
        }
    }
}
