/*
 * Converts enum values to and from the friendly text set by EnumFriendlyValueAttribute, building a
 * value-to-text map once in the constructor. Anything without a mapping falls back to the standard
 * EnumConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    public class EnumFriendlyValueConverter : EnumConverter
    {
        private readonly IDictionary<object, string> _descriptionMap;

        public EnumFriendlyValueConverter(Type enumType)
            : base(enumType)
        {
            _descriptionMap = new Dictionary<object, string>();

            foreach (FieldInfo field in EnumType.GetFields())
            {
                foreach (object attributes in field.GetCustomAttributes(typeof(EnumFriendlyValueAttribute), false))
                {
                    // Dictionary.Add throws if two attributed fields share one underlying value.
                    _descriptionMap.Add(field.GetValue(null), ((EnumFriendlyValueAttribute)attributes).FriendlyValue);
                    // Only the first attribute found on a field is read.
                    break;
                }
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            string description;

            // Friendly text is used only when a value of exactly this enum type is converted to
            // string. Other cases, and values without the attribute, use the base conversion.
            if (value != null && EnumType.Equals(value.GetType()) && destinationType == typeof(string) && _descriptionMap.TryGetValue(value, out description))
            {
                return description;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                foreach (KeyValuePair<object, string> keyValuePair in _descriptionMap)
                {
                    // An exact, case-sensitive match found by a linear scan; the first mapped
                    // value whose text equals the input is returned.
                    if (Equals(keyValuePair.Value, value))
                    {
                        return keyValuePair.Key;
                    }
                }

                // Text with no mapped entry, a plain member name included, goes to the base
                // converter.
                return base.ConvertFrom(context, culture, value);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
