/*
 * A string value attached to DataGridTextTagColumn instances, with accessors typed to that column
 * class.
 */
using System.Windows;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class DataGridTextTagColumnAttachedProperties
    {
        /// <summary>
        /// The property is typed as string despite its name. SetValue throws for any non-string
        /// value, and the default is null.
        /// </summary>
        public static readonly DependencyProperty ColumnValueObjectProperty =
            DependencyProperty.RegisterAttached(
                "ColumnValueObject",
                typeof(string),
                typeof(DataGridTextTagColumnAttachedProperties));

        public static void SetColumnValueObject(DataGridTextTagColumn element, string value)
        {
            element.SetValue(ColumnValueObjectProperty, value);
        }

        public static string GetColumnValueObject(DataGridTextTagColumn element)
        {
            return (string)element.GetValue(ColumnValueObjectProperty);
        }
    }
}
