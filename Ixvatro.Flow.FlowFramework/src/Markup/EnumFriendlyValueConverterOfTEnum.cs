/*
 * Fixes the enum type to TEnum, so the converter can be created without arguments.
 */
namespace Ixvatro.Flow.FlowFramework.Markup
{
    public class EnumFriendlyValueConverter<TEnum> : EnumFriendlyValueConverter
    {
        public EnumFriendlyValueConverter()
            : base(typeof(TEnum))
        {
        }
    }
}
