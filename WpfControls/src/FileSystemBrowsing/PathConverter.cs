using System;
using System.Globalization;
using System.Windows.Data;
using System.Xml;

namespace Ixvatro.Windows.Controls.FileSystemBrowsing
{
    /// <summary>
    /// <see cref="IValueConverter"/> that converts <see cref="XmlElement"/> instances to file system paths.
    /// </summary>
    [ValueConversion(typeof(XmlElement), typeof(string))]
    public class PathConverter : IValueConverter
    {
        /// <summary>Converts a value.</summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.  If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Path extraction is shared with ConvertToPathOnConversionRequestBehavior through
            // ConvertItemHelper.
            return ConvertItemHelper.GetPath(value);
        }
           
        /// <summary>Converts a value.</summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value.  If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // There is no conversion back. Use this only in one-way bindings, because a two-way
            // binding would write null to its source.
            return null;
        }
    }
}
