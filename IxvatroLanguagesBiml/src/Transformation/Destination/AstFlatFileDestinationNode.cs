/*
 * Models a flat-file destination in a data flow: a reference to a flat-file connection, an
 * Overwrite flag that starts true, optional Header and EscapeQualifier strings, and a collection
 * of column mappings. Markup is read in two passes. ParseAttribute records the ConnectionName
 * attribute as an unbound reference, and BindReference later resolves it by name through the
 * symbol table, while the other attributes and the Columns element are parsed straight into
 * properties. Every output and copy path (Biml text, per-property XML, JSON, duplication, merge
 * and structural comparison) first delegates to the base class and then handles this node's own
 * properties.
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
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstFlatFileDestinationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Holds the resolved connection; it stays null until BindReference finds a match, and
        /// while it is null Validate reports it as required.
        /// </summary>
        private AstFlatFileConnectionNode _connection;
        /// <summary>
        /// Each property has a companion set-count field, passed by reference to the base setter
        /// together with the value.
        /// </summary>
        private int _connectionSetCount;
        /// <summary>
        /// Starts true, matching the default given for Overwrite to both EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        private bool _overwrite = true;
        private int _overwriteSetCount;
        private string _header;
        private int _headerSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter; parsing, duplication and
        /// merging all fill this same instance in place.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;
        private string _escapeQualifier;
        private int _escapeQualifierSetCount;

        public AstFlatFileDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstFlatFileConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                // The partial hook runs after every assignment, including the null set by
                // ForceNull and the values set by merge and duplication; if no part of the class
                // implements it, the call is removed at compile time.
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("Overwrite", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool Overwrite
        {
            get { return _overwrite; }
            set { SetValue(ref _overwrite, value, "Overwrite", ref _overwriteSetCount); }
        }

        [AstXNameBinding("Header", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Header
        {
            get { return _header; }
            set { SetValue(ref _header, value, "Header", ref _headerSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("EscapeQualifier", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string EscapeQualifier
        {
            get { return _escapeQualifier; }
            set { SetValue(ref _escapeQualifier, value, "EscapeQualifier", ref _escapeQualifierSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFlatFileDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FlatFileDestination";
        }

        /// <summary>
        /// Attribute names are compared as XName values built from plain strings, so only names
        /// with no namespace match; any attribute not recognized here goes to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // Only the name is recorded here; the actual lookup of the connection happens
                // later in BindReference.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "Overwrite")
            {
                // The parser receives the property setter as a lambda, so the parsed value goes
                // through Overwrite's setter and its set-count bookkeeping rather than into the
                // field directly.
                ParseAttributeValue<bool>(attribute, "Overwrite", value => Overwrite = value);
                return;
            }

            if (attribute.Name == "Header")
            {
                ParseAttributeValue<string>(attribute, "Header", value => Header = value);
                return;
            }

            if (attribute.Name == "EscapeQualifier")
            {
                ParseAttributeValue<string>(attribute, "EscapeQualifier", value => EscapeQualifier = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Each child of the Columns element is created by
                // CreateAstDataflowColumnMappingNodeItem from its element name and added to the
                // existing Columns collection.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps a child element name to the column mapping subtype to create, with this node as
        /// parent; for example, UnpivotColumn yields an AstUnpivotColumnNode. Any other name
        /// returns null, and ParseCollection decides what happens to it.
        /// </summary>
        private AstDataflowColumnMappingNode CreateAstDataflowColumnMappingNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Column":
                    return new AstDataflowColumnMappingNode(this);
                case "FuzzyGroupingColumnMapping":
                    return new AstFuzzyGroupingColumnMappingNode(this);
                case "FuzzyLookupColumnMapping":
                    return new AstFuzzyLookupColumnMappingNode(this);
                case "UnpivotColumn":
                    return new AstUnpivotColumnNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Handles only the Connection property. When LookupReference finds a flat-file connection
        /// with that name, it is assigned and true is returned; a failed lookup or any other
        /// property falls through to the base binder.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstFlatFileConnectionNode referenceValue = LookupReference<AstFlatFileConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Connection is cleared here, yet base.ForceNull is still called afterwards for every
            // property name, Connection included.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so this node's attributes follow them in the
            // output.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            // The last argument is the default value: true for Overwrite and null for the strings,
            // matching the fields' initial values.
            EmitAttribute(builder, "Overwrite", Overwrite, true);
            EmitAttribute(builder, "Header", Header, null);
            EmitAttribute(builder, "EscapeQualifier", EscapeQualifier, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The Emit call sits on the left of || so it always runs. With the operands swapped, a
            // true result from the base would short-circuit and the Columns element would never be
            // written.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true as soon as Columns holds an item, without asking the base; otherwise
            // the base decides.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The column mappings are appended after whatever nodes the base list already holds.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstDataflowColumnMappingNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only the connection is checked here; an unresolved ConnectionName leaves it null and
            // produces a required-property report.
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type that keeps the same XML mapping names;
            // DuplicateInto then copies the property values into it.
            return new AstFlatFileDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target must be an AstFlatFileDestinationNode, such as one made by DuplicateHusk;
            // any other type raises ArgumentException.
            var result = targetItem as AstFlatFileDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The connection goes through DuplicateReference with the mapping, and Columns is
            // copied item by item into the target's own collection, while the flag and strings are
            // assigned directly.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Overwrite = Overwrite;
            result.Header = Header;
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            result.EscapeQualifier = EscapeQualifier;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so passing a node of any other type throws
            // InvalidCastException.
            var node = (AstFlatFileDestinationNode)frameworkItem;
            // The connection and scalar values are taken from the other node as they are, so a
            // null Header there replaces a set one here; Columns is instead combined through
            // MergeCollection.
            Connection = node.Connection;
            Overwrite = node.Overwrite;
            Header = node.Header;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            EscapeQualifier = node.EscapeQualifier;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each helper receives the requested property name together with its own property
            // name; the base gets the same call first.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "Overwrite", Overwrite);
            EmitAttributeXml(propertyName, "Header", Header);
            EmitAttributeXml(propertyName, "EscapeQualifier", EscapeQualifier);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matches exact, case-sensitive property names; any other name is passed on to the
            // base.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "Overwrite":
                    return Overwrite;
                case "Header":
                    return Header;
                case "Columns":
                    return Columns;
                case "EscapeQualifier":
                    return EscapeQualifier;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base call and every Append
            // helper, so all of them share one comma state as properties are appended.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            // The defaults given here mirror those used for Biml attributes: true for Overwrite
            // and null for the strings.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Overwrite", Overwrite, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Header", Header, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EscapeQualifier", EscapeQualifier, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false when the value is not this type or the base comparison fails.
            // Otherwise it compares connection, flag, strings and columns in that order and stops
            // at the first difference.
            var node = value as AstFlatFileDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(Overwrite, node.Overwrite)
                && Equals(Header, node.Header)
                && CollectionStructureEquals(Columns, node.Columns)
                && Equals(EscapeQualifier, node.EscapeQualifier);
        }
    }
}
