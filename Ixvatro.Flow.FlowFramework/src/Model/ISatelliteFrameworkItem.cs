/*
 * A framework item that returns, for a given framework item, the XName of that item's property XML
 * object.
 */
using System.Xml.Linq;
using Ixvatro.Utility;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface ISatelliteFrameworkItem
        : IFrameworkItem
    {
        XName GetPropertyXObjectName(IFrameworkItem frameworkItem);
    }
}
