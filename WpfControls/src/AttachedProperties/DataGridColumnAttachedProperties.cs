/*
 * An attached bool flag on a DataGridColumn that defaults to false. It is only stored here, so its
 * effect depends on the code that reads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class DataGridColumnAttachedProperties
    {
        public static readonly DependencyProperty IsDraggableProperty =
            DependencyProperty.RegisterAttached("IsDraggable", typeof(bool),
                typeof(DataGridColumnAttachedProperties), new PropertyMetadata(false));

        /// <summary>
        /// DataGridColumn derives from DependencyObject, not from a visual, so the value lives on
        /// the column definition and is shared by every cell of that column.
        /// </summary>
        public static void SetIsDraggable(DataGridColumn element, bool value)
        {
            element.SetValue(IsDraggableProperty, value);
        }

        public static bool GetIsDraggable(DataGridColumn element)
        {
            return (bool)element.GetValue(IsDraggableProperty);
        }
    }
}
