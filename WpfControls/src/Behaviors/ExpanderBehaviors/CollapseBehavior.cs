/*
 * Attached boolean property that collapses an Expander when it is switched to true.
 * SetCurrentValue changes IsExpanded without replacing any binding or local value on it. Switching
 * back to false leaves the expander as it is, and nothing stops the user from expanding it again.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Behaviors.ExpanderBehaviors
{
    public static class CollapseBehavior
    {
        #region Public Methods

        public static bool GetIsEnabled(Expander expander)
        {
            return (bool)expander.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(Expander expander, bool value)
        {
            expander.SetValue(IsEnabledProperty, value);
        }

        #endregion

        #region Private Methods

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is Expander expander))
                return;

            if (!(e.NewValue is bool))
                return;

            // The callback runs only on a real change of value, so the collapse happens on each
            // false-to-true switch, not on every set to true.
            if ((bool)e.NewValue)
            {
                expander.SetCurrentValue(Expander.IsExpandedProperty, false);
            }
        }

        #endregion

        #region Public Properties

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(CollapseBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        #endregion
    }
}
