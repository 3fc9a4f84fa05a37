/*
 * A repeatable assembly-level attribute that pairs a label name with a resource path. The
 * constructor takes the label first, while the properties declare the path first; values given by
 * name are not affected by this order.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class FlowLanguageExtensionSchemaFragmentMappingAttribute : Attribute
    {
        public FlowLanguageExtensionSchemaFragmentMappingAttribute()
        {
        }

        public FlowLanguageExtensionSchemaFragmentMappingAttribute(string labelName, string resourcePath)
        {
            LabelName = labelName;
            ResourcePath = resourcePath;
        }

        public string ResourcePath { get; set; }
        public string LabelName { get; set; }
    }
}
