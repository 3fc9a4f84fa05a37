/*
 * Models a cube that has an optional DatabaseName attribute and five child collections:
 * dimensions, measure groups, actions, MDX scripts and perspectives. The constructor creates all
 * five collections. Parsing sends each attribute, and each plural wrapper element, to its own
 * property, where a small factory builds an item for each recognised child element name. The Biml
 * emitter, DefinedAstNodes, DuplicateInto, MergeFrom, GetJson and StructureEquals all walk the
 * five collections in the same fixed order. DuplicateHusk creates an empty cube, and DuplicateInto
 * then copies the database name and the collection contents into it.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Cube
{
    public partial class AstCubeNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for DatabaseName, written through SetValue in the setter and through
        /// ParseAttributeValue during parsing.
        /// </summary>
        private string _databaseName;
        /// <summary>
        /// Passed by ref to SetValue on every assignment to DatabaseName; the base class maintains
        /// it.
        /// </summary>
        private int _databaseNameSetCount;
        /// <summary>
        /// The five collection fields are created once in the constructor and are never reassigned
        /// in this class, so the getters always return those same instances.
        /// </summary>
        private VulcanCollection<AstCubeDimensionNode> _cubeDimensions;
        private VulcanCollection<AstCubeMeasureGroupNode> _cubeMeasureGroups;
        private VulcanCollection<AstActionNode> _actions;
        private VulcanCollection<AstCubeMdxScriptNode> _mdxScripts;
        private VulcanCollection<AstCubePerspectiveNode> _perspectives;

        public AstCubeNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each name given to CreateCollection matches the property name that GetPropertyValue
            // and the emitters use for that collection.
            _cubeDimensions = CreateCollection<AstCubeDimensionNode>("CubeDimensions");
            _cubeMeasureGroups = CreateCollection<AstCubeMeasureGroupNode>("CubeMeasureGroups");
            _actions = CreateCollection<AstActionNode>("Actions");
            _mdxScripts = CreateCollection<AstCubeMdxScriptNode>("MdxScripts");
            _perspectives = CreateCollection<AstCubePerspectiveNode>("Perspectives");
        }

        [AstXNameBinding("DatabaseName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DatabaseName
        {
            get { return _databaseName; }
            set { SetValue(ref _databaseName, value, "DatabaseName", ref _databaseNameSetCount); }
        }

        [AstXNameBinding("CubeDimension", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeDimensionNode> CubeDimensions
        {
            get { return _cubeDimensions; }
        }

        [AstXNameBinding("MeasureGroup", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeMeasureGroupNode> CubeMeasureGroups
        {
            get { return _cubeMeasureGroups; }
        }

        /// <summary>
        /// Two element names bind to the same collection, each with its own subtype;
        /// CreateAstActionNodeItem makes the same choice when parsing.
        /// </summary>
        [AstXNameBinding("Action", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstActionNode))]
        [AstXNameBinding("DrillThroughAction", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDrillThroughActionNode))]
        public VulcanCollection<AstActionNode> Actions
        {
            get { return _actions; }
        }

        [AstXNameBinding("MdxScript", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeMdxScriptNode> MdxScripts
        {
            get { return _mdxScripts; }
        }

        [AstXNameBinding("Perspective", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveNode> Perspectives
        {
            get { return _perspectives; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Cube";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DatabaseName")
            {
                // The helper converts the attribute text to a string and passes it to the lambda,
                // so the value is stored through the setter.
                ParseAttributeValue<string>(attribute, "DatabaseName", value => DatabaseName = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The checks match the plural wrapper elements; the singular item names inside each
            // wrapper are checked by the factory given to ParseCollection.
            if (IsElement(child, "CubeDimensions", context))
            {
                // The factory gives each new item this cube as its parent and returns null for any
                // other element name; ParseCollection handles that null.
                ParseCollection<AstCubeDimensionNode>(child, CubeDimensions, context, elementName => elementName == "CubeDimension" ? new AstCubeDimensionNode(this) : null);
                return;
            }

            if (IsElement(child, "CubeMeasureGroups", context))
            {
                ParseCollection<AstCubeMeasureGroupNode>(child, CubeMeasureGroups, context, elementName => elementName == "MeasureGroup" ? new AstCubeMeasureGroupNode(this) : null);
                return;
            }

            if (IsElement(child, "Actions", context))
            {
                // Actions uses a named factory instead of a lambda because two element names map
                // to two different node types.
                ParseCollection<AstActionNode>(child, Actions, context, CreateAstActionNodeItem);
                return;
            }

            if (IsElement(child, "MdxScripts", context))
            {
                ParseCollection<AstCubeMdxScriptNode>(child, MdxScripts, context, elementName => elementName == "MdxScript" ? new AstCubeMdxScriptNode(this) : null);
                return;
            }

            if (IsElement(child, "Perspectives", context))
            {
                ParseCollection<AstCubePerspectiveNode>(child, Perspectives, context, elementName => elementName == "Perspective" ? new AstCubePerspectiveNode(this) : null);
                return;
            }

            // A child that matches none of the five wrappers goes to the base parser.
            base.ParseChild(child, context);
        }

        private AstActionNode CreateAstActionNodeItem(string elementName)
        {
            // For example, "DrillThroughAction" yields an AstDrillThroughActionNode that is stored
            // in Actions under the base type AstActionNode, while an unknown name yields null.
            switch (elementName)
            {
                case "Action":
                    return new AstActionNode(this);
                case "DrillThroughAction":
                    return new AstDrillThroughActionNode(this);
                default:
                    return null;
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The fourth argument is null for DatabaseName, the same value GetJson passes when it
            // writes this property.
            EmitAttribute(builder, "DatabaseName", DatabaseName, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is placed before the || so it always runs: once hasChildren is true,
            // the reverse order would short-circuit and skip writing the remaining collections.
            // For example, base true and CubeDimensions empty still leaves hasChildren true, and
            // every later collection is still emitted.
            hasChildren = EmitCollection(builder, indentCount, "CubeDimensions", CubeDimensions) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "CubeMeasureGroups", CubeMeasureGroups) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Actions", Actions) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "MdxScripts", MdxScripts) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Perspectives", Perspectives) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // This only counts items and writes nothing, so short-circuiting is harmless here; the
            // base check runs only if all five collections are empty.
            return CubeDimensions.Count > 0 || CubeMeasureGroups.Count > 0 || Actions.Count > 0 || MdxScripts.Count > 0 || Perspectives.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base list and appends the direct items of each collection, but not
            // the nodes nested inside those items.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // A collection is skipped if its field is null; otherwise its items are added in
            // collection order.
            if (_cubeDimensions != null)
            {
                foreach (AstCubeDimensionNode item in _cubeDimensions)
                {
                    list.Add(item);
                }
            }
            if (_cubeMeasureGroups != null)
            {
                foreach (AstCubeMeasureGroupNode item in _cubeMeasureGroups)
                {
                    list.Add(item);
                }
            }
            if (_actions != null)
            {
                foreach (AstActionNode item in _actions)
                {
                    list.Add(item);
                }
            }
            if (_mdxScripts != null)
            {
                foreach (AstCubeMdxScriptNode item in _mdxScripts)
                {
                    list.Add(item);
                }
            }
            if (_perspectives != null)
            {
                foreach (AstCubePerspectiveNode item in _perspectives)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are copied here; DuplicateInto adds DatabaseName and the
            // collection contents.
            return new AstCubeNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // As in the other nodes, the base copy runs before the type check, so a target of the
            // wrong type is partly written before the exception.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DatabaseName is copied as a string value, and each collection is duplicated into the
            // target's existing collection instance using the shared mapping.
            result.DatabaseName = DatabaseName;
            DuplicateCollection(CubeDimensions, result.CubeDimensions, duplicateMapping);
            DuplicateCollection(CubeMeasureGroups, result.CubeMeasureGroups, duplicateMapping);
            DuplicateCollection(Actions, result.Actions, duplicateMapping);
            DuplicateCollection(MdxScripts, result.MdxScripts, duplicateMapping);
            DuplicateCollection(Perspectives, result.Perspectives, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast: a source of another type throws InvalidCastException after
            // base.MergeFrom has run.
            var node = (AstCubeNode)frameworkItem;
            // The source's DatabaseName overwrites this one even when the source value is null.
            DatabaseName = node.DatabaseName;
            // Each collection is merged from the matching collection of the source, with
            // unboundReferences passed so the helper can record references that still need
            // binding.
            MergeCollection(CubeDimensions, node.CubeDimensions, unboundReferences, mergeBoundXObjects);
            MergeCollection(CubeMeasureGroups, node.CubeMeasureGroups, unboundReferences, mergeBoundXObjects);
            MergeCollection(Actions, node.Actions, unboundReferences, mergeBoundXObjects);
            MergeCollection(MdxScripts, node.MdxScripts, unboundReferences, mergeBoundXObjects);
            MergeCollection(Perspectives, node.Perspectives, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only DatabaseName is handled in this override; the collections are not written here.
            EmitAttributeXml(propertyName, "DatabaseName", DatabaseName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The names are the property names also used for CreateCollection; any other name is
            // left to the base.
            switch (propertyName)
            {
                case "DatabaseName":
                    return DatabaseName;
                case "CubeDimensions":
                    return CubeDimensions;
                case "CubeMeasureGroups":
                    return CubeMeasureGroups;
                case "Actions":
                    return Actions;
                case "MdxScripts":
                    return MdxScripts;
                case "Perspectives":
                    return Perspectives;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Scalar values are appended before the collections, which follow in the same order
            // the Biml emitter uses; includeEmptyCollections is passed so the helper can decide
            // whether to write empty collections.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DatabaseName", DatabaseName, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CubeDimensions", CubeDimensions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CubeMeasureGroups", CubeMeasureGroups);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Actions", Actions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "MdxScripts", MdxScripts);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Perspectives", Perspectives);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCubeNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static Equals treats two null names as equal; the collection comparisons then
            // run in order and stop at the first mismatch.
            return Equals(DatabaseName, node.DatabaseName)
                && CollectionStructureEquals(CubeDimensions, node.CubeDimensions)
                && CollectionStructureEquals(CubeMeasureGroups, node.CubeMeasureGroups)
                && CollectionStructureEquals(Actions, node.Actions)
                && CollectionStructureEquals(MdxScripts, node.MdxScripts)
                && CollectionStructureEquals(Perspectives, node.Perspectives);
        }
    }
}
