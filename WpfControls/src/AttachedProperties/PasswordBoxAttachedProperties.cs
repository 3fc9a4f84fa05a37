/*
 * Attached properties for a PasswordBox: a changing flag, a string password value, a has-text flag
 * and a hint string. No change callbacks are registered. Nothing in this class copies
 * PasswordBox.Password into PasswordBinding, or the other way, or computes HasText; each value
 * changes only when some code sets it.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Controls;
    
    public static class PasswordBoxAttachedProperties
    {
		#region IsPasswordChanging attached DependencyProperty

        /// <summary>
        /// Defaults to false. Like the other properties here, it is stored only and does not guard
        /// or trigger any update within this class.
        /// </summary>
        public static readonly DependencyProperty IsPasswordChangingProperty = DependencyProperty.RegisterAttached("IsPasswordChanging", typeof(bool), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(false));

        public static void SetIsPasswordChanging(PasswordBox element, bool value)
        {
            element.SetValue(IsPasswordChangingProperty, value);
        }

        public static bool GetIsPasswordChanging(PasswordBox element)
        {
            return (bool)element.GetValue(IsPasswordChangingProperty);
        }

        #endregion

		#region PasswordBinding attached DependencyProperty

        /// <summary>
        /// The default is string.Empty, so the getter returns an empty string rather than null
        /// until a value is set. A null can still be stored explicitly.
        /// </summary>
        public static readonly DependencyProperty PasswordBindingProperty = DependencyProperty.RegisterAttached("PasswordBinding", typeof(string), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(string.Empty));

        public static void SetPasswordBinding(PasswordBox element, string value)
        {
            element.SetValue(PasswordBindingProperty, value);
        }

        public static string GetPasswordBinding(PasswordBox element)
        {
            return (string)element.GetValue(PasswordBindingProperty);
        }

        #endregion

		#region HasText attached DependencyProperty

        /// <summary>
        /// Defaults to false and is not derived from the box's content; it reports whatever value
        /// was last set.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty = DependencyProperty.RegisterAttached("HasText", typeof(bool), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(false));

        public static void SetHasText(PasswordBox element, bool value)
        {
            element.SetValue(HasTextProperty, value);
        }

        public static bool GetHasText(PasswordBox element)
        {
            return (bool)element.GetValue(HasTextProperty);
        }

        #endregion

		#region HintText Attached DependencyProperty

        /// <summary>
        /// The default is string.Empty, the same as PasswordBinding.
        /// </summary>
        public static readonly DependencyProperty HintTextProperty = DependencyProperty.RegisterAttached("HintText", typeof(string), typeof(PasswordBoxAttachedProperties), new PropertyMetadata(string.Empty));

        public static void SetHintText(PasswordBox element, string value)
        {
            element.SetValue(HintTextProperty, value);
        }

        public static string GetHintText(PasswordBox element)
        {
            return (string)element.GetValue(HintTextProperty);
        }

        #endregion
    }
}
