/*
 * Attaches one friendly text to an enum field. EnumFriendlyValueConverter maps values through this
 * text, and ToString returns the same text.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumFriendlyValueAttribute : Attribute
    {
        public EnumFriendlyValueAttribute(string friendlyValue)
        {
            FriendlyValue = friendlyValue;
        }

        public string FriendlyValue { get; private set; }

        public override string ToString()
        {
            return FriendlyValue;
        }
    }
}
