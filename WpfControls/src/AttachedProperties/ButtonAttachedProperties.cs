/*
 * Declares six attached properties that carry extra data on a button: a bool and a
 * MessageBoxResult named after dialog results, a FileDialogResult, a string named for a process
 * file name, a Uri and an element named as the focus target after a click. The class only stores
 * these values on the target through the WPF property system. Any code that acts on them goes
 * through the getters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.Dialogs;

namespace Ixvatro.Windows.Controls.AttachedProperties
{
    public static class ButtonAttachedProperties
    {
        /// <summary>
        /// Registered without metadata, so an unset button reads false through GetDialogResult
        /// rather than null.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached("DialogResult", typeof(bool), typeof(ButtonAttachedProperties));

        public static void SetDialogResult(Button button, bool value)
        {
            button.SetValue(DialogResultProperty, value);
        }

        public static bool GetDialogResult(Button button)
        {
            return (bool)button.GetValue(DialogResultProperty);
        }

        /// <summary>
        /// An unset button reads the enum's zero value, MessageBoxResult.None.
        /// </summary>
        public static readonly DependencyProperty ConfirmationDialogResultProperty = DependencyProperty.RegisterAttached("ConfirmationDialogResult", typeof(MessageBoxResult), typeof(ButtonAttachedProperties));

        public static void SetConfirmationDialogResult(Button button, MessageBoxResult value)
        {
            button.SetValue(ConfirmationDialogResultProperty, value);
        }

        public static MessageBoxResult GetConfirmationDialogResult(Button button)
        {
            return (MessageBoxResult)button.GetValue(ConfirmationDialogResultProperty);
        }

        public static readonly DependencyProperty FileDialogResultProperty = DependencyProperty.RegisterAttached("FileDialogResult", typeof(FileDialogResult), typeof(ButtonAttachedProperties));

        public static void SetFileDialogResult(Button button, FileDialogResult value)
        {
            button.SetValue(FileDialogResultProperty, value);
        }

        public static FileDialogResult GetFileDialogResult(Button button)
        {
            return (FileDialogResult)button.GetValue(FileDialogResultProperty);

        }

        public static readonly DependencyProperty ProcessStartInfoFileNameProperty = DependencyProperty.RegisterAttached("ProcessStartInfoFileName", typeof(string), typeof(ButtonAttachedProperties));

        public static void SetProcessStartInfoFileName(Button button, string value)
        {
            button.SetValue(ProcessStartInfoFileNameProperty, value);
        }

        public static string GetProcessStartInfoFileName(Button button)
        {
            return (string)button.GetValue(ProcessStartInfoFileNameProperty);

        }

        /// <summary>
        /// Unlike the first four pairs, this pair and the focus pair take any DependencyObject, so
        /// they are not limited to Button and can be set on other elements.
        /// </summary>
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.RegisterAttached("NavigateUri", typeof(Uri), typeof(ButtonAttachedProperties));

        public static void SetNavigateUri(DependencyObject button, Uri value)
        {
            button.SetValue(NavigateUriProperty, value);
        }

        public static Uri GetNavigateUri(DependencyObject button)
        {
            return (Uri)button.GetValue(NavigateUriProperty);

        }

        /// <summary>
        /// Holds a reference to another element. No metadata is given, so the getter returns null
        /// when no element has been set.
        /// </summary>
        public static readonly DependencyProperty ControlToFocusAfterClickProperty = DependencyProperty.RegisterAttached("ControlToFocusAfterClick", typeof(UIElement), typeof(ButtonAttachedProperties));

        public static void SetControlToFocusAfterClick(DependencyObject button, UIElement value)
        {
            button.SetValue(ControlToFocusAfterClickProperty, value);
        }

        public static UIElement GetControlToFocusAfterClick(DependencyObject button)
        {
            return (UIElement)button.GetValue(ControlToFocusAfterClickProperty);

        }
    }
}
