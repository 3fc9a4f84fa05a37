/*
 * Represents one Row of a static source: an ordered collection of ColumnValue nodes, each pairing
 * a table column reference with a string. In markup, the values sit under a ColumnValues wrapper,
 * and each child named ColumnValue becomes an AstTableStaticSourceColumnValueNode parented to this
 * row. The collection is created once in the constructor. It then flows through Biml emission,
 * child listing, duplication, merging, JSON output and structural comparison in the same way
 * AstTableStaticSourceNode handles its Rows. The row has no name or scalar properties of its own.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstTableStaticSourceRowNode : AstNode
    {
        /// <summary>
        /// Assigned only in the constructor, and ColumnValues has no setter, so the same collection
        /// object lasts for the node's lifetime.
        /// </summary>
        private VulcanCollection<AstTableStaticSourceColumnValueNode> _columnValues;

        public AstTableStaticSourceRowNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name "ColumnValues" is the key used in GetPropertyValue, EmitCollection and the
            // JSON output.
            _columnValues = CreateCollection<AstTableStaticSourceColumnValueNode>("ColumnValues");
        }

        /// <summary>
        /// Each element is written and read as a ColumnValue child, the name
        /// AstTableStaticSourceColumnValueNode reports from GetSchemaLocalName.
        /// </summary>
        [AstXNameBinding("ColumnValue", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableStaticSourceColumnValueNode> ColumnValues
        {
            get { return _columnValues; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableStaticSourceRowNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This is the element name that AstTableStaticSourceNode's parse factory matches when
            // it creates rows.
            return "Row";
        }

        /// <summary>
        /// Only the ColumnValues wrapper element is handled here. Any other child element goes to
        /// the base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ColumnValues", context))
            {
                // For each child, the factory returns a new column value parented to this row when
                // the element is named ColumnValue, and null for any other name.
                ParseCollection<AstTableStaticSourceColumnValueNode>(child, ColumnValues, context, elementName => elementName == "ColumnValue" ? new AstTableStaticSourceColumnValueNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection comes first in the || expression so the column values are always
            // written. If it came second, short-circuiting would skip it whenever the base had
            // already reported children.
            hasChildren = EmitCollection(builder, indentCount, "ColumnValues", ColumnValues) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A row with at least one column value reports children without asking the base.
            return ColumnValues.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Appends this row's column values, in collection order, after whatever the base lists.
        /// The nodes inside each value, such as the column reference, are not added here.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columnValues != null)
            {
                foreach (AstTableStaticSourceColumnValueNode item in _columnValues)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The new row starts with an empty ColumnValues collection created by its constructor.
            return new AstTableStaticSourceRowNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong-typed target receives the base
            // copy and then the ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTableStaticSourceRowNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Fills the husk's existing collection, passing along the shared mapping that
            // DuplicateInto on each column value uses to map its Column reference.
            DuplicateCollection(ColumnValues, result.ColumnValues, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException for a source of any other type. The
            // merge of the collection then uses the same unbound-reference set and flag as the
            // base.
            var node = (AstTableStaticSourceRowNode)frameworkItem;
            MergeCollection(ColumnValues, node.ColumnValues, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ColumnValues":
                    // Gives callers the live collection, so edits made through the returned object
                    // change this row.
                    return ColumnValues;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Column values are appended after the base properties, sharing the comma state
            // through the ref parameter.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ColumnValues", ColumnValues);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTableStaticSourceRowNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Reached only when the argument is a row and the base comparison holds. The column
            // values are compared with CollectionStructureEquals.
            return CollectionStructureEquals(ColumnValues, node.ColumnValues);
        }
    }
}
