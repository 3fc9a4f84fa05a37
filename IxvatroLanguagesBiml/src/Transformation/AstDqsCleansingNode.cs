/*
 * Models the DQS cleansing data-flow transformation: a connection reference, a knowledge base
 * name, five boolean switches, a collection of column mappings, and an Error and an Output path
 * created by the constructor. Connection is the only reference property. Parsing records the
 * ConnectionName attribute as an unbound reference, BindReference later resolves it through the
 * symbol table, and ForceNull clears it; each of these assigns through the setter, which also
 * calls OnConnectionChanged. The remaining overrides cover this node's properties in
 * near-identical order, with the base class handled first or as the fallback.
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
    public partial class AstDqsCleansingNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// The two paths and the Columns collection are child definitions of this node, while
        /// Connection has the reference role and is resolved by name in BindReference instead of
        /// being parsed as a child.
        /// </summary>
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        /// <summary>
        /// Each bool starts false, the same value that Biml emission and JSON output pass as
        /// default(bool).
        /// </summary>
        private bool _enableAppendedDataColumn;
        private int _enableAppendedDataColumnSetCount;
        private bool _enableConfidenceColumn;
        private int _enableConfidenceColumnSetCount;
        private bool _enableReasonColumn;
        private int _enableReasonColumnSetCount;
        private bool _encryptConnection;
        private int _encryptConnectionSetCount;
        private string _knowledgeBase;
        private int _knowledgeBaseSetCount;
        private bool _standardizeOutput;
        private int _standardizeOutputSetCount;
        private VulcanCollection<AstDqsCleansingColumnMappingNode> _columns;

        public AstDqsCleansingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Columns has no setter, so this instance lives as long as the node, and DuplicateInto
            // fills the copy's own instance.
            _columns = CreateCollection<AstDqsCleansingColumnMappingNode>("Columns");
            // Both paths exist from construction with the names Error and Output; DuplicateInto
            // and MergeFrom may replace them later through the setters.
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference stores the node first, then OnConnectionChanged runs. Every
                // assignment passes through here: the value found by BindReference, null from
                // ForceNull, and the copies made by DuplicateInto and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("EnableAppendedDataColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableAppendedDataColumn
        {
            get { return _enableAppendedDataColumn; }
            set { SetValue(ref _enableAppendedDataColumn, value, "EnableAppendedDataColumn", ref _enableAppendedDataColumnSetCount); }
        }

        [AstXNameBinding("EnableConfidenceColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableConfidenceColumn
        {
            get { return _enableConfidenceColumn; }
            set { SetValue(ref _enableConfidenceColumn, value, "EnableConfidenceColumn", ref _enableConfidenceColumnSetCount); }
        }

        [AstXNameBinding("EnableReasonColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableReasonColumn
        {
            get { return _enableReasonColumn; }
            set { SetValue(ref _enableReasonColumn, value, "EnableReasonColumn", ref _enableReasonColumnSetCount); }
        }

        [AstXNameBinding("EncryptConnection", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EncryptConnection
        {
            get { return _encryptConnection; }
            set { SetValue(ref _encryptConnection, value, "EncryptConnection", ref _encryptConnectionSetCount); }
        }

        [AstXNameBinding("KnowledgeBase", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string KnowledgeBase
        {
            get { return _knowledgeBase; }
            set { SetValue(ref _knowledgeBase, value, "KnowledgeBase", ref _knowledgeBaseSetCount); }
        }

        [AstXNameBinding("StandardizeOutput", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool StandardizeOutput
        {
            get { return _standardizeOutput; }
            set { SetValue(ref _standardizeOutput, value, "StandardizeOutput", ref _standardizeOutputSetCount); }
        }

        /// <summary>
        /// The binding names the item element DqsCleansingColumnMapping, while parsing and emission
        /// wrap the items in a Columns element.
        /// </summary>
        [AstXNameBinding("DqsCleansingColumnMapping", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDqsCleansingColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDqsCleansingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DqsCleansing";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The connection name is not parsed into a value here; it is stored as an unbound
            // reference under the property name Connection, which is the propertyName
            // BindReference matches later.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            // Bool attributes go through ParseAttributeValue<bool>; attributes not listed here
            // fall through to base.ParseAttribute.
            if (attribute.Name == "EnableAppendedDataColumn")
            {
                ParseAttributeValue<bool>(attribute, "EnableAppendedDataColumn", value => EnableAppendedDataColumn = value);
                return;
            }

            if (attribute.Name == "EnableConfidenceColumn")
            {
                ParseAttributeValue<bool>(attribute, "EnableConfidenceColumn", value => EnableConfidenceColumn = value);
                return;
            }

            if (attribute.Name == "EnableReasonColumn")
            {
                ParseAttributeValue<bool>(attribute, "EnableReasonColumn", value => EnableReasonColumn = value);
                return;
            }

            if (attribute.Name == "EncryptConnection")
            {
                ParseAttributeValue<bool>(attribute, "EncryptConnection", value => EncryptConnection = value);
                return;
            }

            if (attribute.Name == "KnowledgeBase")
            {
                ParseAttributeValue<string>(attribute, "KnowledgeBase", value => KnowledgeBase = value);
                return;
            }

            if (attribute.Name == "StandardizeOutput")
            {
                ParseAttributeValue<bool>(attribute, "StandardizeOutput", value => StandardizeOutput = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Only DqsCleansingColumnMapping elements inside Columns create mapping nodes
                // parented to this node; other names get null from the factory.
                ParseCollection<AstDqsCleansingColumnMappingNode>(child, Columns, context, elementName => elementName == "DqsCleansingColumnMapping" ? new AstDqsCleansingColumnMappingNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // A successful lookup assigns through the setter and returns true. When
                // LookupReference returns null, or the property is another one, the base class
                // receives the same arguments.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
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
            // Clears Connection through its setter, then still calls the base for every property
            // name, Connection included.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written under ConnectionName, the same attribute that ParseAttribute turns into an
            // unbound reference.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            // Each flag passes false as its default value, and KnowledgeBase passes null.
            EmitAttribute(builder, "EnableAppendedDataColumn", EnableAppendedDataColumn, default(bool));
            EmitAttribute(builder, "EnableConfidenceColumn", EnableConfidenceColumn, default(bool));
            EmitAttribute(builder, "EnableReasonColumn", EnableReasonColumn, default(bool));
            EmitAttribute(builder, "EncryptConnection", EncryptConnection, default(bool));
            EmitAttribute(builder, "KnowledgeBase", KnowledgeBase, null);
            EmitAttribute(builder, "StandardizeOutput", StandardizeOutput, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so that the columns are emitted even when the
            // base already reported children.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The result lists the base nodes, then every column mapping, then ErrorPath, then
            // OutputPath; a null path is skipped.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstDqsCleansingColumnMappingNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_errorPath != null)
            {
                list.Add(_errorPath);
            }
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The new node's constructor still creates fresh Error and Output paths and an empty
            // Columns collection, which DuplicateInto then replaces or fills; only the XML mapping
            // names are copied here.
            return new AstDqsCleansingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy runs before this check, and a target of another type raises
            // ArgumentException.
            var result = targetItem as AstDqsCleansingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The husk's constructor-made paths are replaced by duplicates of this node's paths,
            // and the same duplicateMapping dictionary goes to every child, reference and
            // collection copy.
            result.ErrorPath = DuplicateChild(ErrorPath, duplicateMapping);
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            // Connection goes through DuplicateReference with the mapping, whereas MergeFrom
            // assigns node.Connection as it is.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.EnableAppendedDataColumn = EnableAppendedDataColumn;
            result.EnableConfidenceColumn = EnableConfidenceColumn;
            result.EnableReasonColumn = EnableReasonColumn;
            result.EncryptConnection = EncryptConnection;
            result.KnowledgeBase = KnowledgeBase;
            result.StandardizeOutput = StandardizeOutput;
            // Mappings are duplicated into the target's own Columns collection, the one its
            // constructor created.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException after the base merge has run.
            var node = (AstDqsCleansingNode)frameworkItem;
            // MergeChild's return value is assigned back, so the path may be replaced; Columns is
            // merged in place because it has no setter.
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            Connection = node.Connection;
            EnableAppendedDataColumn = node.EnableAppendedDataColumn;
            EnableConfidenceColumn = node.EnableConfidenceColumn;
            EnableReasonColumn = node.EnableReasonColumn;
            EncryptConnection = node.EncryptConnection;
            KnowledgeBase = node.KnowledgeBase;
            StandardizeOutput = node.StandardizeOutput;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The reference emitter gets both the property name Connection and the attribute name
            // ConnectionName; the other emitters get one name each, and index goes only to the
            // base.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "EnableAppendedDataColumn", EnableAppendedDataColumn);
            EmitAttributeXml(propertyName, "EnableConfidenceColumn", EnableConfidenceColumn);
            EmitAttributeXml(propertyName, "EnableReasonColumn", EnableReasonColumn);
            EmitAttributeXml(propertyName, "EncryptConnection", EncryptConnection);
            EmitAttributeXml(propertyName, "KnowledgeBase", KnowledgeBase);
            EmitAttributeXml(propertyName, "StandardizeOutput", StandardizeOutput);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The match is case-sensitive; ErrorPath, OutputPath and Columns return the very
            // objects this node holds, and unknown names go to the base.
            switch (propertyName)
            {
                case "ErrorPath":
                    return ErrorPath;
                case "OutputPath":
                    return OutputPath;
                case "Connection":
                    return Connection;
                case "EnableAppendedDataColumn":
                    return EnableAppendedDataColumn;
                case "EnableConfidenceColumn":
                    return EnableConfidenceColumn;
                case "EnableReasonColumn":
                    return EnableReasonColumn;
                case "EncryptConnection":
                    return EncryptConnection;
                case "KnowledgeBase":
                    return KnowledgeBase;
                case "StandardizeOutput":
                    return StandardizeOutput;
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
            // Connection is written by AppendJsonReference, which takes no default-value flag;
            // Columns goes through AppendJsonCollection, the only call given
            // includeEmptyCollections.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableAppendedDataColumn", EnableAppendedDataColumn, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableConfidenceColumn", EnableConfidenceColumn, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableReasonColumn", EnableReasonColumn, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EncryptConnection", EncryptConnection, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "KnowledgeBase", KnowledgeBase, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StandardizeOutput", StandardizeOutput, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDqsCleansingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Comparison stops at the first difference. Paths and column mappings compare by
            // structure, and Connection through ReferenceStructureEquals. The bools and
            // KnowledgeBase use static object.Equals, so KnowledgeBase compares ordinally and
            // case-sensitively, and a null differs from an empty string.
            return ChildStructureEquals(ErrorPath, node.ErrorPath)
                && ChildStructureEquals(OutputPath, node.OutputPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(EnableAppendedDataColumn, node.EnableAppendedDataColumn)
                && Equals(EnableConfidenceColumn, node.EnableConfidenceColumn)
                && Equals(EnableReasonColumn, node.EnableReasonColumn)
                && Equals(EncryptConnection, node.EncryptConnection)
                && Equals(KnowledgeBase, node.KnowledgeBase)
                && Equals(StandardizeOutput, node.StandardizeOutput)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
