/*
 * Confirmation dialog that lists ItemsSource and keeps the chosen entries in SelectedItems, with
 * bindable texts for the prompt and both buttons. All five values are dependency properties, so
 * the XAML can bind to them and callers can read SelectedItems after the dialog closes. The button
 * labels default to "Cancel" and "Commit" until they are set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public partial class MultipleSelectionConfirmationDialog : Dialog
    {
        #region Constructor(s)

       public MultipleSelectionConfirmationDialog()
        {
            // Set before InitializeComponent so the XAML finds a non-null, writable List<object>
            // instead of the property's null default. As a local value it also takes precedence
            // over any style setter for this property.
            SelectedItems = new List<object>();
            InitializeComponent();
        }

        #endregion // Constructor(s)

        #region Target Property Definitions

        public static readonly DependencyProperty CancelButtonTextProperty =
            DependencyProperty.Register("CancelButtonText", typeof(string), typeof(MultipleSelectionConfirmationDialog), new FrameworkPropertyMetadata("Cancel"));

        public static readonly DependencyProperty ConfirmationTextProperty =
            DependencyProperty.Register("ConfirmationText", typeof(string), typeof(MultipleSelectionConfirmationDialog));

        public static readonly DependencyProperty ConfirmButtonTextProperty =
            DependencyProperty.Register("ConfirmButtonText", typeof(string), typeof(MultipleSelectionConfirmationDialog), new FrameworkPropertyMetadata("Commit"));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(MultipleSelectionConfirmationDialog));

        /// <summary>
        /// Declared as IEnumerable; only the constructor's default is known to be a
        /// List&lt;object&gt;, so code that adds items must not assume that for a value assigned
        /// later.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IEnumerable), typeof(MultipleSelectionConfirmationDialog));

        #endregion // Target Property Definitions

        #region Properties

        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        public string ConfirmationText
        {
            get { return (string)GetValue(ConfirmationTextProperty); }
            set { SetValue(ConfirmationTextProperty, value); }
        }

        public string ConfirmButtonText
        {
            get { return (string)GetValue(ConfirmButtonTextProperty); }
            set { SetValue(ConfirmButtonTextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IEnumerable SelectedItems
        {
            get { return (IEnumerable)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        #endregion // Properties
    }
}
