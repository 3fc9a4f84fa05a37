using System;

namespace Ixvatro.Flow.FlowFramework.Markup
{
    /// <summary>
    /// Binds a model property to its XML name, and says what role the property plays and how it
    /// is written in markup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class AstXNameBindingAttribute : Attribute
    {
        public AstXNameBindingAttribute(string name, PropertyRole propertyRole = PropertyRole.Definition, SchemaType schemaType = SchemaType.Attribute, bool isRequired = false, bool alwaysEmit = false, bool caseSensitive = false)
        {
            Name = name;
            PropertyRole = propertyRole;
            SchemaType = schemaType;
            IsRequired = isRequired;
            AlwaysEmit = alwaysEmit;
            CaseSensitive = caseSensitive;
        }

        /// <summary>
        /// The XML name of the attribute or element the property is read from.
        /// </summary>
        public string Name { get; private set; }

        public PropertyRole PropertyRole { get; private set; }

        public SchemaType SchemaType { get; private set; }

        public bool IsRequired { get; private set; }

        public bool AlwaysEmit { get; private set; }

        public bool CaseSensitive { get; private set; }

        /// <summary>
        /// The model type created for the element when it is not the property's own type.
        /// </summary>
        public Type SubtypeOverride { get; set; }
    }
}
