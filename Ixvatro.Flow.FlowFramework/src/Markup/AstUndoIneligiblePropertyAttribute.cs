/*
 * A marker attribute with no data, allowed once on a property or field.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class AstUndoIneligiblePropertyAttribute : Attribute
    {
    }
}
