/*
 * Has the same shape as INameValueMappingCollection, with a settable Name and an untyped
 * ICollection of Properties. The two interfaces do not inherit from each other.
 */
using System.Collections;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Xml;
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface INameValueMappingProvider
    {
        string Name { get; set; }

        ICollection Properties { get; }
    }
}
