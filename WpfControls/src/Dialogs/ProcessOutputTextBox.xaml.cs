/*
 * Output view for a running process. StandardOutput and StandardError act as feeds rather than
 * stored text: each new value is appended as its own line to the named outputBox text box. The
 * view stays pinned to the end only while the user is already scrolled to the bottom. Three
 * commands, built in the constructor, clear the box, add a separating line break and select all
 * text. Text reads the box's current contents.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.Command;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public partial class ProcessOutputTextBox : UserControl
    {
        #region Constructor(s)

        public ProcessOutputTextBox()
        {
            InitializeComponent();

            Clear = new DelegateCommand(OnClear);
            InsertNewLine = new DelegateCommand(OnInsertNewLine);
            SelectAll = new DelegateCommand(OnSelectAll);
        }

        #endregion // Constructor(s)

        #region Target Property Definitions

        public static readonly DependencyProperty ClearPulseProperty =
            DependencyProperty.Register("ClearPulse", typeof(bool), typeof(ProcessOutputTextBox));

        public static readonly DependencyProperty InsertNewLinePulseProperty =
            DependencyProperty.Register("InsertNewLinePulse", typeof(bool), typeof(ProcessOutputTextBox));

        public static readonly DependencyProperty StandardErrorProperty =
           DependencyProperty.Register("StandardError", typeof(string), typeof(ProcessOutputTextBox),
           new UIPropertyMetadata(StandardErrorChanged));

        public static readonly DependencyProperty StandardOutputProperty =
           DependencyProperty.Register("StandardOutput", typeof(string), typeof(ProcessOutputTextBox),
           new UIPropertyMetadata(StandardOutputChanged));

        #endregion // Target Property Definitions

        #region Properties

        public bool ClearPulse
        {
            get { return (bool)this.GetValue(ClearPulseProperty); }
            set { this.SetValue(ClearPulseProperty, value); }
        }

        public bool InsertNewLinePulse
        {
            get { return (bool)this.GetValue(InsertNewLinePulseProperty); }
            set { this.SetValue(InsertNewLinePulseProperty, value); }
        }

        public string StandardError
        {
            get { return (string)GetValue(StandardErrorProperty); }
            set { SetValue(StandardErrorProperty, value); }
        }

        /// <summary>
        /// Runs only on an actual change, so assigning the same string twice in a row appends it
        /// once. A null or whitespace value appends nothing.
        /// </summary>
        private static void StandardErrorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProcessOutputTextBox control = sender as ProcessOutputTextBox;
            if (control != null)
                control.AppendOutputText(e.NewValue as string, true);
        }

        public string StandardOutput
        {
            get { return (string)GetValue(StandardOutputProperty); }
            set { SetValue(StandardOutputProperty, value); }
        }

        /// <summary>
        /// Same path as the error feed, but passes false for isError.
        /// </summary>
        private static void StandardOutputChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ProcessOutputTextBox control = sender as ProcessOutputTextBox;
            if (control != null)
                control.AppendOutputText(e.NewValue as string, false);
        }

        /// <summary>
        /// Returns whatever the box currently holds, including the effects of the commands, not the
        /// last values of the feed properties.
        /// </summary>
        public string Text
        {
            get { return outputBox.Text; }
        }
        #endregion // Properties

        #region Commands

        public ICommand Clear
        {
            get;
            private set;
        }

        private void OnClear()
        {
            outputBox.Clear();
        }

        public ICommand InsertNewLine
        {
            get;
            private set;
        }

        /// <summary>
        /// Adds a line break only when the box holds non-whitespace text, so calls on an empty box
        /// do nothing, while each call on a non-empty box adds one.
        /// </summary>
        private void OnInsertNewLine()
        {
            if (!String.IsNullOrWhiteSpace(Text))
                outputBox.AppendText(Environment.NewLine);
        }

        public ICommand SelectAll
        {
            get;
            private set;
        }

        private void OnSelectAll()
        {
            outputBox.SelectAll();
        }

        #endregion // Commands

        #region Helper Methods

        /// <summary>
        /// The bottom check is taken before appending, because the append grows ExtentHeight. With
        /// VerticalOffset 100, ViewportHeight 200 and ExtentHeight 300 the user is at the bottom
        /// and the view follows; with VerticalOffset 40 it stays put. The comparison is exact, so a
        /// fractional offset that falls short counts as scrolled up.
        /// </summary>
        private void AppendOutputText(string text, bool isError)
        {
            if (!String.IsNullOrWhiteSpace(text))
            {
                // If the scroll-bar is sitting at the bottom short-circuit condition OR
                // the scroll-bar is not displayed, this counts as being at the bottom.
                bool isAtBottom = outputBox.VerticalOffset + outputBox.ViewportHeight == outputBox.ExtentHeight ||
                                  outputBox.ExtentHeight < outputBox.ViewportHeight;

                outputBox.AppendText(text);
                outputBox.AppendText(Environment.NewLine);

                // Only move to end of text if the user was already at the bottom.
                if (isAtBottom)
                    outputBox.ScrollToEnd();
            }
        }

        #endregion // Helper Methods
    }
}
