namespace Ixvatro.Windows.Controls.Dialogs.Behaviors
{
    #region USING DIRECTIVES

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Add To Selected Assemblies List On Click Behavior.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class AddToSelectedAssembliesListOnClickBehavior
    {
        /// <summary>
        /// Is Enabled Property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(AddToSelectedAssembliesListOnClickBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets a value of the attached IsEnabled property with specified object.
        /// </summary>
        /// <param name="obj">Dependency object with attached IsEnabled property.</param>
        /// <returns>Value of attached IsEnabled property.</returns>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Set value of the attached IsEnabled property on specified object.
        /// </summary>
        /// <param name="obj">Dependency object to set attached property on.</param>
        /// <param name="value">Value to set on dependency object.</param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Is Enabled changed.
        /// </summary>
        /// <param name="obj">Dependency object.</param>
        /// <param name="e">Dependency property changed event args.</param>
        static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only Buttons take part. The click handler is static, so it keeps no state for each
            // button.
            if (!(obj is Button button))
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                button.Click += OnClick;
            }
            else
            {
                button.Click -= OnClick;
            }
        }

        /// <summary>
        /// On click, add the items selected in the active tab to the dialog's selected items.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Routed event args.</param>
        static void OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Finds the nearest AssemblyPickerDialog up the visual tree, and outside one the
                // click does nothing.
                var parentWindow = WpfHelper.GetVisualTreeAncestor<AssemblyPickerDialog>(button);

                if (parentWindow != null)
                {
                    // Only the grid on the selected tab is read. netTab is checked first, and with
                    // neither tab selected nothing is added.
                    if (parentWindow.netTab.IsSelected)
                    {
                        // Items are added as they are, with no check here for ones already
                        // present.
                        foreach (object item in parentWindow.netDataGrid.SelectedItems)
                        {
                            parentWindow.SelectedItems.Add(item);
                        }
                    }
                    else if (parentWindow.comTab.IsSelected)
                    {
                        foreach (object item in parentWindow.comDataGrid.SelectedItems)
                        {
                            parentWindow.SelectedItems.Add(item);
                        }
                    }
                }
            }
        }
    }
}
