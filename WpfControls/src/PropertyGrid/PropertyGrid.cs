using System.Windows;

namespace Ixvatro.Windows.Controls.PropertyGrid
{
    /// <summary>
    /// Attached properties the property grid reads from its editors.
    /// </summary>
    public static class PropertyGrid
    {
        /// <summary>
        /// Whether an editor is read-only; inherited by the elements below it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(PropertyGrid), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsReadOnly(DependencyObject element)
        {
            return (bool)element.GetValue(IsReadOnlyProperty);
        }

        public static void SetIsReadOnly(DependencyObject element, bool value)
        {
            element.SetValue(IsReadOnlyProperty, value);
        }
    }
}
