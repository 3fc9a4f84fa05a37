namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;

    /// <summary>
    /// Window-wide state of the drag and dialog behaviours.
    /// </summary>
    public static class WindowAttachedProperties
    {
        /// <summary>
        /// Gets or sets whether the left button went down on an element a drag may start from, and has not been
        /// released since. Only one mouse exists, so the flag is shared by all windows.
        /// </summary>
        public static bool IsMouseLeftButtonDownForDrag { get; set; }

        #region HasButtonTriggeredClose Attached DependencyProperty

        /// <summary>
        /// Set when one of the dialog's own buttons closes it, so the close is not treated as illegal.
        /// </summary>
        public static readonly DependencyProperty HasButtonTriggeredCloseProperty = DependencyProperty.RegisterAttached("HasButtonTriggeredClose", typeof(bool), typeof(WindowAttachedProperties));

        public static void SetHasButtonTriggeredClose(Window window, bool value)
        {
            window.SetValue(HasButtonTriggeredCloseProperty, value);
        }

        public static bool GetHasButtonTriggeredClose(Window window)
        {
            return (bool)window.GetValue(HasButtonTriggeredCloseProperty);
        }

        #endregion
    }
}
