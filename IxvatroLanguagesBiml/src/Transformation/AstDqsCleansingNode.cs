using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.AstExtensions;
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
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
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
            _columns = CreateCollection<AstDqsCleansingColumnMappingNode>("Columns");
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
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "EnableAppendedDataColumn")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    EnableAppendedDataColumn = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EnableAppendedDataColumn");
                return;
            }

            if (attribute.Name == "EnableConfidenceColumn")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    EnableConfidenceColumn = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EnableConfidenceColumn");
                return;
            }

            if (attribute.Name == "EnableReasonColumn")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    EnableReasonColumn = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EnableReasonColumn");
                return;
            }

            if (attribute.Name == "EncryptConnection")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    EncryptConnection = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EncryptConnection");
                return;
            }

            if (attribute.Name == "KnowledgeBase")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    KnowledgeBase = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("KnowledgeBase");
                return;
            }

            if (attribute.Name == "StandardizeOutput")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    StandardizeOutput = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("StandardizeOutput");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                ParseCollection<AstDqsCleansingColumnMappingNode>(child, Columns, context, elementName => elementName == "DqsCleansingColumnMapping" ? new AstDqsCleansingColumnMappingNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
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
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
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
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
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
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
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
