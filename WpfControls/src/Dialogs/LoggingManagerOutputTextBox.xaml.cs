/*
 * A user control that shows a LoggingManager's output in a text box. Assigning the LoggingManager
 * property moves the control's event handlers from the old manager to the new one. Each logged
 * event is turned into text and appended on the UI thread, and a reset event clears the box. The
 * Clear and SelectAll commands expose the clear and select-all actions for binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Utility.Logging;
using Ixvatro.Windows.Controls.Command;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for LoggingManagerOutputTextBox.
    /// </summary>
    public partial class LoggingManagerOutputTextBox : UserControl
    {
        #region Dependency properties

        public LoggingManagerOutputTextBox()
        {
            InitializeComponent();

            Clear = new DelegateCommand(OnClear);
            SelectAll = new DelegateCommand(OnSelectAll);
        }

        /// <summary>
        /// The change callback is the only place subscriptions are added or removed, so setting the
        /// property to null unsubscribes from the previous manager without subscribing to anything
        /// new.
        /// </summary>
        public static readonly DependencyProperty LoggingManagerProperty = DependencyProperty.Register("LoggingManager", typeof(LoggingManager), typeof(LoggingManagerOutputTextBox), new FrameworkPropertyMetadata(OnLoggingManagerChanged));

        #endregion

        #region Public Methods

        #region Dependency Properties

        public LoggingManager LoggingManager
        {
            get { return (LoggingManager)GetValue(LoggingManagerProperty); }
            set { SetValue(LoggingManagerProperty, value); }
        }

        #endregion

        #region DependencyProperty Changed Handlers

        private static void OnLoggingManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LoggingManagerOutputTextBox;
            if (control != null)
            {
                var oldLoggingManager = e.OldValue as LoggingManager;
                if (null != oldLoggingManager)
                {
                    // The old manager is detached first so a replaced manager stops calling into
                    // this control.
                    oldLoggingManager.LogMessage -= control.OnLogMessage;
                    oldLoggingManager.ResetLog -= control.OnResetLog;
                }

                var newLoggingManager = e.NewValue as LoggingManager;
                if (null != newLoggingManager)
                {
                    newLoggingManager.LogMessage += control.OnLogMessage;
                    newLoggingManager.ResetLog += control.OnResetLog;
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Empty or whitespace-only messages are skipped. Dispatcher.Invoke is synchronous, so the
        /// raising thread waits until the text is appended. Any exception, including one from the
        /// append, is swallowed here and never reaches the LoggingManager.
        /// </summary>
        private void OnLogMessage(object sender, LogEventArgs e)
        {
            try
            {
                string message = e.LogEvent.ToString();
                if (!string.IsNullOrWhiteSpace(message))
                {
                    Dispatcher.Invoke(() => AppendOutput(message));
                }
            }
            catch (Exception)
            {
            }
        }

        private void AppendOutput(string message)
        {
            // Decided before appending: scroll only if the view is already at the bottom or the
            // content is shorter than the viewport. For example, with extent 500 and viewport 200,
            // offset 300 gives 500 == 500 and the box follows new text, while offset 100 leaves
            // the user's position alone.
            bool canAutoScroll = (outputBox.VerticalOffset + outputBox.ViewportHeight == outputBox.ExtentHeight) ||
                                 (outputBox.ExtentHeight < outputBox.ViewportHeight);

            outputBox.AppendText(message);
            // Each message is followed by its own newline, so consecutive events land on separate
            // lines.
            outputBox.AppendText(Environment.NewLine);
            if (canAutoScroll)
            {
                outputBox.ScrollToEnd();
            }
        }

        private void OnResetLog(object sender, EventArgs e)
        {
            // A reset is marshalled to the UI thread the same way, and it reuses the Clear
            // command's action.
            Dispatcher.Invoke(() => OnClear());
        }

        #endregion

        #region Commands

        #region Clear
        public ICommand Clear { get; private set; }
        private void OnClear()
        {
            outputBox.Clear();
        }
        #endregion

        #region SelectAll
        public ICommand SelectAll { get; private set; }
        private void OnSelectAll()
        {
            outputBox.SelectAll();
        }
        #endregion

        #endregion

        #endregion
    }
}
