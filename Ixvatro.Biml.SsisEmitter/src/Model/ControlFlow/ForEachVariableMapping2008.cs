namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using Flow.FlowFramework.Engine.Binding;
    using Flow.FlowFramework.Markup;
    using Flow.FlowFramework.Model;
    using IR;
    using Languages.Biml.Platform;
    using Languages.Biml.Semantics;
    using Model;
    using SsisEmitter.Model.Interfaces;
    using SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using Xml = Ixvatro.Utility.Xml;

    /// <summary>
    /// Loop-variable mapping for the 2008 format. It declares no members of its own, so its
    /// duplication, comparison and output all go through ForEachVariableMapping; the overrides here
    /// only fix the concrete type.
    /// </summary>
    public class ForEachVariableMapping2008
        : ForEachVariableMapping
    {
        public ForEachVariableMapping2008(IFrameworkItem parentItem)
            : base(parentItem)
        {
            this.InitializeAstNode();
        }

        /// <summary>
        /// IDs properties of the class and instantiates any object class that may be required by them.
        /// </summary>
        private void InitializeAstNode()
        {
        }

        /// <inheritdoc />
        /// <summary>Returns list of binding sources for this element.</summary>
        /// <returns>An enumerable of IScopeBoundary objects.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <inheritdoc />
        /// <exception cref="T:System.NotSupportedException">
        ///     Trying to duplicate abstract class, non-abstract derived class
        ///     doesn't define Duplicate method.
        /// </exception>
        /// <summary>
        ///     Duplicate the current object, setting the parent of the new object to the current object's parent. This
        ///     method is equivalent to selecting an element in a visual designer, copying it to the clipboard, and pasting.
        /// </summary>
        /// <returns>The duplicated node.</returns>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <inheritdoc />
        /// <summary>
        ///     Duplicate the current object and set the parent of the new object to the supplied parent. This method is
        ///     equivalent to selecting an element in a visual designer and copying it to the clipboard.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicated node.</param>
        /// <returns>The duplicated node.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Every top-level duplication starts with a fresh map, so nodes copied in separate
            // calls never share duplicates.
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // This call must give duplicateMapping an entry for this node before the lookups
            // below, because the dictionary indexer throws KeyNotFoundException for a missing key.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Performs an inplace replacement of duplicateMapping to the provided targetItem. This is done so that
        /// we can leverage an individual object's duplication without duplicating its children recursively
        /// </summary>
        /// <param name="targetItem">The destination object that parameters will be bound. This is usually an AstNodeName or an uninitialized duplication of the current node.</param>
        /// <param name="duplicateMapping"> </param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Accepts this type or a subclass only. The check runs after the base copy, and a null
            // target or any other node type raises ArgumentException.
            if (targetItem is null || !typeof(ForEachVariableMapping2008).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
        }

        /// <summary>
        /// Duplicates the current node without duplicating any attributes.
        /// </summary>
        /// <param name="parentItem">The parent item to assign to the new node.</param>
        /// <returns>An elemental node with the parent item set and AST defaults.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk carries only the XML property name and element name, so it serializes under
            // the same element; attribute values arrive later through DuplicateInto.
            return new ForEachVariableMapping2008(parentItem) { XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName } };
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            return ForEachVariableMapping.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo>();
        }

        /// <inheritdoc />
        public override bool StructureEquals(object value)
        {
            // The type pattern rejects null and every other type, so a 2008 mapping never equals a
            // 2012 mapping, even when their base fields match.
            if (!(value is ForEachVariableMapping2008 thatAstNode))
            {
                return false;
            }

            return this.StructureEquals(thatAstNode);
        }

        /// <summary>
        /// Compares the structure of the current node with the provided node instance.
        /// </summary>
        /// <param name="value">The node against which the current instance is compared.</param>
        /// <returns>True if the node structures are equivalent; false otherwise.</returns>
        private bool StructureEquals(ForEachVariableMapping2008 value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A user-friendly name for this particular version of the item that matches the documentation
        /// </summary>
        public new static string FriendlyTypeNameStatic 
        {
            get
            {
                return "ForEachVariableMapping2008";
            }
        }

        /// <inheritdoc />
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }

        /// <inheritdoc />
        public new static object GetDefaultValue(string propertyName)
        {
            return ForEachVariableMapping.GetDefaultValue(propertyName);
        }

        /// <inheritdoc />
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws InvalidCastException when the stored default is not a T, and
            // NullReferenceException when the default is null and T is a value type.
            return (T)ForEachVariableMapping.GetDefaultValue(propertyName);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var schemaLocalName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", schemaLocalName);

            this.GetBimlAttributeFragment(builder);
            // Only the outermost fragment carries the default namespace, because child fragments
            // are written with includeDefaultNamespace set to false.
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.example/SsisEmitter.xsd\"");
            }

            // An element with no child nodes self-closes, as in <Name Attr="x" />. Otherwise its
            // children go one indent level deeper than the opening tag.
            if (!this.HasAnyBimlChildNodes()) 
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
            this.GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base children come first, then one child element for each entry in Properties,
            // in collection order.
            var hasBimlInfo = base.GetBimlChildFragment(builder, indentCount);

            if (this.Properties.Count > 0)
            {
                // Any property makes the result true, even if that property's own fragment writes
                // nothing.
                hasBimlInfo = true;
                foreach (var item in this.Properties)
                {
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }

            return hasBimlInfo;
        }

    }
}
