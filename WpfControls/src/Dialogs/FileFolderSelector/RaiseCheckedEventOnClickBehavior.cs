/*
 * Attached behavior for CheckBoxes. While IsEnabled is true on a CheckBox, every click of that box
 * is forwarded as FileFolderSelectorControl.CheckBoxClickEvent, raised on the nearest
 * FileFolderSelectorControl above it in the visual tree. Setting IsEnabled back to false
 * unsubscribes the handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs.FileFolderSelector
{
    public static class RaiseCheckedEventOnClickBehavior
    {
        #region Target Property Definitions

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(RaiseCheckedEventOnClickBehavior),
                                                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion // Target Property Definitions

        #region Getters/Setters

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        #endregion // Getters/Settes

        #region Event Handlers

        /// <summary>
        /// Any element other than a CheckBox is ignored. The callback runs only when the value
        /// actually changes, so the Click handler is attached at most once for each switch to true.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CheckBox checkBox = obj as CheckBox;
            if (checkBox == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                checkBox.Click += OnClick;
                return;
            }

            checkBox.Click -= OnClick;
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null)
                return;

            // A box that is not hosted inside a FileFolderSelectorControl produces no event.
            var parent = WpfHelper.GetVisualTreeAncestor<FileFolderSelectorControl>(checkBox);

            if (parent == null)
                return;

            var newEventArgs = new RoutedEventArgs(FileFolderSelectorControl.CheckBoxClickEvent);
            parent.RaiseEvent(newEventArgs);
        }

        #endregion // Event Handlers
    }
}
