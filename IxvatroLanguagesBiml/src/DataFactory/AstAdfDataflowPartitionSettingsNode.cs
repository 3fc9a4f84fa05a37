/*
 * Holds partition settings for a data-flow component: an integer partition count read from an
 * attribute, and a list of column nodes read from a Columns child element. The constructor creates
 * the column collection once and no setter replaces it, so parsing, duplication and merging all
 * fill that same collection in place. On output the settings are written back as an attribute plus
 * a Columns child block, and GetJson, GetPropertyValue and StructureEquals cover both the count
 * and the list. DefinedAstNodes adds the columns to the nodes that the base reports.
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataflowPartitionSettingsNode : AstNode
    {
        /// <summary>
        /// Starts at 0, which matches the default passed to the writers. The paired counter goes
        /// with it into SetValue.
        /// </summary>
        private int _partitionCount;
        private int _partitionCountSetCount;
        /// <summary>
        /// Created in the constructor and exposed without a setter, so the same instance is used
        /// for the node's whole life.
        /// </summary>
        private VulcanCollection<AstAdfDataflowColumnNode> _columns;

        public AstAdfDataflowPartitionSettingsNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Named "Columns", the same name that GetPropertyValue, EmitCollection and GetJson use
            // for this list.
            _columns = CreateCollection<AstAdfDataflowColumnNode>("Columns");
        }

        [AstXNameBinding("PartitionCount", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int PartitionCount
        {
            get { return _partitionCount; }
            set { SetValue(ref _partitionCount, value, "PartitionCount", ref _partitionCountSetCount); }
        }

        /// <summary>
        /// Binds to "Column" elements, while ParseChild looks for the enclosing "Columns" wrapper
        /// element.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfDataflowColumnNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowPartitionSettingsNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "PartitionSettings";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Compared as XName with no namespace. A matched attribute returns, so base parsing
            // does not see it.
            if (attribute.Name == "PartitionCount")
            {
                ParseAttributeValue<int>(attribute, "PartitionCount", value => PartitionCount = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only a child named Columns is claimed here; every other child goes on to the base.
            if (IsElement(child, "Columns", context))
            {
                // For each Column element the factory makes a column parented to this node, and it
                // returns null for any other element name.
                ParseCollection<AstAdfDataflowColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstAdfDataflowColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "PartitionCount", PartitionCount, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written first, then the column block.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits to the left of the ||, so it always runs; with hasChildren
            // first, a true result from the base would skip writing the columns. For example, if
            // the base returns true and the column list is empty, the result is still true.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true as soon as one column exists, without asking the base; otherwise the
            // base decides.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base list and appends each column in collection order.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstAdfDataflowColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node that carries only the XML mapping. Its Columns collection is
            // new and empty until DuplicateInto fills it.
            return new AstAdfDataflowPartitionSettingsNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first, then the type check, which raises ArgumentException for a
            // target of another type.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowPartitionSettingsNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.PartitionCount = PartitionCount;
            // Column copies go into the target's own collection, and duplicateMapping is handed on
            // with them.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so an unrelated type throws InvalidCastException after the
            // base merge. The count is overwritten, while the columns go through MergeCollection
            // with the same unbound-reference and XObject options.
            var node = (AstAdfDataflowPartitionSettingsNode)frameworkItem;
            PartitionCount = node.PartitionCount;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only PartitionCount is emitted as an attribute here; Columns has no counterpart in
            // this method.
            EmitAttributeXml(propertyName, "PartitionCount", PartitionCount);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // For "Columns" this returns the live collection object itself. Unknown names go to
            // the base.
            switch (propertyName)
            {
                case "PartitionCount":
                    return PartitionCount;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PartitionCount", PartitionCount, default(int));
            // The column list receives every include flag, including includeEmptyCollections,
            // which the scalar value above does not receive.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataflowPartitionSettingsNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The count is compared with object.Equals and the columns with
            // CollectionStructureEquals. Both must match, and only after the type and base checks
            // have passed.
            return Equals(PartitionCount, node.PartitionCount)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
