/*
 * A marker attribute with no data, allowed once per property.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class AcceptsSsisExpressionAttribute : Attribute
    {
    }
}
