/*
 * Progress dialog. The caller sets MaximumCount and then CurrentCount, and each count change
 * recomputes CurrentPercentage for display. Cancellation is reported through the Canceled event,
 * which RaiseCanceledEvent fires.
 */
using System;
using System.Windows;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public partial class ProgressBarDialogBox : Dialog
    {
        #region Constructor(s)

        public ProgressBarDialogBox(string title, string dialogText)
        {
            DialogText = dialogText;

            Title = title;
            InitializeComponent();
        }

        #endregion // Constructor(s)

        #region Target Property Definitions

        public static readonly DependencyProperty CurrentCountProperty =
            DependencyProperty.Register("CurrentCount", typeof(int), typeof(ProgressBarDialogBox),
            new PropertyMetadata(OnCurrentCountChanged));

        public static readonly DependencyProperty CurrentPercentageProperty =
           DependencyProperty.Register("CurrentPercentage", typeof(int), typeof(ProgressBarDialogBox));

        public static readonly DependencyProperty MaximumCountProperty =
            DependencyProperty.Register("MaximumCount", typeof(int), typeof(ProgressBarDialogBox));

        #endregion // Target Property Definitions
        
        #region Properties

        public int CurrentCount
        {
            get { return (int)GetValue(CurrentCountProperty); }
            set { SetValue(CurrentCountProperty, value); }
        }

        /// <summary>
        /// Integer percentage, truncated: 3 of 8 gives 300 / 8 = 37. A MaximumCount of 0 gives 0.
        /// Counts above the maximum are not clamped, so 10 of 8 gives 125. Changing MaximumCount
        /// alone does not recompute the percentage; only a new CurrentCount does.
        /// </summary>
        private static void OnCurrentCountChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ProgressBarDialogBox control = o as ProgressBarDialogBox;
            if (control != null)
            {
                int newCount = (int)e.NewValue;
                control.CurrentPercentage = control.MaximumCount != 0 ? (newCount * 100) / control.MaximumCount : 0;
            }
        }

        public int CurrentPercentage
        {
            get { return (int)GetValue(CurrentPercentageProperty); }
            set { SetValue(CurrentPercentageProperty, value); }
        }

        public string DialogText { get; private set; }

        public int MaximumCount
        {
            get { return (int)GetValue(MaximumCountProperty); }
            set { SetValue(MaximumCountProperty, value); }
        }

        public event EventHandler Canceled;

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Does nothing when no handler is attached. Handlers run synchronously on the calling
        /// thread before this returns.
        /// </summary>
        public void RaiseCanceledEvent()
        {
            if (null != Canceled)
                Canceled(this, new EventArgs());
        }

        #endregion // Methods
    }
}
