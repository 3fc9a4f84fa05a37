// Stand-in for the SyntaxEditor control of the editor controls library (ActiproSoftware.Windows.Controls.SyntaxEditor),
// written from its callers in 011: a text editor control that holds a document's text.
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A code editor. The stand-in edits plain text in a text box.
    /// </summary>
    public class SyntaxEditor : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SyntaxEditor), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        private readonly TextBox _textBox = new TextBox { AcceptsReturn = true, AcceptsTab = true, FontFamily = new System.Windows.Media.FontFamily("Consolas"), HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        public SyntaxEditor()
        {
            Content = _textBox;
            _textBox.TextChanged += (sender, e) => SetCurrentValue(TextProperty, _textBox.Text);
        }

        /// <summary>
        /// Gets or sets the edited text.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var editor = (SyntaxEditor)d;
            var text = (string)e.NewValue ?? string.Empty;
            if (editor._textBox.Text != text)
            {
                editor._textBox.Text = text;
            }
        }
    }
}
