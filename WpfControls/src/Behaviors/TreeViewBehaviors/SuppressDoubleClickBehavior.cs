/*
 * Swallows double clicks on a TreeView: while the attached flag is true, each
 * PreviewMouseDoubleClick raised on the tree is marked handled.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Windows.Controls.Behaviors.TreeViewBehaviors
{
    public static class SuppressDoubleClickBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(SuppressDoubleClickBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Non-TreeView targets and non-bool values are ignored. The handler is added when the
        /// value changes to true and removed when it changes to false.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TreeView treeView = obj as TreeView;

            if (treeView == null)
                return;

            if (!(e.NewValue is bool))
                return;

            if ((bool)e.NewValue)
            {
                treeView.PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
            }
            else
            {
                treeView.PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
            }
        }

        private static void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Other handlers for this event on the tree that do not ask for handled events are
            // skipped.
            e.Handled = true;
        }
    }
}
