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
    public partial class AstOdbcSourceNode : AstSourceTransformationNode
    {
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private int _batchSize;
        private int _batchSizeSetCount;
        private int _commandTimeout;
        private int _commandTimeoutSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private int _defaultCodePage;
        private int _defaultCodePageSetCount;
        private bool _exposeCharColumnsAsUnicode;
        private int _exposeCharColumnsAsUnicodeSetCount;
        private int _lobChunkSize;
        private int _lobChunkSizeSetCount;
        private string _query;
        private int _querySetCount;
        private bool _useBatch;
        private int _useBatchSetCount;

        public AstOdbcSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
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

        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        [AstXNameBinding("CommandTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { SetValue(ref _commandTimeout, value, "CommandTimeout", ref _commandTimeoutSetCount); }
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

        [AstXNameBinding("DefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultCodePage
        {
            get { return _defaultCodePage; }
            set { SetValue(ref _defaultCodePage, value, "DefaultCodePage", ref _defaultCodePageSetCount); }
        }

        [AstXNameBinding("ExposeCharColumnsAsUnicode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ExposeCharColumnsAsUnicode
        {
            get { return _exposeCharColumnsAsUnicode; }
            set { SetValue(ref _exposeCharColumnsAsUnicode, value, "ExposeCharColumnsAsUnicode", ref _exposeCharColumnsAsUnicodeSetCount); }
        }

        [AstXNameBinding("LobChunkSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LobChunkSize
        {
            get { return _lobChunkSize; }
            set { SetValue(ref _lobChunkSize, value, "LobChunkSize", ref _lobChunkSizeSetCount); }
        }

        [AstXNameBinding("Query", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Query
        {
            get { return _query; }
            set { SetValue(ref _query, value, "Query", ref _querySetCount); }
        }

        [AstXNameBinding("UseBatch", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseBatch
        {
            get { return _useBatch; }
            set { SetValue(ref _useBatch, value, "UseBatch", ref _useBatchSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOdbcSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OdbcSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "BatchSize")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    BatchSize = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BatchSize");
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

            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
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

            if (attribute.Name == "ExposeCharColumnsAsUnicode")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    ExposeCharColumnsAsUnicode = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ExposeCharColumnsAsUnicode");
                return;
            }

            if (attribute.Name == "LobChunkSize")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    LobChunkSize = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("LobChunkSize");
                return;
            }

            if (attribute.Name == "Query")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Query = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Query");
                return;
            }

            if (attribute.Name == "UseBatch")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    UseBatch = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("UseBatch");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            list.Add(ErrorPath);
            list.Add(OutputPath);
            return list;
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
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            EmitAttribute(builder, "CommandTimeout", CommandTimeout, default(int));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, default(int));
            EmitAttribute(builder, "ExposeCharColumnsAsUnicode", ExposeCharColumnsAsUnicode, default(bool));
            EmitAttribute(builder, "LobChunkSize", LobChunkSize, default(int));
            EmitAttribute(builder, "Query", Query, null);
            EmitAttribute(builder, "UseBatch", UseBatch, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstOdbcSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(ErrorPath, node.ErrorPath)
                && ChildStructureEquals(OutputPath, node.OutputPath)
                && Equals(BatchSize, node.BatchSize)
                && Equals(CommandTimeout, node.CommandTimeout)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(ExposeCharColumnsAsUnicode, node.ExposeCharColumnsAsUnicode)
                && Equals(LobChunkSize, node.LobChunkSize)
                && Equals(Query, node.Query)
                && Equals(UseBatch, node.UseBatch);
        }
    }
}
