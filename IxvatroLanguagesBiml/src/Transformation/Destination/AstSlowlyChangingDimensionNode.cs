/*
 * Models a slowly changing dimension transformation: a collection of owned column nodes,
 * references to four output paths, a connection, a raw file format and a variable, plus three
 * plain settings. Parsing works in two phases. ParseAttribute queues each *Name attribute as an
 * unbound reference under its property name, and BindReference later resolves that text through a
 * symbol table and assigns the property. ParseChild builds the Columns children right away. Biml,
 * XML property fragments and JSON output all walk the same properties. DuplicateInto, MergeFrom
 * and StructureEquals give references, the owned collection and plain values each their own
 * helper.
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
    public partial class AstSlowlyChangingDimensionNode : AstTransformationNode
    {
        /// <summary>
        /// Reference fields hold nodes defined elsewhere in the model; parsing only queues their
        /// names, and BindReference or a direct assignment fills them.
        /// </summary>
        private AstDataflowOutputPathNode _changingAttributePath;
        /// <summary>
        /// Each reference has a set counter passed by reference to SetReference, in the same way
        /// plain values hand theirs to SetValue.
        /// </summary>
        private int _changingAttributePathSetCount;
        /// <summary>
        /// Created once in the constructor; Columns has only a getter, so callers change the
        /// contents, never the collection object.
        /// </summary>
        private VulcanCollection<AstSlowlyChangingDimensionColumnNode> _columns;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        /// <summary>
        /// A plain string whose default for Biml and JSON output is null.
        /// </summary>
        private string _currentRowWhere;
        private int _currentRowWhereSetCount;
        /// <summary>
        /// A bool whose default for Biml and JSON output is false.
        /// </summary>
        private bool _enableInferredMember;
        private int _enableInferredMemberSetCount;
        private AstDataflowOutputPathNode _fixedAttributePath;
        private int _fixedAttributePathSetCount;
        private AstDataflowOutputPathNode _historicalAttributePath;
        private int _historicalAttributePathSetCount;
        private AstDataflowOutputPathNode _inferredMemberPath;
        private int _inferredMemberPathSetCount;
        private AstRawFileFormatNode _rawFileFormat;
        private int _rawFileFormatSetCount;
        private AstVariableNode _variable;
        private int _variableSetCount;
        /// <summary>
        /// An enum whose default for output is default(RawFileDestinationWriteOption), the member
        /// with value zero.
        /// </summary>
        private RawFileDestinationWriteOption _writeOption;
        private int _writeOptionSetCount;

        public AstSlowlyChangingDimensionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection name Columns is the same name used for the XML wrapper element, Biml
            // output, GetPropertyValue and JSON.
            _columns = CreateCollection<AstSlowlyChangingDimensionColumnNode>("Columns");
        }

        [AstXNameBinding("ChangingAttributePathName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstDataflowOutputPathNode ChangingAttributePath
        {
            get { return _changingAttributePath; }
            set
            {
                // SetReference records the new value and counter, then the change hook runs. The
                // hook is a partial method, so the call does nothing unless the class supplies a
                // body for it.
                SetReference(ref _changingAttributePath, value, "ChangingAttributePath", ref _changingAttributePathSetCount);
                OnChangingAttributePathChanged();
            }
        }

        partial void OnChangingAttributePathChanged();

        /// <summary>
        /// Column nodes come from child elements and are defined here, not looked up by name like
        /// the reference properties.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstSlowlyChangingDimensionColumnNode> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// The connection is typed as AstConnectionBaseNode, so BindReference accepts any
        /// connection node the symbol table returns for that name.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("CurrentRowWhere", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CurrentRowWhere
        {
            get { return _currentRowWhere; }
            set { SetValue(ref _currentRowWhere, value, "CurrentRowWhere", ref _currentRowWhereSetCount); }
        }

        [AstXNameBinding("EnableInferredMember", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EnableInferredMember
        {
            get { return _enableInferredMember; }
            set { SetValue(ref _enableInferredMember, value, "EnableInferredMember", ref _enableInferredMemberSetCount); }
        }

        [AstXNameBinding("FixedAttributePathName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstDataflowOutputPathNode FixedAttributePath
        {
            get { return _fixedAttributePath; }
            set
            {
                SetReference(ref _fixedAttributePath, value, "FixedAttributePath", ref _fixedAttributePathSetCount);
                OnFixedAttributePathChanged();
            }
        }

        partial void OnFixedAttributePathChanged();

        [AstXNameBinding("HistoricalAttributePathName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstDataflowOutputPathNode HistoricalAttributePath
        {
            get { return _historicalAttributePath; }
            set
            {
                SetReference(ref _historicalAttributePath, value, "HistoricalAttributePath", ref _historicalAttributePathSetCount);
                OnHistoricalAttributePathChanged();
            }
        }

        partial void OnHistoricalAttributePathChanged();

        [AstXNameBinding("InferredMemberPathName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstDataflowOutputPathNode InferredMemberPath
        {
            get { return _inferredMemberPath; }
            set
            {
                SetReference(ref _inferredMemberPath, value, "InferredMemberPath", ref _inferredMemberPathSetCount);
                OnInferredMemberPathChanged();
            }
        }

        partial void OnInferredMemberPathChanged();

        /// <summary>
        /// The raw file format is another by-name reference, resolved in BindReference like the
        /// path references.
        /// </summary>
        [AstXNameBinding("RawFileFormatName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstRawFileFormatNode RawFileFormat
        {
            get { return _rawFileFormat; }
            set
            {
                SetReference(ref _rawFileFormat, value, "RawFileFormat", ref _rawFileFormatSetCount);
                OnRawFileFormatChanged();
            }
        }

        partial void OnRawFileFormatChanged();

        /// <summary>
        /// The variable is resolved by name in the same way and serialized under the attribute
        /// VariableName.
        /// </summary>
        [AstXNameBinding("VariableName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstVariableNode Variable
        {
            get { return _variable; }
            set
            {
                SetReference(ref _variable, value, "Variable", ref _variableSetCount);
                OnVariableChanged();
            }
        }

        partial void OnVariableChanged();

        [AstXNameBinding("WriteOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public RawFileDestinationWriteOption WriteOption
        {
            get { return _writeOption; }
            set { SetValue(ref _writeOption, value, "WriteOption", ref _writeOptionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSlowlyChangingDimensionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SlowlyChangingDimension";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The attribute holds a name, not a node, so it is queued under the property name
            // ChangingAttributePath. BindReference later receives that property name together with
            // the attribute text.
            if (attribute.Name == "ChangingAttributePathName")
            {
                AddUnboundReference("ChangingAttributePath", attribute, context);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "CurrentRowWhere")
            {
                // Plain values are parsed at once and assigned through their setters.
                ParseAttributeValue<string>(attribute, "CurrentRowWhere", value => CurrentRowWhere = value);
                return;
            }

            if (attribute.Name == "EnableInferredMember")
            {
                ParseAttributeValue<bool>(attribute, "EnableInferredMember", value => EnableInferredMember = value);
                return;
            }

            if (attribute.Name == "FixedAttributePathName")
            {
                AddUnboundReference("FixedAttributePath", attribute, context);
                return;
            }

            if (attribute.Name == "HistoricalAttributePathName")
            {
                AddUnboundReference("HistoricalAttributePath", attribute, context);
                return;
            }

            if (attribute.Name == "InferredMemberPathName")
            {
                AddUnboundReference("InferredMemberPath", attribute, context);
                return;
            }

            if (attribute.Name == "RawFileFormatName")
            {
                AddUnboundReference("RawFileFormat", attribute, context);
                return;
            }

            if (attribute.Name == "VariableName")
            {
                AddUnboundReference("Variable", attribute, context);
                return;
            }

            if (attribute.Name == "WriteOption")
            {
                // The text is parsed into the RawFileDestinationWriteOption enum before being
                // assigned.
                ParseAttributeValue<RawFileDestinationWriteOption>(attribute, "WriteOption", value => WriteOption = value);
                return;
            }

            // Attribute names not handled above go to the base class.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Columns is a wrapper element; each element inside it goes through the factory
            // lambda.
            if (IsElement(child, "Columns", context))
            {
                // The factory creates a column node parented to this node only for the name Column
                // and returns null for any other element name.
                ParseCollection<AstSlowlyChangingDimensionColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstSlowlyChangingDimensionColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // Each branch looks the text up in the symbol table as the property's type. A hit
            // assigns the property and returns true. Example: propertyName "Connection" with value
            // "Stage" assigns whatever AstConnectionBaseNode the table returns for "Stage".
            if (propertyName == "ChangingAttributePath")
            {
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                // When the lookup returns null the branch does not return; control runs through
                // the remaining checks, none of which match, and reaches base.BindReference.
                if (referenceValue != null)
                {
                    ChangingAttributePath = referenceValue;
                    return true;
                }
            }

            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "FixedAttributePath")
            {
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    FixedAttributePath = referenceValue;
                    return true;
                }
            }

            if (propertyName == "InferredMemberPath")
            {
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    InferredMemberPath = referenceValue;
                    return true;
                }
            }

            if (propertyName == "HistoricalAttributePath")
            {
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    HistoricalAttributePath = referenceValue;
                    return true;
                }
            }

            if (propertyName == "RawFileFormat")
            {
                AstRawFileFormatNode referenceValue = LookupReference<AstRawFileFormatNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    RawFileFormat = referenceValue;
                    return true;
                }
            }

            if (propertyName == "Variable")
            {
                AstVariableNode referenceValue = LookupReference<AstVariableNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Variable = referenceValue;
                    return true;
                }
            }

            // Property names not handled here, and every failed lookup above, end up in the base
            // implementation.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Matching properties are cleared through their setters, so SetReference and the
            // change hook run as for any assignment. None of the checks return, so base.ForceNull
            // is reached for every name.
            if (propertyName == "ChangingAttributePath")
            {
                ChangingAttributePath = null;
            }

            if (propertyName == "Connection")
            {
                Connection = null;
            }

            if (propertyName == "FixedAttributePath")
            {
                FixedAttributePath = null;
            }

            if (propertyName == "HistoricalAttributePath")
            {
                HistoricalAttributePath = null;
            }

            if (propertyName == "InferredMemberPath")
            {
                InferredMemberPath = null;
            }

            if (propertyName == "RawFileFormat")
            {
                RawFileFormat = null;
            }

            if (propertyName == "Variable")
            {
                Variable = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // References are written under their *Name attribute spellings, the same names
            // ParseAttribute accepts, so emitted Biml parses back into the same unbound
            // references.
            EmitReferenceAttribute(builder, "ChangingAttributePathName", ChangingAttributePath);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "CurrentRowWhere", CurrentRowWhere, null);
            // Defaults passed here are false for the bool and the zero member for WriteOption.
            EmitAttribute(builder, "EnableInferredMember", EnableInferredMember, default(bool));
            EmitReferenceAttribute(builder, "FixedAttributePathName", FixedAttributePath);
            EmitReferenceAttribute(builder, "HistoricalAttributePathName", HistoricalAttributePath);
            EmitReferenceAttribute(builder, "InferredMemberPathName", InferredMemberPath);
            EmitReferenceAttribute(builder, "RawFileFormatName", RawFileFormat);
            EmitReferenceAttribute(builder, "VariableName", Variable);
            EmitAttribute(builder, "WriteOption", WriteOption, default(RawFileDestinationWriteOption));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base emits its children first. The emit call sits on the left of the ||, so it
            // always runs; with hasChildren on the left, a true value would skip emitting Columns.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // The count check runs first, and the base is consulted only when there are no
            // columns.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base list and appends to it.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                // Only the owned column nodes are added; the referenced paths, connection, file
                // format and variable are not part of this list.
                foreach (AstSlowlyChangingDimensionColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A new empty node under the given parent that keeps only the XmlMapping names; its
            // constructor gives it its own empty Columns, and DuplicateInto fills in the rest.
            return new AstSlowlyChangingDimensionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Inherited state is copied before this node's properties.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstSlowlyChangingDimensionNode;
            // A target of another type raises ArgumentException before any property is written.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // References go through DuplicateReference with duplicateMapping rather than being
            // copied as is, and the same dictionary is handed to DuplicateCollection for the
            // columns.
            result.ChangingAttributePath = DuplicateReference(ChangingAttributePath, duplicateMapping);
            // Columns are duplicated into the target's own collection, which its constructor
            // already created.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            // Plain values are copied directly.
            result.CurrentRowWhere = CurrentRowWhere;
            result.EnableInferredMember = EnableInferredMember;
            result.FixedAttributePath = DuplicateReference(FixedAttributePath, duplicateMapping);
            result.HistoricalAttributePath = DuplicateReference(HistoricalAttributePath, duplicateMapping);
            result.InferredMemberPath = DuplicateReference(InferredMemberPath, duplicateMapping);
            result.RawFileFormat = DuplicateReference(RawFileFormat, duplicateMapping);
            result.Variable = DuplicateReference(Variable, duplicateMapping);
            result.WriteOption = WriteOption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Inherited state is merged first.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException for another node type.
            var node = (AstSlowlyChangingDimensionNode)frameworkItem;
            // References are taken over as the same objects, unlike DuplicateInto, which maps them
            // through duplicateMapping.
            ChangingAttributePath = node.ChangingAttributePath;
            // Columns are merged with MergeCollection, which receives the unbound references and
            // the merge flag; no other property of this class uses those two arguments.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            Connection = node.Connection;
            CurrentRowWhere = node.CurrentRowWhere;
            EnableInferredMember = node.EnableInferredMember;
            FixedAttributePath = node.FixedAttributePath;
            HistoricalAttributePath = node.HistoricalAttributePath;
            InferredMemberPath = node.InferredMemberPath;
            RawFileFormat = node.RawFileFormat;
            Variable = node.Variable;
            WriteOption = node.WriteOption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each helper receives the requested property name along with its own property name;
            // the reference helpers also get the *Name attribute name.
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "ChangingAttributePath", "ChangingAttributePathName", ChangingAttributePath);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "CurrentRowWhere", CurrentRowWhere);
            EmitAttributeXml(propertyName, "EnableInferredMember", EnableInferredMember);
            EmitReferenceXml(propertyName, "FixedAttributePath", "FixedAttributePathName", FixedAttributePath);
            EmitReferenceXml(propertyName, "HistoricalAttributePath", "HistoricalAttributePathName", HistoricalAttributePath);
            EmitReferenceXml(propertyName, "InferredMemberPath", "InferredMemberPathName", InferredMemberPath);
            EmitReferenceXml(propertyName, "RawFileFormat", "RawFileFormatName", RawFileFormat);
            EmitReferenceXml(propertyName, "Variable", "VariableName", Variable);
            EmitAttributeXml(propertyName, "WriteOption", WriteOption);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Columns is returned as the live collection itself, so changes to the returned object
            // change this node.
            switch (propertyName)
            {
                case "ChangingAttributePath":
                    return ChangingAttributePath;
                case "Columns":
                    return Columns;
                case "Connection":
                    return Connection;
                case "CurrentRowWhere":
                    return CurrentRowWhere;
                case "EnableInferredMember":
                    return EnableInferredMember;
                case "FixedAttributePath":
                    return FixedAttributePath;
                case "HistoricalAttributePath":
                    return HistoricalAttributePath;
                case "InferredMemberPath":
                    return InferredMemberPath;
                case "RawFileFormat":
                    return RawFileFormat;
                case "Variable":
                    return Variable;
                case "WriteOption":
                    return WriteOption;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Base JSON comes first, then this node's properties in alphabetical order of property
            // name.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // AppendJsonReference receives includeNullValues but not includeDefaultValues, unlike
            // the plain values below.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "ChangingAttributePath", ChangingAttributePath);
            // The collection receives every formatting flag, so the nested column JSON follows the
            // same options as this node.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            // Each plain value passes its default, null for the string and false for the bool.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CurrentRowWhere", CurrentRowWhere, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EnableInferredMember", EnableInferredMember, default(bool));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "FixedAttributePath", FixedAttributePath);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "HistoricalAttributePath", HistoricalAttributePath);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "InferredMemberPath", InferredMemberPath);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "RawFileFormat", RawFileFormat);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Variable", Variable);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "WriteOption", WriteOption, default(RawFileDestinationWriteOption));
        }

        public override bool StructureEquals(object value)
        {
            // The as-cast gives null for null input or another type, which returns false before
            // any property is compared.
            var node = value as AstSlowlyChangingDimensionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // References compare with ReferenceStructureEquals, the collection with
            // CollectionStructureEquals, and plain values with object.Equals; && stops at the
            // first mismatch. Example: two nodes that differ only in WriteOption pass every
            // earlier check and fail on the last one.
            return ReferenceStructureEquals(ChangingAttributePath, node.ChangingAttributePath)
                && CollectionStructureEquals(Columns, node.Columns)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(CurrentRowWhere, node.CurrentRowWhere)
                && Equals(EnableInferredMember, node.EnableInferredMember)
                && ReferenceStructureEquals(FixedAttributePath, node.FixedAttributePath)
                && ReferenceStructureEquals(HistoricalAttributePath, node.HistoricalAttributePath)
                && ReferenceStructureEquals(InferredMemberPath, node.InferredMemberPath)
                && ReferenceStructureEquals(RawFileFormat, node.RawFileFormat)
                && ReferenceStructureEquals(Variable, node.Variable)
                && Equals(WriteOption, node.WriteOption);
        }
    }
}
