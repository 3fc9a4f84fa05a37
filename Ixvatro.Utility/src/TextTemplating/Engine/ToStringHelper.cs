/*
 * Converts values to strings using a shared, settable format provider that defaults to the
 * invariant culture. ToStringWithCulture tries each way in order: null for null, lowercase
 * literals for booleans, IConvertible when implemented, then a public ToString(IFormatProvider)
 * returning string found by reflection, and finally plain ToString.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    public static class ToStringHelper
    {
        static IFormatProvider _formatProvider = CultureInfo.InvariantCulture;
        /// <summary>
        /// Cached argument array for the reflective call; the setter keeps its single element in
        /// step with _formatProvider.
        /// </summary>
        static object[] _formatProviderAsParameterArray = new object[] { _formatProvider };

        public static string ToStringWithCulture(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is bool)
            {
                // Booleans are handled before IConvertible, which would give "True" or "False".
                return ((bool)value) ? "true" : "false";
            }

            // If the value implements IConvertible, convert
            IConvertible convertible = value as IConvertible;
            if (convertible != null)
            {
                return convertible.ToString(_formatProvider);
            }

            // Find the ToString(IFormatProvider) method
            MethodInfo toStringMethod = value.GetType().GetMethod("ToString",
                new Type[] { typeof(IFormatProvider) });

            if (toStringMethod != null && toStringMethod.ReturnType == typeof(string))
            {
                return (string)toStringMethod.Invoke(value, _formatProviderAsParameterArray);
            }

            return value.ToString();
        }

        public static IFormatProvider FormatProvider
        {
            get
            {
                return (IFormatProvider)_formatProviderAsParameterArray[0];
            }
            set
            {
                _formatProviderAsParameterArray[0] = _formatProvider = value;
            }
        }
    }
}
