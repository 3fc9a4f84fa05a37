/*
 * Attached IsEnabled flag that, when a button is clicked, opens the button's NavigateUri attached
 * value by starting a process for it. The target can be a standard WPF Button or a ribbon Button,
 * and the Click event of whichever one it is gets hooked. The public UriNavigate starts the
 * process and reports whether that worked. A click is marked handled only on success, and any
 * exception thrown while reading or starting the URI is shown in a confirmation dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.Dialogs;

namespace Ixvatro.Windows.Controls.Behaviors.ButtonBehaviors
{
    public static class UriNavigateBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(UriNavigateBehavior), new UIPropertyMetadata(false, OnIsEnabledChanged));
        public static bool GetIsEnabled(DependencyObject obj) { return (bool)obj.GetValue(IsEnabledProperty); }
        public static void SetIsEnabled(DependencyObject obj, bool value) { obj.SetValue(IsEnabledProperty, value); }

        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Both casts are tried; when the target is neither kind of button, both are null and
            // it is ignored, and below the standard Button is checked first.
            Button button = obj as Button;
            ActiproSoftware.Windows.Controls.Ribbon.Controls.Button ribbonButton = obj as ActiproSoftware.Windows.Controls.Ribbon.Controls.Button;

            if (button == null && ribbonButton == null)
            {
                return;
            }

            if (e.NewValue is not bool)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                if (button != null)
                {
                    button.Click += OnClick;
                }
                else
                {
                    ribbonButton.Click += OnClick;
                }
            }
            else
            {
                if (button != null)
                {
                    button.Click -= OnClick;
                }
                else
                {
                    ribbonButton.Click -= OnClick;
                }
            }
        }

        private static void OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty property pattern matches any non-null FrameworkElement, which covers
                // both button types.
                if (sender is FrameworkElement {} element)
                {
                    Uri uri = ButtonAttachedProperties.GetNavigateUri(element);
                    // AbsoluteUri throws InvalidOperationException for a relative Uri; the catch
                    // below turns that into a message dialog.
                    if (uri != null && UriNavigate(uri.AbsoluteUri))
                    {
                        // Marking the event handled only on success lets other Click handlers
                        // still see a failed navigation.
                        e.Handled = true;
                    }
                }
            }
            catch (Exception exception)
            {
                ModernConfirmationDialog.Show(exception.Message, "Unable to navigate to requested URL", ConfirmationDialogType.Ok);
            }
        }

        /// <summary>
        /// Returns true once a process has been started for the URL, and false after a
        /// Win32Exception; other exceptions go to the caller.
        /// </summary>
        public static bool UriNavigate(string url)
        {
            try
            {
                // The URL is passed as the file name of the process to start.
                Process.Start(new ProcessStartInfo(url));
                return true;
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // Only this one error code gets a message dialog; any other Win32Exception falls
                // through to return false silently.
                if (e.ErrorCode == -2147467259)
                {
                    ModernConfirmationDialog.Show(e.Message, "Browser Not Found", ConfirmationDialogType.Ok);
                }
            }

            return false;
        }
    }
}
