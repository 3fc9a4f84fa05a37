using System;
using System.Globalization;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Windows.Controls.AstFramework.Converters
{
    /// <summary>
    /// The friendly type name of a framework item (its FriendlyTypeName), else the name of the value's type.
    /// (WpfControls' AstFramework.Converters namespace names it and does not define it; the diagram's node view
    /// model calls Convert directly, and nothing binds it in XAML, so it takes no WPF converter interface.)
    /// </summary>
    public class ObjectToFriendlyTypeNameConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IFrameworkItem frameworkItem)
            {
                return frameworkItem.FriendlyTypeName;
            }

            return value == null ? null : value.GetType().Name;
        }
    }
}
