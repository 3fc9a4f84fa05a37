/*
 * Lets a Hyperlink open the EULA: setting the attached IsEnabled property to true subscribes a
 * click handler, and false removes it. On click the handler walks from the hyperlink's TextBlock
 * up to its window and, only when that window is a LicenseActivationDialog, shows an EulaDialog
 * modally over it with the current license key's EULA stream.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Ixvatro.Windows.Controls.Dialogs.Eula;

namespace Ixvatro.Windows.Controls.Dialogs.LicenseActivation
{
    /// <summary>
    /// Hyperlink click behavior allowing displaying EULA.
    /// </summary>
    public static class OpenEulaDialogOnHyperlinkClickBehavior
    {
        /// <summary>
        /// Is enabled property.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled", typeof (bool), typeof (OpenEulaDialogOnHyperlinkClickBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        /// <summary>
        /// Gets is enabled value.
        /// </summary>
        /// <param name="obj">DependencyObject.</param>
        /// <returns><c>true</c> if is enabled value; otherwise, <c>false</c>.</returns>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Set is enabled value to a dependency object.
        /// </summary>
        /// <param name="obj">DependencyObject.</param>
        /// <param name="value">Value.</param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the effective value changes, so setting true twice does not add
        /// the handler twice; targets other than Hyperlink are ignored.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            Hyperlink hyperlink = obj as Hyperlink;
            if (hyperlink == null)
            {
                return;
            }
            if (!(e.NewValue is bool))
            {
                return;
            }
            if ((bool) e.NewValue)
            {
                hyperlink.Click += OnClick;
            }
            else
            {
                hyperlink.Click -= OnClick;
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                // Only a hyperlink whose direct parent is a TextBlock works; one nested in a Span
                // or another inline has a different parent and the click does nothing.
                TextBlock textBlock = hyperlink.Parent as TextBlock;
                if (textBlock != null)
                {
                    Window window = WpfHelper.GetVisualTreeAncestor<Window>(textBlock);
                    if (window != null)
                    {
                        LicenseActivationDialog licenseActivationWindow = window as LicenseActivationDialog;
                        if (licenseActivationWindow != null)
                        {
                            // The EULA comes from the dialog's working clone, not
                            // OriginalLicenseKey, and EulaDialog reads it as RTF; ShowDialog
                            // blocks until the EULA window closes.
                            EulaDialog eulaDialog = new EulaDialog(licenseActivationWindow.LicenseKey.EulaStream, window);
                            eulaDialog.ShowDialog();
                        }
                    }
                }
            }
        }
    }
}
