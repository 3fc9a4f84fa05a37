/*
 * Models a table index as a named node with five scalar options kept as attributes and two owned
 * child collections: the key Columns and the included Includes leaves. Parsing maps each known
 * attribute to a typed setter and maps the Columns and Includes wrapper elements to new collection
 * entries. The Biml text, XML property and JSON outputs write the same options and collections
 * after the base class content. DuplicateHusk followed by DuplicateInto, and MergeFrom, copy the
 * options and pass both collections to framework helpers. StructureEquals compares the base, every
 * option and both collections.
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
    public partial class AstTableIndexNode : AstNamedNode
    {
        /// <summary>
        /// Each option field has a matching set counter that its setter passes by ref to SetValue;
        /// nothing else in this class reads the counters.
        /// </summary>
        private bool _clustered;
        private int _clusteredSetCount;
        private bool _unique;
        private int _uniqueSetCount;
        private bool _ignoreDupKey;
        private int _ignoreDupKeySetCount;
        private int _fillFactor;
        private int _fillFactorSetCount;
        private string _filterPredicate;
        private int _filterPredicateSetCount;
        /// <summary>
        /// Both collections are created once in the constructor, and their properties have no
        /// setters, so callers change their contents and cannot replace them.
        /// </summary>
        private VulcanCollection<AstTableIndexColumnNode> _columns;
        private VulcanCollection<AstTableIndexLeafNode> _includes;

        public AstTableIndexNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // These collection names match the "Columns" and "Includes" strings used by
            // ParseChild, the output methods and GetPropertyValue.
            _columns = CreateCollection<AstTableIndexColumnNode>("Columns");
            _includes = CreateCollection<AstTableIndexLeafNode>("Includes");
        }

        [AstXNameBinding("Clustered", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool Clustered
        {
            get { return _clustered; }
            set { SetValue(ref _clustered, value, "Clustered", ref _clusteredSetCount); }
        }

        [AstXNameBinding("Unique", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool Unique
        {
            get { return _unique; }
            set { SetValue(ref _unique, value, "Unique", ref _uniqueSetCount); }
        }

        [AstXNameBinding("IgnoreDupKey", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IgnoreDupKey
        {
            get { return _ignoreDupKey; }
            set { SetValue(ref _ignoreDupKey, value, "IgnoreDupKey", ref _ignoreDupKeySetCount); }
        }

        [AstXNameBinding("FillFactor", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int FillFactor
        {
            get { return _fillFactor; }
            set { SetValue(ref _fillFactor, value, "FillFactor", ref _fillFactorSetCount); }
        }

        [AstXNameBinding("FilterPredicate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FilterPredicate
        {
            get { return _filterPredicate; }
            set { SetValue(ref _filterPredicate, value, "FilterPredicate", ref _filterPredicateSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableIndexColumnNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("Include", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableIndexLeafNode> Includes
        {
            get { return _includes; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableIndexNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Index";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute is converted to its property's type and assigned through
            // the setter, then returns early so the base never sees it. Unknown names fall through
            // to base.ParseAttribute.
            if (attribute.Name == "Clustered")
            {
                ParseAttributeValue<bool>(attribute, "Clustered", value => Clustered = value);
                return;
            }

            if (attribute.Name == "Unique")
            {
                ParseAttributeValue<bool>(attribute, "Unique", value => Unique = value);
                return;
            }

            if (attribute.Name == "IgnoreDupKey")
            {
                ParseAttributeValue<bool>(attribute, "IgnoreDupKey", value => IgnoreDupKey = value);
                return;
            }

            if (attribute.Name == "FillFactor")
            {
                ParseAttributeValue<int>(attribute, "FillFactor", value => FillFactor = value);
                return;
            }

            if (attribute.Name == "FilterPredicate")
            {
                ParseAttributeValue<string>(attribute, "FilterPredicate", value => FilterPredicate = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Children arrive wrapped in a Columns or Includes element. The factory builds an
            // AstTableIndexColumnNode for each Column element and returns null for any other name,
            // leaving that case to ParseCollection.
            if (IsElement(child, "Columns", context))
            {
                ParseCollection<AstTableIndexColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstTableIndexColumnNode(this) : null);
                return;
            }

            if (IsElement(child, "Includes", context))
            {
                // Each new leaf gets this index as its parent. The leaf's own ColumnName is
                // resolved later through its BindReference, not here.
                ParseCollection<AstTableIndexLeafNode>(child, Includes, context, elementName => elementName == "Include" ? new AstTableIndexLeafNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each value is passed together with its type's default: false, 0 or null.
            EmitAttribute(builder, "Clustered", Clustered, default(bool));
            EmitAttribute(builder, "Unique", Unique, default(bool));
            EmitAttribute(builder, "IgnoreDupKey", IgnoreDupKey, default(bool));
            EmitAttribute(builder, "FillFactor", FillFactor, default(int));
            EmitAttribute(builder, "FilterPredicate", FilterPredicate, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is the left operand of ||, so it runs even when hasChildren is
            // already true. With the operands swapped, Columns would be skipped whenever the base
            // had emitted children.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            // The same ordering applies here: Includes is always emitted, and the result is true
            // if the base, Columns or Includes produced output.
            hasChildren = EmitCollection(builder, indentCount, "Includes", Includes) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // The counts are checked first, so the base is consulted only when both collections
            // are empty.
            return Columns.Count > 0 || Includes.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Children are appended after the base's nodes, Columns first and then Includes. For
            // example, two columns and one include add three entries in that order.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // These null guards run even though the constructor always assigns both fields.
            if (_columns != null)
            {
                foreach (AstTableIndexColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_includes != null)
            {
                foreach (AstTableIndexLeafNode item in _includes)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are copied here; DuplicateInto fills in the options and
            // collections.
            return new AstTableIndexNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of another type gives null here and becomes an ArgumentException, thrown
            // after base.DuplicateInto has already run on it.
            var result = targetItem as AstTableIndexNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The options are assigned through the setters, so each of the target's set counters
            // is passed to SetValue as in any assignment.
            result.Clustered = Clustered;
            result.Unique = Unique;
            result.IgnoreDupKey = IgnoreDupKey;
            result.FillFactor = FillFactor;
            result.FilterPredicate = FilterPredicate;
            // Both collections use the same duplicateMapping that
            // AstTableIndexLeafNode.DuplicateInto passes to DuplicateReference for a leaf's
            // Column.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            DuplicateCollection(Includes, result.Includes, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: a source of another type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstTableIndexNode)frameworkItem;
            // The source's options always overwrite this node's, even when they hold defaults such
            // as false or 0.
            Clustered = node.Clustered;
            Unique = node.Unique;
            IgnoreDupKey = node.IgnoreDupKey;
            FillFactor = node.FillFactor;
            FilterPredicate = node.FilterPredicate;
            // The collections are merged through MergeCollection with unboundReferences and
            // mergeBoundXObjects instead of being assigned.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            MergeCollection(Includes, node.Includes, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each option is offered to its helper with the requested propertyName; the
            // collections are not passed to these calls.
            EmitAttributeXml(propertyName, "Clustered", Clustered);
            EmitAttributeXml(propertyName, "Unique", Unique);
            EmitAttributeXml(propertyName, "IgnoreDupKey", IgnoreDupKey);
            EmitAttributeXml(propertyName, "FillFactor", FillFactor);
            EmitAttributeXml(propertyName, "FilterPredicate", FilterPredicate);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The case labels match the property names; Columns and Includes return the live
            // collection objects themselves.
            switch (propertyName)
            {
                case "Clustered":
                    return Clustered;
                case "Unique":
                    return Unique;
                case "IgnoreDupKey":
                    return IgnoreDupKey;
                case "FillFactor":
                    return FillFactor;
                case "FilterPredicate":
                    return FilterPredicate;
                case "Columns":
                    return Columns;
                case "Includes":
                    return Includes;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The defaults match those in GetBimlAttributeFragment. includeDefaultValues and
            // includeNullValues are passed with each value.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Clustered", Clustered, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Unique", Unique, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IgnoreDupKey", IgnoreDupKey, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FillFactor", FillFactor, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FilterPredicate", FilterPredicate, null);
            // The collections are appended after the five options, and includeLeadingComma is
            // carried by ref from each call to the next.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Includes", Includes);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or one of another type gives null here and returns false before the
            // base comparison runs.
            var node = value as AstTableIndexNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // object.Equals compares the boxed bool and int values by value. For FilterPredicate,
            // two nulls are equal, and two strings are compared by content. The && chain stops at
            // the first mismatch, so the collections are compared only when every option matches.
            return Equals(Clustered, node.Clustered)
                && Equals(Unique, node.Unique)
                && Equals(IgnoreDupKey, node.IgnoreDupKey)
                && Equals(FillFactor, node.FillFactor)
                && Equals(FilterPredicate, node.FilterPredicate)
                && CollectionStructureEquals(Columns, node.Columns)
                && CollectionStructureEquals(Includes, node.Includes);
        }
    }
}
