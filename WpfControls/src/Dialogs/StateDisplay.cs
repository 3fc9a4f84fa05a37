/*
 * Defines a status line control and its two states. The control builds its own visual tree in
 * code: a dock panel with an indeterminate progress bar docked left and a wrapping text block
 * filling the rest. DisplayText and DisplayState share one change callback, which pushes both
 * current values into those two children.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// The states a <see cref="StateDisplay"/> shows.
    /// </summary>
    public enum StateDisplayState
    {
        /// <summary>Only the text is shown.</summary>
        Idle,

        /// <summary>Work is in progress: the text is shown beside a running progress bar.</summary>
        Busy
    }

    /// <summary>
    /// Shows a status text, with a running progress bar while its state is Busy.
    /// </summary>
    public class StateDisplay : ContentControl
    {
        /// <summary>
        /// Both properties start idle with no text. A callback fires only on change, so a control
        /// left at its defaults keeps the initial children: an empty text block and a collapsed
        /// bar.
        /// </summary>
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(StateDisplay), new FrameworkPropertyMetadata(null, OnDisplayChanged));
        public static readonly DependencyProperty DisplayStateProperty = DependencyProperty.Register("DisplayState", typeof(StateDisplayState), typeof(StateDisplay), new FrameworkPropertyMetadata(StateDisplayState.Idle, OnDisplayChanged));

        private readonly TextBlock _textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Collapsed rather than Hidden, so an idle display gives the text the full width instead
        /// of reserving 65 units for the bar and its margin.
        /// </summary>
        private readonly ProgressBar _progressBar = new ProgressBar { IsIndeterminate = true, Width = 60, Height = 12, Margin = new Thickness(0, 0, 5, 0), Visibility = Visibility.Collapsed };

        public StateDisplay()
        {
            // A DockPanel lets its last child fill the remaining space, so the text block must be
            // added after the progress bar.
            var panel = new DockPanel();
            DockPanel.SetDock(_progressBar, Dock.Left);
            panel.Children.Add(_progressBar);
            panel.Children.Add(_textBlock);
            Content = panel;
        }

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        public StateDisplayState DisplayState
        {
            get { return (StateDisplayState)GetValue(DisplayStateProperty); }
            set { SetValue(DisplayStateProperty, value); }
        }

        /// <summary>
        /// Rewrites both children whichever property changed, so one callback serves both
        /// registrations.
        /// </summary>
        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var stateDisplay = (StateDisplay)d;
            stateDisplay._textBlock.Text = stateDisplay.DisplayText;
            stateDisplay._progressBar.Visibility = stateDisplay.DisplayState == StateDisplayState.Busy ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
