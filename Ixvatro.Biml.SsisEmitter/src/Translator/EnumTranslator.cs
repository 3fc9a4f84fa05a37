/*
 * Maps enum values across enum types and to names: Convert matches by member name ignoring case,
 * ConvertToString returns the member name, and ConvertFromFriendlyName parses through a type
 * converter.
 */
using System;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    public static class EnumTranslator
    {
        public static TTarget Convert<TSource, TTarget>(TSource source)
        {
            // Enum.Parse throws when TTarget has no member whose name matches, ignoring case.
            return (TTarget)Enum.Parse(typeof(TTarget), source.ToString(), true);
        }

        public static string ConvertToString<TSource>(TSource source)
        {
            return Enum.GetName(typeof(TSource), source);
        }

        public static TTarget ConvertFromFriendlyName<TTarget>(string sourceValue)
        {
            TypeConverter converter = new EnumFriendlyValueConverter<TTarget>();
            return (TTarget)converter.ConvertFromString(sourceValue);
        }
    }
}
