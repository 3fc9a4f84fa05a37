/*
 * A repeatable assembly-level attribute that pairs a namespace prefix with a namespace name. With
 * the parameterless constructor, both values stay null unless they are set by name.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class FlowLanguageExtensionNamespaceMappingAttribute : Attribute
    {
        public FlowLanguageExtensionNamespaceMappingAttribute()
        {
        }

        public FlowLanguageExtensionNamespaceMappingAttribute(string namespacePrefix, string namespaceName)
        {
            NamespacePrefix = namespacePrefix;
            NamespaceName = namespaceName;
        }

        public string NamespacePrefix { get; set; }
        public string NamespaceName { get; set; }
    }
}
