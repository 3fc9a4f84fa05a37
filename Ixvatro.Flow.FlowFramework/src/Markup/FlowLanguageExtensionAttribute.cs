/*
 * A repeatable class or struct attribute that records a parent type, a property name on that type,
 * and a child element name. With the parameterless constructor, all three are left to be set by
 * name.
 */
using System;
using System.Xml.Linq;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class FlowLanguageExtensionAttribute : Attribute
    {
        public FlowLanguageExtensionAttribute()
        {
        }

        public FlowLanguageExtensionAttribute(Type parentType, string parentTypePropertyName, string defaultChildNamespace, string defaultChildLocalName)
        {
            ParentType = parentType;
            ParentTypePropertyName = parentTypePropertyName;
            // XName.Get takes the local name first and the namespace second, the reverse of this
            // constructor's parameter order.
            ChildXName = XName.Get(defaultChildLocalName, defaultChildNamespace);
        }

        public Type ParentType { get; set; }
        public string ParentTypePropertyName { get; set; }
        public XName ChildXName { get; set; }
    }
}
