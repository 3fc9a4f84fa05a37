/*
 * Dialog that shows a text and a list of items, both bindable dependency properties, and exposes
 * IsCanceled for the caller to read after the dialog closes.
 */
using System.Collections;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public partial class ListItemsDialog : Dialog
    {
        #region Constructor(s)

        public ListItemsDialog()
        {
            InitializeComponent();
        }

        #endregion // Constructor(s)

        #region Target Property Definitions

        /// <summary>
        /// No default value, so the list is null until a caller or a binding supplies one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemsSourceProperty = System.Windows.DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(ListItemsDialog));

        public static readonly System.Windows.DependencyProperty TextProperty = System.Windows.DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(ListItemsDialog));

        #endregion // Target Property Definitions

        #region Properties

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// Plain auto-property without change notification. It stays false unless code sets it, and
        /// bindings will not see later changes.
        /// </summary>
        public bool IsCanceled {get; set;}

        #endregion // Properties
    }
}
