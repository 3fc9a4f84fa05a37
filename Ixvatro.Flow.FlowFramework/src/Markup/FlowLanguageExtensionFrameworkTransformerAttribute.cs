/*
 * A repeatable assembly-level attribute that carries one resource name, given either to the
 * constructor or by name, so several instances can name several resources.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class FlowLanguageExtensionFrameworkTransformerAttribute : Attribute
    {
        public FlowLanguageExtensionFrameworkTransformerAttribute()
        {
        }

        public FlowLanguageExtensionFrameworkTransformerAttribute(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; set; }
    }
}
