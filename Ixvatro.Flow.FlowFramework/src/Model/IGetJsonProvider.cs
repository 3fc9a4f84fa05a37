/*
 * Lets a framework item write itself as JSON into a shared StringBuilder, with override values for
 * some properties. The leading-comma flag is passed by ref so the implementation can update it for
 * whatever is written next. The other flags choose which names, types, defaults, nulls and empty
 * collections appear.
 */
using System.Text;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Extensions;
using Ixvatro.Flow.FlowFramework.Validation;
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IGetJsonProvider
        : IFrameworkItem
    {
        void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections);
    }
}
