/*
 * A TypeConverter that shows each value of the enum passed to the constructor as the text of its
 * Description attribute and parses that text back. When a value or text has no matching
 * description, it falls back to the EnumConverter base, which works with member names. Code that
 * gets this converter through TypeDescriptor therefore sees descriptions instead of member names.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Ixvatro.Biml.Extensions.Database.SqlServerAuthentication
{
    /// <summary>
    /// Converts SqlServerAuthenticationType values to and from the text in their Description attributes.
    /// </summary>
    public class SqlAuthTypeToFriendlyNameConverter : EnumConverter
    {
        public SqlAuthTypeToFriendlyNameConverter(Type type)
            : base(type)
        {
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value != null && destinationType == typeof(string))
            {
                // Enum.GetName returns null for a value with no named member, such as a combined
                // flag value. The empty name then finds no field, so the base converter handles
                // that value.
                FieldInfo field = EnumType.GetField(Enum.GetName(EnumType, value) ?? string.Empty);
                var description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                if (description != null)
                {
                    return description.Description;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                // A linear scan over the public static fields, which are the enum's members. The
                // match is ordinal and case-sensitive, and if two members share a description, the
                // first field returned wins.
                foreach (FieldInfo field in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                    if (description != null && description.Description == text)
                    {
                        return field.GetValue(null);
                    }
                }
            }

            // Non-string values and texts that match no description, such as a plain member name,
            // go to EnumConverter, which parses member names and throws for unknown text.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
