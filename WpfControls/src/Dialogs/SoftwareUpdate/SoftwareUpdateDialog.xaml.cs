/*
 * Code-behind of an update notice derived from ModernDialog. Its dependency properties hold the
 * texts, the icon and a flag for the XAML to bind to, and the caller sets them before showing the
 * dialog. Only the download button sets the dialog result, so closing the dialog any other way
 * leaves DialogResult unset. The code here never reads NotifyOnUpdates; it is a plain read/write
 * value that defaults to false.
 */
using System.Windows;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls.Dialogs.SoftwareUpdate
{
    /// <summary>
    /// Announces a new product version. The dialog result is true when the user chose to download it.
    /// </summary>
    public partial class SoftwareUpdateDialog : ModernDialog
    {
        /// <summary>
        /// Registered without metadata, so the strings default to null, NotifyOnUpdates defaults to
        /// false, and no change callbacks run; the view changes only through bindings.
        /// </summary>
        public static readonly DependencyProperty ProductNameProperty = DependencyProperty.Register("ProductName", typeof(string), typeof(SoftwareUpdateDialog));
        public static readonly DependencyProperty ProductIconProperty = DependencyProperty.Register("ProductIcon", typeof(ImageSource), typeof(SoftwareUpdateDialog));
        public static readonly DependencyProperty NewVersionProperty = DependencyProperty.Register("NewVersion", typeof(string), typeof(SoftwareUpdateDialog));
        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), typeof(SoftwareUpdateDialog));
        public static readonly DependencyProperty UpdateContentProperty = DependencyProperty.Register("UpdateContent", typeof(string), typeof(SoftwareUpdateDialog));
        public static readonly DependencyProperty NotifyOnUpdatesProperty = DependencyProperty.Register("NotifyOnUpdates", typeof(bool), typeof(SoftwareUpdateDialog));

        public SoftwareUpdateDialog()
        {
            // Loads the XAML and connects DownloadButton_OnClick; it must run before any named
            // element is touched.
            InitializeComponent();
        }

        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        public ImageSource ProductIcon
        {
            get { return (ImageSource)GetValue(ProductIconProperty); }
            set { SetValue(ProductIconProperty, value); }
        }

        public string NewVersion
        {
            get { return (string)GetValue(NewVersionProperty); }
            set { SetValue(NewVersionProperty, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        public string UpdateContent
        {
            get { return (string)GetValue(UpdateContentProperty); }
            set { SetValue(UpdateContentProperty, value); }
        }

        public bool NotifyOnUpdates
        {
            get { return (bool)GetValue(NotifyOnUpdatesProperty); }
            set { SetValue(NotifyOnUpdatesProperty, value); }
        }

        private void DownloadButton_OnClick(object sender, RoutedEventArgs e)
        {
            // On a window shown with ShowDialog, this closes it and makes ShowDialog return true.
            // On a window opened with Show, setting DialogResult throws InvalidOperationException.
            DialogResult = true;
        }
    }
}
