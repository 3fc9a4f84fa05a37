/*
 * Extends the standard property-changed arguments with the values before and after the change;
 * both are plain objects, so handlers must cast them to the property's type.
 */
using System.ComponentModel;

namespace Ixvatro.Utility.ComponentModel
{
    public class VulcanPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public object OldValue { get; set; }

        public object NewValue { get; set; }

        public VulcanPropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
