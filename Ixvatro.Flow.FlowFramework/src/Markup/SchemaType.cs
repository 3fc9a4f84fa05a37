using System;
namespace Ixvatro.Flow.FlowFramework.Markup
{
    /// <summary>
    /// Determines the representation type of a particular property.
    /// </summary>
    public enum SchemaType
    {
        /// <summary>
        /// Value is stored inside the XML of the AST as an XML Attribute.
        /// </summary>
        Attribute,

        /// <summary>
        /// Value is stored inside the XML of the AST as an XML Child.
        /// </summary>
        Child,

        /// <summary>
        /// Value is stored inside the XML of the AST as an XML Element with a value.
        /// </summary>
        Self,

        /// <summary>
        /// Value is not serialized inside of the XML of the AST.
        /// </summary>
        None,

        // Further representations the language models name in their bindings.
        Element,
        AttributeOrElement,
        Value,
        Text,
        CData,
        Xml,
        XmlBlob,
        XObject,
        DOM,
        Linq,
        String,
        Biml,
        Xsd,
        Xsi,
        xs_any,
        xs_string,
        Tag,
        Dts,
        Component2012,
        BasicType,
        Complex,
        ComplexType,
        Collection,
        List,
        Singleton,
        LocalName,
        ExpandedName,
        Mixed,
        Missing,
        Auto,
        Default
    }
}
