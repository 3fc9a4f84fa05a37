/*
 * Models a dimension hierarchy: a named node with a boolean IsNaturalHierarchy flag and an ordered
 * collection of level nodes. Parsing reads the flag from an XML attribute and builds levels from
 * Level elements inside a Levels wrapper, creating each one with this hierarchy as parent. Markup
 * output writes the flag and then the levels, after the base content. Copying, merging, JSON,
 * property lookup and structural comparison each call the base class first and then handle these
 * two members, duplicating or merging levels as a collection.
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

namespace Ixvatro.Languages.Biml.Dimension
{
    public partial class AstDimensionHierarchyNode : AstNamedNode
    {
        /// <summary>
        /// Backing field for IsNaturalHierarchy; it is false until set, which is also the default
        /// handed to markup and JSON output.
        /// </summary>
        private bool _isNaturalHierarchy;
        /// <summary>
        /// Passed by ref to SetValue together with the flag; this class never reads it.
        /// </summary>
        private int _isNaturalHierarchySetCount;
        /// <summary>
        /// Created once in the constructor and never reassigned in this class. Levels has no
        /// setter, so callers change the collection's contents, not the collection.
        /// </summary>
        private VulcanCollection<AstDimensionHierarchyLevelNode> _levels;

        public AstDimensionHierarchyNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name Levels given here is the same string used in ParseChild, EmitCollection,
            // GetPropertyValue and the JSON output.
            _levels = CreateCollection<AstDimensionHierarchyLevelNode>("Levels");
        }

        [AstXNameBinding("IsNaturalHierarchy", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsNaturalHierarchy
        {
            get { return _isNaturalHierarchy; }
            set { SetValue(ref _isNaturalHierarchy, value, "IsNaturalHierarchy", ref _isNaturalHierarchySetCount); }
        }

        [AstXNameBinding("Level", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDimensionHierarchyLevelNode> Levels
        {
            get { return _levels; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDimensionHierarchyNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Hierarchy";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "IsNaturalHierarchy")
            {
                // The lambda assigns through the property setter, so SetValue and its counter run
                // just as they do for an assignment made in code.
                ParseAttributeValue<bool>(attribute, "IsNaturalHierarchy", value => IsNaturalHierarchy = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Levels", context))
            {
                // Only child elements named Level yield a new level parented to this hierarchy.
                // For any other name the factory returns null, and what happens next is left to
                // ParseCollection.
                ParseCollection<AstDimensionHierarchyLevelNode>(child, Levels, context, elementName => elementName == "Level" ? new AstDimensionHierarchyLevelNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // False is passed as the default, giving the helper the value to compare
            // IsNaturalHierarchy against.
            EmitAttribute(builder, "IsNaturalHierarchy", IsNaturalHierarchy, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits before || so it always runs; with hasChildren first, a true
            // result from the base would short-circuit and the levels would never be written.
            hasChildren = EmitCollection(builder, indentCount, "Levels", Levels) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Matches GetBimlChildFragment: any level counts as child content, and only an empty
            // collection leaves the answer to the base.
            return Levels.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Levels are added after whatever the base lists, in collection order; the null check
            // guards a field the constructor always assigns.
            if (_levels != null)
            {
                foreach (AstDimensionHierarchyLevelNode item in _levels)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty hierarchy with the same XmlMapping names; DuplicateInto fills in
            // the flag and the levels.
            return new AstDimensionHierarchyNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target reaches the base before
            // the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDimensionHierarchyNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.IsNaturalHierarchy = IsNaturalHierarchy;
            // Levels are duplicated into the target's own collection, using the same
            // duplicateMapping this method received.
            DuplicateCollection(Levels, result.Levels, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException. The flag is
            // overwritten, while the levels go through MergeCollection together with the unbound
            // references.
            var node = (AstDimensionHierarchyNode)frameworkItem;
            IsNaturalHierarchy = node.IsNaturalHierarchy;
            MergeCollection(Levels, node.Levels, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The helper is given the requested property name to match against IsNaturalHierarchy.
            EmitAttributeXml(propertyName, "IsNaturalHierarchy", IsNaturalHierarchy);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "IsNaturalHierarchy":
                    // The bool comes back boxed as object. Levels returns the live collection
                    // instance.
                    return IsNaturalHierarchy;
                case "Levels":
                    return Levels;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsNaturalHierarchy", IsNaturalHierarchy, default(bool));
            // The flag is written before the levels, and both come after the base members.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Levels", Levels);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDimensionHierarchyNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Unlike the static StructureEquals, this also compares the flag, and it compares
            // levels with CollectionStructureEquals rather than by attribute identity.
            return Equals(IsNaturalHierarchy, node.IsNaturalHierarchy)
                && CollectionStructureEquals(Levels, node.Levels);
        }
    }
}
