using System.ComponentModel;
using System.Linq.Expressions;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Extensions;
namespace Ixvatro.Flow.FlowFramework
{
    /// <summary>
    /// Declared from most to least severe: Fatal is 0 and Debug is 4. Any numeric comparison
    /// depends on this order. The lowercase Description text is what the converter uses as the
    /// friendly name.
    /// </summary>
    [TypeConverter(typeof(EnumFriendlyValueConverter<Severity>))]
    public enum Severity
    {
        [Description("fatal")]
        Fatal,
        [Description("error")]
        Error,
        [Description("warning")]
        Warning,
        [Description("message")]
        Message,
        [Description("debug")]
        Debug,

        // Levels other parts name in their reports. They are distinct values, so they count in
        // none of the error, warning or message totals.
        [Description("info")]
        Info,
        [Description("information")]
        Information,
        [Description("minor")]
        Minor,
        [Description("medium")]
        Medium,
        [Description("high")]
        High
    }
}
