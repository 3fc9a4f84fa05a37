/*
 * Defines a dimension attribute: its usage, a name column reference, an order-by attribute
 * reference, a sort order, child key columns and a hierarchy flag. Scalar values are parsed
 * straight into their setters, while the two references are first recorded as unbound names in
 * ParseAttribute and later resolved in BindReference. Every property then takes the same path
 * through Biml and XML emitting, JSON output, duplication, merging, lookup by name and structural
 * comparison. The defaults Regular, Key and true appear three times each: in the field
 * initializers, in GetBimlAttributeFragment and in GetJson.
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
    public partial class AstAttributeNode : AstNamedNode
    {
        /// <summary>
        /// Default Regular must match the default passed to EmitAttribute and AppendJsonValue for
        /// AttributeUsage; if they differ, a value left unset would be written out as though it
        /// were set.
        /// </summary>
        private SsasAttributeUsage _attributeUsage = SsasAttributeUsage.Regular;
        /// <summary>
        /// Each property has its own counter field, which is passed by reference to SetValue or
        /// SetReference together with that property's name.
        /// </summary>
        private int _attributeUsageSetCount;
        private AstTableColumnBaseNode _nameColumn;
        private int _nameColumnSetCount;
        private AstAttributeNode _orderByAttribute;
        private int _orderByAttributeSetCount;
        private SsasOrderBy _orderBy = SsasOrderBy.Key;
        private int _orderBySetCount;
        /// <summary>
        /// Assigned only in the constructor and exposed without a setter, so callers change the
        /// items of this one collection and never replace it.
        /// </summary>
        private VulcanCollection<AstAttributeKeyColumnNode> _keyColumns;
        private bool _attributeHierarchyEnabled = true;
        private int _attributeHierarchyEnabledSetCount;

        public AstAttributeNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created under the name "KeyColumns", the same name GetPropertyValue and
            // EmitCollection use for this collection.
            _keyColumns = CreateCollection<AstAttributeKeyColumnNode>("KeyColumns");
        }

        [AstXNameBinding("AttributeUsage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsasAttributeUsage AttributeUsage
        {
            get { return _attributeUsage; }
            set { SetValue(ref _attributeUsage, value, "AttributeUsage", ref _attributeUsageSetCount); }
        }

        [AstXNameBinding("NameColumnName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstTableColumnBaseNode NameColumn
        {
            get { return _nameColumn; }
            // The reference goes through SetReference with its counter, and only then does the
            // change hook run, so the hook sees the new value.
            set
            {
                SetReference(ref _nameColumn, value, "NameColumn", ref _nameColumnSetCount);
                OnNameColumnChanged();
            }
        }

        /// <summary>
        /// Declared without a body; C# removes calls to it unless another part of the class
        /// implements it.
        /// </summary>
        partial void OnNameColumnChanged();

        [AstXNameBinding("OrderByAttributeName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstAttributeNode OrderByAttribute
        {
            get { return _orderByAttribute; }
            set
            {
                SetReference(ref _orderByAttribute, value, "OrderByAttribute", ref _orderByAttributeSetCount);
                OnOrderByAttributeChanged();
            }
        }

        partial void OnOrderByAttributeChanged();

        [AstXNameBinding("OrderBy", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsasOrderBy OrderBy
        {
            get { return _orderBy; }
            set { SetValue(ref _orderBy, value, "OrderBy", ref _orderBySetCount); }
        }

        /// <summary>
        /// Items are parsed from "KeyColumn" elements inside a "KeyColumns" wrapper element, as
        /// ParseChild shows.
        /// </summary>
        [AstXNameBinding("KeyColumn", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAttributeKeyColumnNode> KeyColumns
        {
            get { return _keyColumns; }
        }

        [AstXNameBinding("AttributeHierarchyEnabled", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AttributeHierarchyEnabled
        {
            get { return _attributeHierarchyEnabled; }
            set { SetValue(ref _attributeHierarchyEnabled, value, "AttributeHierarchyEnabled", ref _attributeHierarchyEnabledSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base member of the same name, so which value a caller gets
        /// depends on the static type it names.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAttributeNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Attribute";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute returns at once; only unrecognised names reach
            // base.ParseAttribute at the end.
            if (attribute.Name == "AttributeUsage")
            {
                // The text is parsed into the enum and assigned through the setter, so the counter
                // for AttributeUsage is updated just as it would be for code that sets the
                // property.
                ParseAttributeValue<SsasAttributeUsage>(attribute, "AttributeUsage", value => AttributeUsage = value);
                return;
            }

            if (attribute.Name == "NameColumnName")
            {
                // The column name is not resolved here; it is stored as an unbound reference keyed
                // "NameColumn", the key BindReference checks for, so the two strings must stay
                // equal.
                AddUnboundReference("NameColumn", attribute, context);
                return;
            }

            if (attribute.Name == "OrderByAttributeName")
            {
                AddUnboundReference("OrderByAttribute", attribute, context);
                return;
            }

            if (attribute.Name == "OrderBy")
            {
                ParseAttributeValue<SsasOrderBy>(attribute, "OrderBy", value => OrderBy = value);
                return;
            }

            if (attribute.Name == "AttributeHierarchyEnabled")
            {
                ParseAttributeValue<bool>(attribute, "AttributeHierarchyEnabled", value => AttributeHierarchyEnabled = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only the "KeyColumns" wrapper is handled here; within it the factory creates a key
            // column for each "KeyColumn" element and returns null for any other element name.
            if (IsElement(child, "KeyColumns", context))
            {
                ParseCollection<AstAttributeKeyColumnNode>(child, KeyColumns, context, elementName => elementName == "KeyColumn" ? new AstAttributeKeyColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "NameColumn")
            {
                // If the lookup finds nothing, control falls through past the next check to
                // base.BindReference instead of returning false; for example, a NameColumnName
                // that names no column is handed on to the base class.
                AstTableColumnBaseNode referenceValue = LookupReference<AstTableColumnBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    NameColumn = referenceValue;
                    return true;
                }
            }

            if (propertyName == "OrderByAttribute")
            {
                AstAttributeNode referenceValue = LookupReference<AstAttributeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    OrderByAttribute = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // The checks are independent and base.ForceNull always runs afterwards, so the base
            // class also sees every property name, including these two.
            if (propertyName == "NameColumn")
            {
                NameColumn = null;
            }

            if (propertyName == "OrderByAttribute")
            {
                OrderByAttribute = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so this node's attributes follow them in the
            // output.
            base.GetBimlAttributeFragment(builder);
            // The last argument is the default value, which must match the field initializer for
            // this property.
            EmitAttribute(builder, "AttributeUsage", AttributeUsage, SsasAttributeUsage.Regular);
            EmitReferenceAttribute(builder, "NameColumnName", NameColumn);
            EmitReferenceAttribute(builder, "OrderByAttributeName", OrderByAttribute);
            EmitAttribute(builder, "OrderBy", OrderBy, SsasOrderBy.Key);
            EmitAttribute(builder, "AttributeHierarchyEnabled", AttributeHierarchyEnabled, true);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is placed before || so that it always runs; if the operands were
            // swapped, key columns would be skipped whenever the base had already written
            // children.
            hasChildren = EmitCollection(builder, indentCount, "KeyColumns", KeyColumns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // This short-circuits: when there are key columns the base is not asked, and otherwise
            // the result is whatever the base returns.
            return KeyColumns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The key columns are added after the base list, in collection order, and each is
            // added as it is rather than as a copy.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_keyColumns != null)
            {
                foreach (AstAttributeKeyColumnNode item in _keyColumns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only an empty node carrying the same XML mapping is created here; DuplicateInto
            // fills in its values afterwards.
            return new AstAttributeNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAttributeNode;
            if (result == null)
            {
                // A target of any other type is rejected after base.DuplicateInto has already run
                // on it.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.AttributeUsage = AttributeUsage;
            // References are passed through duplicateMapping, so a duplicated tree can point at
            // its own copies; the value properties are copied directly.
            result.NameColumn = DuplicateReference(NameColumn, duplicateMapping);
            result.OrderByAttribute = DuplicateReference(OrderByAttribute, duplicateMapping);
            result.OrderBy = OrderBy;
            DuplicateCollection(KeyColumns, result.KeyColumns, duplicateMapping);
            result.AttributeHierarchyEnabled = AttributeHierarchyEnabled;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of the wrong type throws InvalidCastException,
            // whereas DuplicateInto throws ArgumentException.
            var node = (AstAttributeNode)frameworkItem;
            AttributeUsage = node.AttributeUsage;
            // References are copied as they are, without remapping, so after a merge this node
            // points at the same column and attribute objects as the source.
            NameColumn = node.NameColumn;
            OrderByAttribute = node.OrderByAttribute;
            OrderBy = node.OrderBy;
            MergeCollection(KeyColumns, node.KeyColumns, unboundReferences, mergeBoundXObjects);
            AttributeHierarchyEnabled = node.AttributeHierarchyEnabled;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call gets the requested propertyName together with its own property name, and
            // reference properties also get their XML attribute name, so the property name and the
            // XML name can differ.
            EmitAttributeXml(propertyName, "AttributeUsage", AttributeUsage);
            EmitReferenceXml(propertyName, "NameColumn", "NameColumnName", NameColumn);
            EmitReferenceXml(propertyName, "OrderByAttribute", "OrderByAttributeName", OrderByAttribute);
            EmitAttributeXml(propertyName, "OrderBy", OrderBy);
            EmitAttributeXml(propertyName, "AttributeHierarchyEnabled", AttributeHierarchyEnabled);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "AttributeUsage":
                    return AttributeUsage;
                case "NameColumn":
                    return NameColumn;
                case "OrderByAttribute":
                    return OrderByAttribute;
                case "OrderBy":
                    return OrderBy;
                // Returns the live collection, not a snapshot.
                case "KeyColumns":
                    return KeyColumns;
                case "AttributeHierarchyEnabled":
                    return AttributeHierarchyEnabled;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The defaults here must match the field initializers, because includeDefaultValues is
            // judged against these arguments.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AttributeUsage", AttributeUsage, SsasAttributeUsage.Regular);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "NameColumn", NameColumn);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "OrderByAttribute", OrderByAttribute);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OrderBy", OrderBy, SsasOrderBy.Key);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "KeyColumns", KeyColumns);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AttributeHierarchyEnabled", AttributeHierarchyEnabled, true);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAttributeNode;
            // The type is checked first, then base equality, so a node of another type is never
            // compared property by property.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Value properties are compared with Equals, references with ReferenceStructureEquals
            // and key columns with CollectionStructureEquals; the chain stops at the first
            // mismatch.
            return Equals(AttributeUsage, node.AttributeUsage)
                && ReferenceStructureEquals(NameColumn, node.NameColumn)
                && ReferenceStructureEquals(OrderByAttribute, node.OrderByAttribute)
                && Equals(OrderBy, node.OrderBy)
                && CollectionStructureEquals(KeyColumns, node.KeyColumns)
                && Equals(AttributeHierarchyEnabled, node.AttributeHierarchyEnabled);
        }
    }
}
