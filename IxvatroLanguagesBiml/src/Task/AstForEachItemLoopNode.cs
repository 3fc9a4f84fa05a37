/*
 * Represents a for-each loop whose items are given inline as a collection of row nodes, read from
 * a Rows child element that holds ForEachItemLoopRow elements. The constructor creates that
 * collection. Parsing, Biml output, duplication, merging, JSON output and structural comparison
 * all work on it after running the base-class step. Row nodes are created with this loop as their
 * parent, and DefinedAstNodes adds them to the list of nodes the base class reports.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstForEachItemLoopNode : AstForEachLoopNode
    {
        /// <summary>
        /// Created once in the constructor and exposed through the getter-only Rows property, so
        /// callers change its contents rather than replacing it.
        /// </summary>
        private VulcanCollection<AstForEachItemLoopRowNode> _rows;

        public AstForEachItemLoopNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Because the collection is created here, every instance starts with an empty Rows
            // collection ready for parsing or DuplicateCollection, including one made by
            // DuplicateHusk.
            _rows = CreateCollection<AstForEachItemLoopRowNode>("Rows");
        }

        /// <summary>
        /// The binding names the item element ForEachItemLoopRow as a child definition, not the
        /// Rows wrapper element that ParseChild checks for.
        /// </summary>
        [AstXNameBinding("ForEachItemLoopRow", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstForEachItemLoopRowNode> Rows
        {
            get { return _rows; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachItemLoopNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ForEachItemLoop";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only a child named Rows is handled here. Other children go to the base class.
            if (IsElement(child, "Rows", context))
            {
                // The factory returns a new row node parented to this loop for ForEachItemLoopRow
                // elements, and null for any other element name.
                ParseCollection<AstForEachItemLoopRowNode>(child, Rows, context, elementName => elementName == "ForEachItemLoopRow" ? new AstForEachItemLoopRowNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it always runs; with hasChildren on the
            // left, a true result from the base would skip writing the rows. The result is true if
            // either the base or the rows wrote children.
            hasChildren = EmitCollection(builder, indentCount, "Rows", Rows) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-empty Rows collection answers true without asking the base class.
            return Rows.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Rows are appended after whatever the base list already holds, in collection order.
            // For example, a base list of two nodes plus three rows yields five entries, with the
            // rows last.
            if (_rows != null)
            {
                foreach (AstForEachItemLoopRowNode item in _rows)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstForEachItemLoopNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstForEachItemLoopNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The target's Rows already exists from its constructor, and DuplicateCollection fills
            // it from this node's rows using the duplicate map.
            DuplicateCollection(Rows, result.Rows, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The cast throws InvalidCastException for an item of another type, after
            // base.MergeFrom has run.
            var node = (AstForEachItemLoopNode)frameworkItem;
            // Rows are merged through MergeCollection with the given unbound references and flag,
            // not assigned, since the Rows property has no setter.
            MergeCollection(Rows, node.Rows, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Rows":
                    return Rows;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeEmptyCollections is passed on, so the helper decides whether an empty Rows
            // collection appears in the JSON.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Rows", Rows);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstForEachItemLoopNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Rows are compared with CollectionStructureEquals only after the type and base checks
            // pass.
            return CollectionStructureEquals(Rows, node.Rows);
        }
    }
}
