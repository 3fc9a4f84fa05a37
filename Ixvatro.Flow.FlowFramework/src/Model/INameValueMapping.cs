/*
 * A framework item that pairs a settable Name and string Value with an untyped RawData object.
 */
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Xml;
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface INameValueMapping
        : IFrameworkItem
    {
        string Name { get; set; }

        string Value { get; set; }

        object RawData { get; set; }
    }
}
