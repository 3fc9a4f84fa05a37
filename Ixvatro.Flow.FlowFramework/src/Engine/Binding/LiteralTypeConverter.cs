/*
 * Turns the text of an XML literal into a value of a property's CLR type, chosen by the type's
 * full name, with enum types handled by a case-insensitive Enum.Parse. The return value says
 * whether the type is one it handles, not whether the text parsed.
 */
using System;
using System.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public static class LiteralTypeConverter
    {
        public static bool TryConvert(Type type, string value, bool isCollection, out object convertedValue)
        {
            // For a collection property the element type is used, taken as the first generic
            // argument, so the type must then be generic; for List<int>, the text is parsed as
            // Int32.
            if (isCollection)
            {
                type = type.GetGenericArguments()[0];
            }

            convertedValue = null;
            bool result = false;
            switch (type.FullName)
            {
                case "System.Boolean":
                    // The TryParse results are not checked, so text that does not parse leaves the
                    // type's default. For example, "yes" gives false and "abc" for Int32 gives 0,
                    // and true is still returned. Numbers and dates are parsed under the current
                    // culture.
                    bool boolValue;
                    bool.TryParse(value, out boolValue);
                    convertedValue = boolValue;
                    result = true;
                    break;
                case "System.Byte":
                    byte byteValue;
                    byte.TryParse(value, out byteValue);
                    convertedValue = byteValue;
                    result = true;
                    break;
                case "System.Char":
                    char charValue;
                    char.TryParse(value, out charValue);
                    convertedValue = charValue;
                    result = true;
                    break;
                case "System.DateTime":
                    DateTime dateTimeValue;
                    DateTime.TryParse(value, out dateTimeValue);
                    convertedValue = dateTimeValue;
                    result = true;
                    break;
                case "System.Decimal":
                    decimal decimalValue;
                    decimal.TryParse(value, out decimalValue);
                    convertedValue = decimalValue;
                    result = true;
                    break;
                case "System.Double":
                    double doubleValue;
                    double.TryParse(value, out doubleValue);
                    convertedValue = doubleValue;
                    result = true;
                    break;
                case "System.Int16":
                    short shortValue;
                    short.TryParse(value, out shortValue);
                    convertedValue = shortValue;
                    result = true;
                    break;
                case "System.Int32":
                    int intValue;
                    int.TryParse(value, out intValue);
                    convertedValue = intValue;
                    result = true;
                    break;
                case "System.Int64":
                    long longValue;
                    long.TryParse(value, out longValue);
                    convertedValue = longValue;
                    result = true;
                    break;
                case "System.String":
                    convertedValue = value;
                    result = true;
                    break;
                case "System.TimeSpan":
                    // XmlConvert expects an XML duration such as PT1H30M and throws
                    // FormatException otherwise, so bad text here leaves as an exception rather
                    // than a default value.
                    convertedValue = XmlConvert.ToTimeSpan(value);
                    result = true;
                    break;
                case "System.Guid":
                    // The Guid constructor likewise throws on text that is not in a GUID format.
                    convertedValue = new Guid(value);
                    result = true;
                    break;
                case "System.Object":
                    convertedValue = value;
                    result = true;
                    break;
                default:
                    // An enum type returns true even when parsing fails, because the caught
                    // exceptions leave convertedValue null. Any type not listed and not an enum
                    // returns false with convertedValue null.
                    if (type.IsEnum)
                    {
                        result = true;
                        try
                        {
                            convertedValue = Enum.Parse(type, value, true);
                        }
                        catch (ArgumentNullException)
                        {
                        }
                        catch (ArgumentException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }
                    }
                    break;
            }
            return result;
        }
    }
}
