/*
 * Holds two shared converters, each built from a pair of lambdas, so XAML can reference them as
 * static members instead of declaring converter resources. Both map only a boxed true to the "on"
 * value (Visible, Busy); false, null or a non-bool gives the "off" value. Converting back yields
 * true only for that "on" value, so Hidden maps back to false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Shared value converters for the dialogs' bindings.
    /// </summary>
    public static class EnumConverters
    {
        /// <summary>
        /// true gives Visible, anything else Collapsed.
        /// </summary>
        public static readonly IValueConverter BoolToVisibilityConverter = new DelegateValueConverter(
            value => value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed,
            value => value is Visibility && (Visibility)value == Visibility.Visible);

        /// <summary>
        /// true (work in progress) gives Busy, anything else Idle.
        /// </summary>
        public static readonly IValueConverter BooleanToStateDisplayStateConverter = new DelegateValueConverter(
            value => value is bool && (bool)value ? StateDisplayState.Busy : StateDisplayState.Idle,
            value => value is StateDisplayState && (StateDisplayState)value == StateDisplayState.Busy);

        /// <summary>
        /// Adapts two delegates to IValueConverter and ignores the target type, parameter and
        /// culture. The constructor does not check its arguments, so a null delegate would throw
        /// only when Convert or ConvertBack runs.
        /// </summary>
        private sealed class DelegateValueConverter : IValueConverter
        {
            private readonly Func<object, object> _convert;
            private readonly Func<object, object> _convertBack;

            public DelegateValueConverter(Func<object, object> convert, Func<object, object> convertBack)
            {
                _convert = convert;
                _convertBack = convertBack;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return _convert(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return _convertBack(value);
            }
        }
    }
}
