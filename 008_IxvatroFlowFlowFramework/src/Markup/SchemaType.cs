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
        None
    }
}
