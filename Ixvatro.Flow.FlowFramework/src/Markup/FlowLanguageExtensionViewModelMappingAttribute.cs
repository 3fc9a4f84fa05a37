/*
 * A repeatable class or struct attribute that names a model type and, optionally, a default editor
 * type. The two-argument constructor chains to the one-argument constructor for ModelType and then
 * sets DefaultEditorType, which otherwise stays null unless it is set by name.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class FlowLanguageExtensionViewModelMappingAttribute : Attribute
    {
        public FlowLanguageExtensionViewModelMappingAttribute()
        {
        }

        public FlowLanguageExtensionViewModelMappingAttribute(Type modelType)
        {
            ModelType = modelType;
        }

        public FlowLanguageExtensionViewModelMappingAttribute(Type modelType, Type defaultEditorType)
            : this(modelType)
        {
            DefaultEditorType = defaultEditorType;
        }

        public Type ModelType { get; set; }
        public Type DefaultEditorType { get; set; }
    }
}
