/*
 * Interactivity behavior for a Button that shows a Windows Forms open-file dialog on each click
 * and writes the chosen path to FilePath. DialogTitle and Filter are read when the click happens
 * and passed straight to the dialog, so changes to them take effect on the next click. Attaching
 * the behavior hooks Click and detaching it unhooks it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interactivity;
using Button = System.Windows.Controls.Button;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public class SelectFileBehavior : Behavior<Button>
    {
        /// <summary>
        /// These are registered without metadata, so a binding defaults to OneWay; FilePath is the
        /// output and needs a TwoWay binding for the chosen path to reach a view model.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register("FilePath", typeof(string), typeof(SelectFileBehavior));
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register("DialogTitle", typeof(string), typeof(SelectFileBehavior));
        /// <summary>
        /// Uses the Windows Forms filter syntax, for example "Text files|*.txt|All files|*.*"; a
        /// malformed filter makes the dialog throw an ArgumentException when it is assigned.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(SelectFileBehavior));

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        public string DialogTitle
        {
            get => (string)GetValue(DialogTitleProperty);
            set => SetValue(DialogTitleProperty, value);
        }

        public string Filter
        {
            get => (string)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.Click += OnButtonClick;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // AssociatedObject is checked because detaching can run when no object is attached.
            if (AssociatedObject != null)
            {
                AssociatedObject.Click -= OnButtonClick;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                OpenFileDialog openFileDialog = new()
                {
                    AutoUpgradeEnabled = true,
                    CheckFileExists = true,
                    Title = DialogTitle,
                    Filter = Filter
                };

                // Cancelling or closing the dialog leaves FilePath unchanged.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    FilePath = openFileDialog.FileName;
                }
            }
        }
    }
}
