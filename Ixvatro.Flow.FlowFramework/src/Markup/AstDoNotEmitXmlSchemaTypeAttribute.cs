/*
 * A marker attribute with no data, allowed once on a class or struct.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class AstDoNotEmitXmlSchemaTypeAttribute : Attribute
    {
    }
}
