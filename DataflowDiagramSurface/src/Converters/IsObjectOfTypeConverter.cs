using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.Converters
{
    /// <summary>
    /// True when the value is an instance of the type given as the converter parameter.
    /// (WpfControls' Converters namespace names it and does not define it; the diagram surface is its caller.)
    /// </summary>
    public class IsObjectOfTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = parameter as Type;
            return type != null && type.IsInstanceOfType(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
