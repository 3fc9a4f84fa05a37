namespace Ixvatro.Flow.FlowFramework.Markup
{
    /// <summary>
    /// Determines the purpose of a particular member in framework terms.
    /// <note type="inheritinfo">
    /// You can override the property <see cref="Ixvatro.Flow.FlowFramework.Model.IFrameworkItem.PropertyRole"/> to customize the role of a particular member.
    /// </note>
    /// </summary>
    public enum PropertyRole
    {
        /// <summary>
        /// Value is stored as a child of this element.
        /// </summary>
        Definition,

        /// <summary>
        /// Value is derived from an external element.
        /// </summary>
        Reference,

        // Further roles the language models name in their bindings.
        Child,
        ChildCollection,
        ChildProperty,
        Collection,
        AlwaysCollectionElement,
        Attribute,
        XmlAttribute,
        BindingXNameAttributeValue,
        NameBinding,
        Value,
        Default,
        Standard,
        Normal,
        Natural,
        Optional,
        Owned,
        Pivot,
        Indexer,
        Subordinate,
        None
    }
}
