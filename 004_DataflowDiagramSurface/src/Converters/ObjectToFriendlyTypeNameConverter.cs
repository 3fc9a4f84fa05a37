using System;
using System.Globalization;
using System.Windows.Data;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Windows.Controls.AstFramework.Converters
{
    /// <summary>
    /// The friendly type name of a framework item (its FriendlyTypeName), else the name of the value's type.
    /// (WpfControls' AstFramework.Converters namespace names it and does not define it; the diagram surface is its caller.)
    /// </summary>
    public class ObjectToFriendlyTypeNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IFrameworkItem frameworkItem)
            {
                return frameworkItem.FriendlyTypeName;
            }

            return value == null ? null : value.GetType().Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
