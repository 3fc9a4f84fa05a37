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
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstOdbcDestinationNode : AstSingleInTransformationNode
    {
        private int _batchSize;
        private int _batchSizeSetCount;
        private OdbcCharColumnMapping _bindCharColumnAs;
        private int _bindCharColumnAsSetCount;
        private OdbcNumericMapping _bindNumericAs;
        private int _bindNumericAsSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private int _defaultCodePage;
        private int _defaultCodePageSetCount;
        private string _destination;
        private int _destinationSetCount;
        private string _errorOutput;
        private int _errorOutputSetCount;
        private int _lobChunkSize;
        private int _lobChunkSizeSetCount;
        private int _timeout;
        private int _timeoutSetCount;
        private int _transactionSize;
        private int _transactionSizeSetCount;
        private bool _useBatch;
        private int _useBatchSetCount;

        public AstOdbcDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        [AstXNameBinding("BindCharColumnAs", PropertyRole.Definition, SchemaType.Attribute, false)]
        public OdbcCharColumnMapping BindCharColumnAs
        {
            get { return _bindCharColumnAs; }
            set { SetValue(ref _bindCharColumnAs, value, "BindCharColumnAs", ref _bindCharColumnAsSetCount); }
        }

        [AstXNameBinding("BindNumericAs", PropertyRole.Definition, SchemaType.Attribute, false)]
        public OdbcNumericMapping BindNumericAs
        {
            get { return _bindNumericAs; }
            set { SetValue(ref _bindNumericAs, value, "BindNumericAs", ref _bindNumericAsSetCount); }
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

        [AstXNameBinding("Destination", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Destination
        {
            get { return _destination; }
            set { SetValue(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        [AstXNameBinding("ErrorOutput", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ErrorOutput
        {
            get { return _errorOutput; }
            set { SetValue(ref _errorOutput, value, "ErrorOutput", ref _errorOutputSetCount); }
        }

        [AstXNameBinding("LobChunkSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LobChunkSize
        {
            get { return _lobChunkSize; }
            set { SetValue(ref _lobChunkSize, value, "LobChunkSize", ref _lobChunkSizeSetCount); }
        }

        [AstXNameBinding("Timeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Timeout
        {
            get { return _timeout; }
            set { SetValue(ref _timeout, value, "Timeout", ref _timeoutSetCount); }
        }

        [AstXNameBinding("TransactionSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TransactionSize
        {
            get { return _transactionSize; }
            set { SetValue(ref _transactionSize, value, "TransactionSize", ref _transactionSizeSetCount); }
        }

        [AstXNameBinding("UseBatch", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseBatch
        {
            get { return _useBatch; }
            set { SetValue(ref _useBatch, value, "UseBatch", ref _useBatchSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOdbcDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OdbcDestination";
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

            if (attribute.Name == "BindCharColumnAs")
            {
                OdbcCharColumnMapping value;
                if (TryParseValue(attribute, out value))
                {
                    BindCharColumnAs = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BindCharColumnAs");
                return;
            }

            if (attribute.Name == "BindNumericAs")
            {
                OdbcNumericMapping value;
                if (TryParseValue(attribute, out value))
                {
                    BindNumericAs = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BindNumericAs");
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

            if (attribute.Name == "Destination")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Destination = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Destination");
                return;
            }

            if (attribute.Name == "ErrorOutput")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    ErrorOutput = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ErrorOutput");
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

            if (attribute.Name == "Timeout")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    Timeout = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Timeout");
                return;
            }

            if (attribute.Name == "TransactionSize")
            {
                int value;
                if (TryParseValue(attribute, out value))
                {
                    TransactionSize = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TransactionSize");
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
            EmitAttribute(builder, "BindCharColumnAs", BindCharColumnAs, default(OdbcCharColumnMapping));
            EmitAttribute(builder, "BindNumericAs", BindNumericAs, default(OdbcNumericMapping));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, default(int));
            EmitAttribute(builder, "Destination", Destination, null);
            EmitAttribute(builder, "ErrorOutput", ErrorOutput, null);
            EmitAttribute(builder, "LobChunkSize", LobChunkSize, default(int));
            EmitAttribute(builder, "Timeout", Timeout, default(int));
            EmitAttribute(builder, "TransactionSize", TransactionSize, default(int));
            EmitAttribute(builder, "UseBatch", UseBatch, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstOdbcDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(BatchSize, node.BatchSize)
                && Equals(BindCharColumnAs, node.BindCharColumnAs)
                && Equals(BindNumericAs, node.BindNumericAs)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(Destination, node.Destination)
                && Equals(ErrorOutput, node.ErrorOutput)
                && Equals(LobChunkSize, node.LobChunkSize)
                && Equals(Timeout, node.Timeout)
                && Equals(TransactionSize, node.TransactionSize)
                && Equals(UseBatch, node.UseBatch);
        }
    }
}
