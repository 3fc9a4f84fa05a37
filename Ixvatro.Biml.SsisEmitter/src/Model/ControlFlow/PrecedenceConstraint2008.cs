using System;
using System.Collections.Generic;
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using System.ComponentModel;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    ///<summary>An AST node for representing a SSIS PrecedenceConstraint2008. </summary>
    public class PrecedenceConstraint2008 : PrecedenceConstraint 
    {
        /// <summary>
        /// Standard constructor for PrecedenceConstraint2008 that registers the node to its parent
        /// item and initializes the node.
        /// </summary>
        /// <param name="parentItem">The parent item for this node.</param>
        public PrecedenceConstraint2008 (IFrameworkItem parentItem) : base(parentItem)
        {
            // The base constructor has already created the ExecutableReferences collection by the
            // time this runs.
            InitializeAstNode();
        }

        private void InitializeAstNode()
        {
        }

        /// <summary>Returns a list of scope boundaries for the binding rules.</summary>
        /// <returns>Collection of scope boundaries for the binding rules.</returns>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { this.ScopeBoundary };
        }

        // Duplication methods
        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
        public override IFrameworkItem Duplicate()
        {
			// Every overload funnels into Duplicate(parentItem, duplicateMapping). The forms
			// without a parent keep the current ParentItem.
			return this.Duplicate(ParentItem);
        }

        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <param name="duplicateMapping">Dictionary containing the map of duplicated nodes to their sources.</param>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
            return this.Duplicate(ParentItem, duplicateMapping);
		}

        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <param name="parentItem">Parent node for the new node.</param>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			// A fresh mapping is used on each call, so separate duplicates share no nodes.
			return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}

        /// <summary>Creates a new IFrameworkItem duplicating the property definitions from the source item.</summary>
        /// <param name="parentItem">Parent node for the new node.</param>
        /// <param name="duplicateMapping">Dictionary containing the map of duplicated nodes to their sources.</param>
        /// <returns>New IFrameworkItem containing the same property definitions of the source item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
            // Build the mapping from the source item to its duplicate node
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // Invoke the AST node to copy its attribute values into the duplicate
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            // Returns the node the mapping registered for this instance, which DuplicateInto has
            // already filled.
            return duplicateMapping[this];
		}

        /// <summary>Creates a complete duplicate of the source item, maps the new nodes into the current item.</summary>
        /// <param name="targetItem">The node to duplicate the input node into.</param>
        /// <param name="duplicateMapping">Dictionary containing the map of duplicated nodes to their sources.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto (IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
			// The base copy of references, From and To runs first. The base check only requires a
			// PrecedenceConstraint, so this stricter check rejects another variant after the base
			// has already written into it.
			base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(PrecedenceConstraint2008).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
        }

        /// <summary>Creates a new IFrameworkItem with the same definition as the current item but is not a full duplicate.</summary>
        /// <param name="parentItem">Parent node for the new node.</param>
        /// <returns>New IFrameworkItem containing the same definition as the current node but without children.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
            // The husk has only the parent and the two mapping names. From, To and the references
            // are left unset.
            return new PrecedenceConstraint2008(parentItem) { XmlMapping = {PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName}};
        }

        /// <summary>Returns the system parse path information for the provided framework item string.</summary>
        /// <param name="input">The parse string to retrieve the .NET reflection information for.</param>
        /// <returns>Either a PropertyInfo or a Type corresponding to the path component, or null if not found.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath (string input)
        {            
            // Adds no parse paths of its own, so resolution is entirely the base type's.
            return PrecedenceConstraint.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>Returns a list of .NET property information objects that correspond to properties on a parent property where this framework item can be found.</summary>
        /// <returns>A list of property information objects that correspond to properties on a parent property where this node can be found.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
            // Empty list: the containers that hold this node are listed by the base type.
            return new List<PropertyInfo>();
        }

        /// <summary>Determines whether two objects have the same structure.</summary>
        /// <param name="value">Object to compare against.</param>
        public override bool StructureEquals(object value)
        {
            // A different variant never equals a 2008 node here, even with identical field values.
            PrecedenceConstraint2008  typedOtherNode = value as PrecedenceConstraint2008 ;
            return typedOtherNode != null && this.StructureEquals(typedOtherNode);
        }

        private bool StructureEquals(PrecedenceConstraint2008 value)
        {
            // All compared state lives in the base. This variant adds no fields to compare.
            if (!base.StructureEquals(value))
            {
                return false;
            }

            return true;
        }

        /// <summary>Gets the friendly type name of this node.</summary>
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "PrecedenceConstraint2008";
            }
        }

        /// <summary>Description of this node type.  Including the FriendlyTypeName.</summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        #region No properties

        /// <summary>Gets the default value of a property given a property name.</summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>The default value of the property if found, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static object GetDefaultValue(string propertyName)
		{
            // Defines no defaults of its own and defers entirely to the base.
            return PrecedenceConstraint.GetDefaultValue(propertyName);
        }

        /// <summary>Strongly typed method to get the default value of a property given a property name.</summary>
        /// <param name="propertyName">Name of the property to retrieve.</param>
        /// <returns>The default value of the property if found, null otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // Same cast rules as the base: a mismatched T throws InvalidCastException, and a null
            // default with a value-type T throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }
        #endregion

        #region Biml Serialization

        /// <summary>Appends the associated Biml fragment to the provided CulturedStringBuilder based on AST properties.</summary>
        /// <param name="builder">CulturedStringBuilder object to append the serialized fragment to.</param>
        /// <param name="indentCount">Level of indentation to use for the Biml serialization.</param>
        /// <param name="includeDefaultNamespace">Boolean value indiciating whether local schema for this node type should be declared as the default namespace.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Biml element declaration
            string localName = this.GetSchemaLocalName();
            // Same element shape as the base version. The child pass below is the one used,
            // because the call resolves virtually.
            builder.Append(indentCount, "<{0}", localName);

            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base override always returns true, so hasChildNode is already true before the
            // Properties check.
            bool hasChildNode = base.GetBimlChildFragment(builder, indentCount);

            // Properties entries are written after the base children and references, at the same
            // indent.
            if (this.Properties.Count > 0)
            {
                hasChildNode = true;
                foreach (var child in this.Properties)
                {
                    child.GetBimlFragment(builder, indentCount, false);
                }
            }

            return hasChildNode;
        }

        #endregion
    }
}
