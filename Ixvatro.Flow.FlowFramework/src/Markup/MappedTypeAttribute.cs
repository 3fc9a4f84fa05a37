/*
 * A single-use attribute for a class, struct or interface that records one type, fixed at
 * construction because the setter is private.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class MappedTypeAttribute : Attribute
    {
        public MappedTypeAttribute(Type mappedType)
        {
            MappedType = mappedType;
        }

        public Type MappedType { get; private set; }
    }
}
