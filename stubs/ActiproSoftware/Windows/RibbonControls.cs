// Stand-in for the ribbon button of the editor controls library (ActiproSoftware.Windows.Controls.Ribbon.Controls),
// written from its callers in 011 (the account screen's buttons, whose Click handlers take ExecuteRoutedEventArgs).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>
    /// Arguments of a ribbon control's execute (click) event.
    /// </summary>
    public class ExecuteRoutedEventArgs : RoutedEventArgs
    {
        public ExecuteRoutedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    public delegate void ExecuteRoutedEventHandler(object sender, ExecuteRoutedEventArgs e);

    /// <summary>
    /// A ribbon button: shows its label and raises Click when pressed and released with the left mouse button or
    /// activated with Enter or Space.
    /// </summary>
    public class Button : ContentControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(ExecuteRoutedEventHandler), typeof(Button));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(Button), new FrameworkPropertyMetadata(null, (d, e) => ((Button)d).Content = e.NewValue));

        public Button()
        {
            Focusable = true;
            Cursor = Cursors.Hand;
        }

        public event ExecuteRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Gets or sets the element the button's command is executed on; null for the focused element.
        /// </summary>
        public IInputElement CommandTarget { get; set; }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseClick();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                RaiseClick();
            }
        }

        private void RaiseClick()
        {
            RaiseEvent(new ExecuteRoutedEventArgs(ClickEvent, this));
        }
    }
}
