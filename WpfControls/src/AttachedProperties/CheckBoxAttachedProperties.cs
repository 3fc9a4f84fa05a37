/*
 * Adds two attached values to CheckBox: a bool named for the previous checked state, which reads
 * false until set, and a separate Tag slot.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class CheckBoxAttachedProperties
    {
        public static readonly DependencyProperty PreviousIsCheckedProperty = DependencyProperty.RegisterAttached("PreviousIsChecked", typeof(bool), typeof(CheckBoxAttachedProperties));

        public static void SetPreviousIsChecked(CheckBox checkBox, bool value)
        {
            checkBox.SetValue(PreviousIsCheckedProperty, value);
        }

        public static bool GetPreviousIsChecked(CheckBox checkBox)
        {
            return (bool)checkBox.GetValue(PreviousIsCheckedProperty);
        }

        /// <summary>
        /// This Tag is its own property registered on this class, so it does not share storage with
        /// FrameworkElement.Tag on the same check box.
        /// </summary>
        public static readonly DependencyProperty TagProperty = DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(CheckBoxAttachedProperties), new PropertyMetadata(null));

        public static void SetTag(CheckBox checkBox, object value)
        {
            checkBox.SetValue(TagProperty, value);
        }

        public static object GetTag(CheckBox checkBox)
        {
            return checkBox.GetValue(TagProperty);
        }
    }
}
