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
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstOleDbSourceNode : AstSourceTransformationNode
    {
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private string _query;
        private int _querySetCount;
        private int _commandTimeout;
        private int _commandTimeoutSetCount;
        private int _defaultCodePage = 1252;
        private int _defaultCodePageSetCount;
        private bool _alwaysUseDefaultCodePage;
        private int _alwaysUseDefaultCodePageSetCount;
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstOleDbSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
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

        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false)]
        public string Query
        {
            get { return _query; }
            set { SetValue(ref _query, value, "Query", ref _querySetCount); }
        }

        [AstXNameBinding("CommandTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { SetValue(ref _commandTimeout, value, "CommandTimeout", ref _commandTimeoutSetCount); }
        }

        [AstXNameBinding("DefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultCodePage
        {
            get { return _defaultCodePage; }
            set { SetValue(ref _defaultCodePage, value, "DefaultCodePage", ref _defaultCodePageSetCount); }
        }

        [AstXNameBinding("AlwaysUseDefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AlwaysUseDefaultCodePage
        {
            get { return _alwaysUseDefaultCodePage; }
            set { SetValue(ref _alwaysUseDefaultCodePage, value, "AlwaysUseDefaultCodePage", ref _alwaysUseDefaultCodePageSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOleDbSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OleDbSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "CommandTimeout")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    CommandTimeout = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("CommandTimeout");
                return;
            }

            if (attribute.Name == "DefaultCodePage")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    DefaultCodePage = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DefaultCodePage");
                return;
            }

            if (attribute.Name == "AlwaysUseDefaultCodePage")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    AlwaysUseDefaultCodePage = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("AlwaysUseDefaultCodePage");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "DirectInput", context))
            {
                Query = GetElementText(child);
                child.AddAnnotation(this);
                child.AddAnnotation("Query");
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                ParseCollection(child, Columns, context, elementName => elementName == "Column" ? new AstDataflowColumnMappingNode(this) : null);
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
            EmitAttribute(builder, "CommandTimeout", CommandTimeout, default(int));
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, 1252);
            EmitAttribute(builder, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitTextElement(builder, indentCount, "DirectInput", Query) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Query != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            foreach (AstDataflowColumnMappingNode item in Columns)
            {
                list.Add(item);
            }
            list.Add(OutputPath);
            list.Add(ErrorPath);
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstOleDbSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ChildStructureEquals(ErrorPath, node.ErrorPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(Query, node.Query)
                && Equals(CommandTimeout, node.CommandTimeout)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(AlwaysUseDefaultCodePage, node.AlwaysUseDefaultCodePage)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
