/*
 * Models a connection manager node for the 2008 target and writes it back out as Biml markup.
 * Duplication runs in two phases. SymbolTable.GetSourceToDuplicateDefinitionMappings first fills a
 * source-to-copy dictionary, then DuplicateInto copies state into the mapped target. Every
 * Duplicate overload ends up in the two-argument form. GetBimlFragment writes the opening tag and
 * its attributes, then either self-closes or writes child content one level deeper before the
 * closing tag. This type declares no properties of its own, so GetDefaultValue and
 * GetReflectionInfoFromXmlParsePath hand off to ConnectionManager.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// Holds no fields of its own, so equality, duplication and emission all rest on
    /// ConnectionManager state.
    /// </summary>
    public class ConnectionManager2008 : ConnectionManager
    {
        public ConnectionManager2008(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
        }

        private void InitializeAstNode()
        {
        }

        /// <summary>
        /// Returns a new single-item list holding this node's ScopeBoundary on every call.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { ScopeBoundary };
        }

        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate()
        {
            // Keeps the current ParentItem as the copy's parent.
            return Duplicate(ParentItem);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            // An empty mapping starts a fresh duplication with no copies shared from earlier
            // calls.
            return Duplicate(parentItem, new Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>());
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with a copy for this node, which the next two lookups of
            // duplicateMapping[this] depend on. The Dictionary indexer throws KeyNotFoundException
            // if that entry is missing.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check. A null target, or one not assignable to
            // ConnectionManager2008, then gets ArgumentException; subclasses pass.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(ConnectionManager2008).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem)
        {
            // The new shell carries over only the XmlMapping property and element names from this
            // node.
            return new ConnectionManager2008(parentItem)
            {
                XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName }
            };
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            input.IndexOf("/", System.StringComparison.Ordinal);
            // Resolution is left entirely to ConnectionManager.
            return ConnectionManager.GetReflectionInfoFromXmlParsePath(input);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // Always returns an empty list for this type.
            List<System.Reflection.PropertyInfo> properties = new List<System.Reflection.PropertyInfo>();

            return properties;
        }

        public override bool StructureEquals(object value)
        {
            ConnectionManager2008 node = value as ConnectionManager2008;

            // A null argument or one of another type, including ConnectionManager2012, gives false
            // rather than throwing.
            return (object.ReferenceEquals(node, null) != true) ? StructureEquals(node) : false;
        }

        private bool StructureEquals(ConnectionManager2008 value)
        {
            // Only base state is compared, since this type adds nothing else to compare.
            if (!base.StructureEquals(value))
            {
                return false;
            }

            return true;
        }

        public static string FriendlyTypeNameStatic 
        {
            get { return "ConnectionManager2008"; } 
        }

        [System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName 
        {
            get { return FriendlyTypeNameStatic; } 
        }

        public static object GetDefaultValue(string propertyName)
        {
            return ConnectionManager.GetDefaultValue(propertyName);
        }

        public static T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws if the stored default is not a T, or if it is null and T is a
            // non-nullable value type.
            return (T)GetDefaultValue(propertyName);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = GetSchemaLocalName();

            // The tag is left open so that attributes can be appended to it.
            builder.Append(indentCount, "<{0}", elementName);

            GetBimlAttributeFragment(builder);

            if(includeDefaultNamespace)
            {
                // The namespace declaration is added only when the caller asks for it with
                // includeDefaultNamespace.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            // With no child nodes the element self-closes, as in <Name ... />, and no closing tag
            // is written.
            if(HasAnyBimlChildNodes() == false)
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            // Children go one indent deeper: with indentCount 2 they are written at 3, and the
            // closing tag returns to 2.
            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", elementName);
        }

        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            // The base children come first.
            bool hasChild = base.GetBimlChildFragment(builder, indentCount);

            // When the collection is not empty, hasChild is set even if the base wrote nothing.
            // Each DtsProperty is then emitted in order, without a namespace.
            if(Properties.Count > 0)
            {
                hasChild = true;
                foreach(DtsProperty dtsProperty in Properties)
                {
                    dtsProperty.GetBimlFragment(builder, indentCount, false);
                }
            }

            return hasChild;
        }
    }
}
#pragma warning restore 1591
