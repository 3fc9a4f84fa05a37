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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstTransferLoginsTaskNode : AstTaskNode
    {
        private bool _copySids;
        private int _copySidsSetCount;
        private AstConnectionBaseNode _destinationConnection;
        private int _destinationConnectionSetCount;
        private TransferLoginsTaskLoginsToTransfer _loginsToTransfer;
        private int _loginsToTransferSetCount;
        private AstConnectionBaseNode _sourceConnection;
        private int _sourceConnectionSetCount;

        public AstTransferLoginsTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("CopySids", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopySids
        {
            get { return _copySids; }
            set { SetValue(ref _copySids, value, "CopySids", ref _copySidsSetCount); }
        }

        [AstXNameBinding("DestinationConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode DestinationConnection
        {
            get { return _destinationConnection; }
            set
            {
                SetReference(ref _destinationConnection, value, "DestinationConnection", ref _destinationConnectionSetCount);
                OnDestinationConnectionChanged();
            }
        }

        partial void OnDestinationConnectionChanged();

        [AstXNameBinding("LoginsToTransfer", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransferLoginsTaskLoginsToTransfer LoginsToTransfer
        {
            get { return _loginsToTransfer; }
            set { SetValue(ref _loginsToTransfer, value, "LoginsToTransfer", ref _loginsToTransferSetCount); }
        }

        [AstXNameBinding("SourceConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode SourceConnection
        {
            get { return _sourceConnection; }
            set
            {
                SetReference(ref _sourceConnection, value, "SourceConnection", ref _sourceConnectionSetCount);
                OnSourceConnectionChanged();
            }
        }

        partial void OnSourceConnectionChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTransferLoginsTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "TransferLoginsTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CopySids")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    CopySids = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("CopySids");
                return;
            }

            if (attribute.Name == "DestinationConnectionName")
            {
                AddUnboundReference("DestinationConnection", attribute, context);
                return;
            }

            if (attribute.Name == "LoginsToTransfer")
            {
                TransferLoginsTaskLoginsToTransfer value;
                if (TryParseValue(attribute, out value))
                {
                    LoginsToTransfer = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("LoginsToTransfer");
                return;
            }

            if (attribute.Name == "SourceConnectionName")
            {
                AddUnboundReference("SourceConnection", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "DestinationConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    DestinationConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "SourceConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    SourceConnection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "DestinationConnection")
            {
                DestinationConnection = null;
            }

            if (propertyName == "SourceConnection")
            {
                SourceConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "CopySids", CopySids, default(bool));
            EmitReferenceAttribute(builder, "DestinationConnectionName", DestinationConnection);
            EmitAttribute(builder, "LoginsToTransfer", LoginsToTransfer, default(TransferLoginsTaskLoginsToTransfer));
            EmitReferenceAttribute(builder, "SourceConnectionName", SourceConnection);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTransferLoginsTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(CopySids, node.CopySids)
                && ReferenceStructureEquals(DestinationConnection, node.DestinationConnection)
                && Equals(LoginsToTransfer, node.LoginsToTransfer)
                && ReferenceStructureEquals(SourceConnection, node.SourceConnection);
        }
    }
}
