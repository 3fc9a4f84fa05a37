/*
 * Represents a custom source component in the AST and derives from AstSourceTransformationNode
 * rather than a transformation base. It carries four scalar attributes and three child
 * collections: the same as the custom transformation node, minus the class Guid attribute and the
 * input paths. Attributes are read in ParseAttribute and collections in ParseChild, then written
 * back by the Biml, XML and JSON writers. GetPropertyValue exposes them by name, and DuplicateInto
 * and MergeFrom copy them. A member left out of any of these methods is lost on that path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstCustomComponentSourceNode : AstSourceTransformationNode
    {
        /// <summary>
        /// Backing fields pair each value with a set counter that SetValue receives by reference.
        /// </summary>
        private string _componentTypeName;
        private int _componentTypeNameSetCount;
        private string _contactInfo;
        private int _contactInfoSetCount;
        private bool _usesDispositions;
        private int _usesDispositionsSetCount;
        private int _version;
        private int _versionSetCount;
        /// <summary>
        /// Collections are assigned once in the constructor, and the properties return these
        /// instances directly.
        /// </summary>
        private VulcanCollection<AstComponentConnectionReferenceNode> _connections;
        private VulcanCollection<AstDataflowPropertyNode> _customProperties;
        private VulcanCollection<AstComponentOutputPathNode> _outputPaths;

        /// <summary>
        /// Base construction runs first, so the three collections exist before any property of this
        /// class is read.
        /// </summary>
        public AstCustomComponentSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The names given here are the same strings GetPropertyValue and the Biml writer use
            // for these collections.
            _connections = CreateCollection<AstComponentConnectionReferenceNode>("Connections");
            _customProperties = CreateCollection<AstDataflowPropertyNode>("CustomProperties");
            _outputPaths = CreateCollection<AstComponentOutputPathNode>("OutputPaths");
        }

        /// <summary>
        /// The binding's attribute name repeats the string used by ParseAttribute, EmitAttribute,
        /// EmitAttributeXml and GetJson for this property.
        /// </summary>
        [AstXNameBinding("ComponentTypeName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ComponentTypeName
        {
            get { return _componentTypeName; }
            // Assigning through SetValue passes this property's own counter, so each property
            // keeps a separate count.
            set { SetValue(ref _componentTypeName, value, "ComponentTypeName", ref _componentTypeNameSetCount); }
        }

        [AstXNameBinding("ContactInfo", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ContactInfo
        {
            get { return _contactInfo; }
            set { SetValue(ref _contactInfo, value, "ContactInfo", ref _contactInfoSetCount); }
        }

        [AstXNameBinding("UsesDispositions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UsesDispositions
        {
            get { return _usesDispositions; }
            set { SetValue(ref _usesDispositions, value, "UsesDispositions", ref _usesDispositionsSetCount); }
        }

        [AstXNameBinding("Version", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Version
        {
            get { return _version; }
            set { SetValue(ref _version, value, "Version", ref _versionSetCount); }
        }

        /// <summary>
        /// Item element names in these bindings differ from the wrapper names ParseChild checks:
        /// Connections wraps ComponentConnectionReference, and CustomProperties wraps
        /// DataflowProperty.
        /// </summary>
        [AstXNameBinding("ComponentConnectionReference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentConnectionReferenceNode> Connections
        {
            get { return _connections; }
        }

        [AstXNameBinding("DataflowProperty", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowPropertyNode> CustomProperties
        {
            get { return _customProperties; }
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentOutputPathNode> OutputPaths
        {
            get { return _outputPaths; }
        }

        /// <summary>
        /// Because this is declared with new, the string returned depends on the static type named
        /// at the call site.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCustomComponentSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This is the Biml element name for this node, distinct from the class name above.
            return "CustomComponentSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string converts to an XName without a namespace, so only unqualified attributes
            // match; a matched attribute returns without reaching the base.
            if (attribute.Name == "ComponentTypeName")
            {
                ParseAttributeValue<string>(attribute, "ComponentTypeName", value => ComponentTypeName = value);
                return;
            }

            if (attribute.Name == "ContactInfo")
            {
                ParseAttributeValue<string>(attribute, "ContactInfo", value => ContactInfo = value);
                return;
            }

            if (attribute.Name == "UsesDispositions")
            {
                // ParseAttributeValue learns the target type from its generic argument, and the
                // callback assigns through the setter.
                ParseAttributeValue<bool>(attribute, "UsesDispositions", value => UsesDispositions = value);
                return;
            }

            if (attribute.Name == "Version")
            {
                ParseAttributeValue<int>(attribute, "Version", value => Version = value);
                return;
            }

            // Unrecognised names, including a ComponentClassId attribute, go on to the base.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each wrapper element holds items of one name. The factory builds a child with this
            // node as parent for that name and returns null for any other name.
            if (IsElement(child, "Connections", context))
            {
                ParseCollection<AstComponentConnectionReferenceNode>(child, Connections, context, elementName => elementName == "ComponentConnectionReference" ? new AstComponentConnectionReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "CustomProperties", context))
            {
                ParseCollection<AstDataflowPropertyNode>(child, CustomProperties, context, elementName => elementName == "DataflowProperty" ? new AstDataflowPropertyNode(this) : null);
                return;
            }

            if (IsElement(child, "OutputPaths", context))
            {
                ParseCollection<AstComponentOutputPathNode>(child, OutputPaths, context, elementName => elementName == "OutputPath" ? new AstComponentOutputPathNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // These are written after the base's attributes, in the order the properties are
            // declared, and each call also passes the type's default value.
            EmitAttribute(builder, "ComponentTypeName", ComponentTypeName, null);
            EmitAttribute(builder, "ContactInfo", ContactInfo, null);
            EmitAttribute(builder, "UsesDispositions", UsesDispositions, default(bool));
            EmitAttribute(builder, "Version", Version, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit calls stay to the left of || so each one runs whatever the earlier results
            // were. For example, empty Connections and CustomProperties with one output path yield
            // false, false, true, so the result is true.
            hasChildren = EmitCollection(builder, indentCount, "Connections", Connections) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "CustomProperties", CustomProperties) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "OutputPaths", OutputPaths) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Empty collections count as no children; the check ends at the first non-empty one
            // and asks the base only when all three are empty.
            return Connections.Count > 0 || CustomProperties.Count > 0 || OutputPaths.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The base's list is extended in place with connections, then custom properties, then
            // output paths; a node with one of each adds three entries.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_connections != null)
            {
                foreach (AstComponentConnectionReferenceNode item in _connections)
                {
                    list.Add(item);
                }
            }
            if (_customProperties != null)
            {
                foreach (AstDataflowPropertyNode item in _customProperties)
                {
                    list.Add(item);
                }
            }
            if (_outputPaths != null)
            {
                foreach (AstComponentOutputPathNode item in _outputPaths)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Returns a bare node of this type with the given parent and the same XmlMapping
            // names; DuplicateInto fills in its content.
            return new AstCustomComponentSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so an unsuitable target is partly
            // written before ArgumentException is raised.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCustomComponentSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ComponentTypeName = ComponentTypeName;
            result.ContactInfo = ContactInfo;
            result.UsesDispositions = UsesDispositions;
            result.Version = Version;
            // All three collection copies share the one duplicateMapping dictionary passed in.
            DuplicateCollection(Connections, result.Connections, duplicateMapping);
            DuplicateCollection(CustomProperties, result.CustomProperties, duplicateMapping);
            DuplicateCollection(OutputPaths, result.OutputPaths, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Throws InvalidCastException for a non-matching item after the base merge. Scalars
            // are replaced outright, null and default values included, while collections go
            // through MergeCollection.
            var node = (AstCustomComponentSourceNode)frameworkItem;
            ComponentTypeName = node.ComponentTypeName;
            ContactInfo = node.ContactInfo;
            UsesDispositions = node.UsesDispositions;
            Version = node.Version;
            MergeCollection(Connections, node.Connections, unboundReferences, mergeBoundXObjects);
            MergeCollection(CustomProperties, node.CustomProperties, unboundReferences, mergeBoundXObjects);
            MergeCollection(OutputPaths, node.OutputPaths, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // This covers the four scalar attributes only; collections do not appear in this
            // method.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ComponentTypeName", ComponentTypeName);
            EmitAttributeXml(propertyName, "ContactInfo", ContactInfo);
            EmitAttributeXml(propertyName, "UsesDispositions", UsesDispositions);
            EmitAttributeXml(propertyName, "Version", Version);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The property name is matched case-sensitively. bool and int come back boxed,
            // collections come back as the live instances this node holds, and unknown names defer
            // to the base.
            switch (propertyName)
            {
                case "ComponentTypeName":
                    return ComponentTypeName;
                case "ContactInfo":
                    return ContactInfo;
                case "UsesDispositions":
                    return UsesDispositions;
                case "Version":
                    return Version;
                case "Connections":
                    return Connections;
                case "CustomProperties":
                    return CustomProperties;
                case "OutputPaths":
                    return OutputPaths;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The by-reference comma flag carries from the base output through every append, so
            // each append starts from the state the last one left.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ComponentTypeName", ComponentTypeName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ContactInfo", ContactInfo, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UsesDispositions", UsesDispositions, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Version", Version, default(int));
            // Collection appends also take the object-level flags, such as includeGuid and
            // includeEmptyCollections, which the scalar appends do not receive.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Connections", Connections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CustomProperties", CustomProperties);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "OutputPaths", OutputPaths);
        }

        public override bool StructureEquals(object value)
        {
            // A value that is null or of another type fails the cast, and the method returns false
            // without calling the base comparison.
            var node = value as AstCustomComponentSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Stops at the first mismatch; scalar values are compared by value through
            // object.Equals, and collections structurally.
            return Equals(ComponentTypeName, node.ComponentTypeName)
                && Equals(ContactInfo, node.ContactInfo)
                && Equals(UsesDispositions, node.UsesDispositions)
                && Equals(Version, node.Version)
                && CollectionStructureEquals(Connections, node.Connections)
                && CollectionStructureEquals(CustomProperties, node.CustomProperties)
                && CollectionStructureEquals(OutputPaths, node.OutputPaths);
        }
    }
}
