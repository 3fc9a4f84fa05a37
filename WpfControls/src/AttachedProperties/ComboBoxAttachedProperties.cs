/*
 * Lets a ComboBox carry a second IEnumerable items source, stored as an attached property that
 * reads back null until set; its accessors accept only ComboBox instances.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class ComboBoxAttachedProperties
    {
        public static readonly DependencyProperty TreeViewItemsSourceProperty = DependencyProperty.RegisterAttached("TreeViewItemsSource", typeof(IEnumerable), typeof(ComboBoxAttachedProperties));

        public static void SetTreeViewItemsSource(ComboBox comboBox, IEnumerable value)
        {
            comboBox.SetValue(TreeViewItemsSourceProperty, value);
        }

        public static IEnumerable GetTreeViewItemsSource(ComboBox comboBox)
        {
            return (IEnumerable)comboBox.GetValue(TreeViewItemsSourceProperty);
        }
    }
}
