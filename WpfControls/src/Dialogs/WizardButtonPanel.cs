/*
 * A horizontal, right-aligned stack panel whose left and right margins come from two dependency
 * properties. The top and bottom margins stay as they were set. Each change to either property
 * rebuilds Margin from both current values.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Lays out a dialog's buttons in a row at the right, inset by the button area margins.
    /// </summary>
    public class WizardButtonPanel : StackPanel
    {
        /// <summary>
        /// The default is written as 0.0 because a property of type double needs a double default;
        /// an int 0 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty ButtonAreaStartMarginProperty = DependencyProperty.Register("ButtonAreaStartMargin", typeof(double), typeof(WizardButtonPanel), new FrameworkPropertyMetadata(0.0, OnButtonAreaMarginChanged));
        public static readonly DependencyProperty ButtonAreaEndMarginProperty = DependencyProperty.Register("ButtonAreaEndMargin", typeof(double), typeof(WizardButtonPanel), new FrameworkPropertyMetadata(0.0, OnButtonAreaMarginChanged));

        public WizardButtonPanel()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
        }

        public double ButtonAreaStartMargin
        {
            get { return (double)GetValue(ButtonAreaStartMarginProperty); }
            set { SetValue(ButtonAreaStartMarginProperty, value); }
        }

        public double ButtonAreaEndMargin
        {
            get { return (double)GetValue(ButtonAreaEndMarginProperty); }
            set { SetValue(ButtonAreaEndMarginProperty, value); }
        }

        private static void OnButtonAreaMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (WizardButtonPanel)d;
            // Example: with Margin 0,8,0,8, setting ButtonAreaStartMargin to 12 gives 12,8,0,8,
            // and then setting ButtonAreaEndMargin to 20 gives 12,8,20,8. Setting Margin directly
            // replaces the left and right values until the next change to either property.
            panel.Margin = new Thickness(panel.ButtonAreaStartMargin, panel.Margin.Top, panel.ButtonAreaEndMargin, panel.Margin.Bottom);
        }
    }
}
