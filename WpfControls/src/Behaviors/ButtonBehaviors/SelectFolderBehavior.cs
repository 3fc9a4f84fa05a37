/*
 * Interactivity behavior for a Button that opens a FileFolderSelectorWindow on click, starting
 * expanded at the current FilePath. When the window returns true, the first selected path is
 * stored back into FilePath. The window's title comes from DialogTitle, and attaching or detaching
 * the behavior hooks or unhooks Click.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Ixvatro.Windows.Controls.Dialogs.FileFolderSelector;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public class SelectFolderBehavior : Behavior<Button>
    {
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register("FilePath", typeof(string), typeof(SelectFolderBehavior));
        public static readonly DependencyProperty DialogTitleProperty = DependencyProperty.Register("DialogTitle", typeof(string), typeof(SelectFolderBehavior));
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(SelectFolderBehavior));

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

            if (AssociatedObject != null)
            {
                AssociatedObject.Click -= OnButtonClick;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                FileFolderSelectorWindow fileFolderSelector = new();
                // Clears any filters the window starts with before it is shown.
                fileFolderSelector.Filters.Clear();
                fileFolderSelector.Title = DialogTitle;

                // The current FilePath is the starting point, so a bound value reopens the browser
                // at the last choice.
                fileFolderSelector.ExpandToPath(FilePath);

                // ShowDialog returns bool?, so only an explicit true counts; false or null leave
                // FilePath as it was.
                if (fileFolderSelector.ShowDialog() == true)
                {
                    // FirstOrDefault gives null when nothing was selected, which would clear
                    // FilePath even after a true result.
                    FilePath = fileFolderSelector.SelectedFilePaths.FirstOrDefault();
                }
            }
        }
    }
}
