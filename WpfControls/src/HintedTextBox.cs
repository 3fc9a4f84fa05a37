using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// A text box that shows a grey hint text while it is empty.
    /// </summary>
    public class HintedTextBox : TextBox
    {
        public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(HintedTextBox), new FrameworkPropertyMetadata(null, OnHintTextChanged));

        private Brush _normalBackground;

        public HintedTextBox()
        {
            TextChanged += (sender, e) => UpdateHint();
            Loaded += (sender, e) => UpdateHint();
        }

        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        private static void OnHintTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HintedTextBox)d).UpdateHint();
        }

        /// <summary>
        /// Paints the hint as the background while the box is empty and restores the background once text is entered.
        /// </summary>
        private void UpdateHint()
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(HintText))
            {
                if (_normalBackground == null)
                {
                    _normalBackground = Background;
                }

                var hint = new TextBlock { Text = HintText, Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 0, 0) };
                SetCurrentValue(BackgroundProperty, new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center });
            }
            else if (_normalBackground != null)
            {
                SetCurrentValue(BackgroundProperty, _normalBackground);
                _normalBackground = null;
            }
        }
    }
}
