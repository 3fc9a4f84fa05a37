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
    public partial class AstSendMailTaskNode : AstTaskNode
    {
        private string _bccLine;
        private int _bccLineSetCount;
        private string _cCLine;
        private int _cCLineSetCount;
        private string _fromLine;
        private int _fromLineSetCount;
        private SendMailTaskPriority _priority;
        private int _prioritySetCount;
        private AstConnectionBaseNode _smtpConnection;
        private int _smtpConnectionSetCount;
        private string _source;
        private int _sourceSetCount;
        private string _subject;
        private int _subjectSetCount;
        private string _toLine;
        private int _toLineSetCount;

        public AstSendMailTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("BccLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BccLine
        {
            get { return _bccLine; }
            set { SetValue(ref _bccLine, value, "BccLine", ref _bccLineSetCount); }
        }

        [AstXNameBinding("CCLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CCLine
        {
            get { return _cCLine; }
            set { SetValue(ref _cCLine, value, "CCLine", ref _cCLineSetCount); }
        }

        [AstXNameBinding("FromLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FromLine
        {
            get { return _fromLine; }
            set { SetValue(ref _fromLine, value, "FromLine", ref _fromLineSetCount); }
        }

        [AstXNameBinding("Priority", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SendMailTaskPriority Priority
        {
            get { return _priority; }
            set { SetValue(ref _priority, value, "Priority", ref _prioritySetCount); }
        }

        [AstXNameBinding("SmtpConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode SmtpConnection
        {
            get { return _smtpConnection; }
            set
            {
                SetReference(ref _smtpConnection, value, "SmtpConnection", ref _smtpConnectionSetCount);
                OnSmtpConnectionChanged();
            }
        }

        partial void OnSmtpConnectionChanged();

        [AstXNameBinding("Source", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Source
        {
            get { return _source; }
            set { SetValue(ref _source, value, "Source", ref _sourceSetCount); }
        }

        [AstXNameBinding("Subject", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Subject
        {
            get { return _subject; }
            set { SetValue(ref _subject, value, "Subject", ref _subjectSetCount); }
        }

        [AstXNameBinding("ToLine", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ToLine
        {
            get { return _toLine; }
            set { SetValue(ref _toLine, value, "ToLine", ref _toLineSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstSendMailTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "SendMailTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "BccLine")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    BccLine = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("BccLine");
                return;
            }

            if (attribute.Name == "CCLine")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    CCLine = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("CCLine");
                return;
            }

            if (attribute.Name == "FromLine")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    FromLine = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FromLine");
                return;
            }

            if (attribute.Name == "Priority")
            {
                SendMailTaskPriority value;
                if (TryParseValue(attribute, out value))
                {
                    Priority = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Priority");
                return;
            }

            if (attribute.Name == "SmtpConnectionName")
            {
                AddUnboundReference("SmtpConnection", attribute, context);
                return;
            }

            if (attribute.Name == "Source")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Source = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Source");
                return;
            }

            if (attribute.Name == "Subject")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Subject = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Subject");
                return;
            }

            if (attribute.Name == "ToLine")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    ToLine = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ToLine");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "SmtpConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    SmtpConnection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "SmtpConnection")
            {
                SmtpConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BccLine", BccLine, null);
            EmitAttribute(builder, "CCLine", CCLine, null);
            EmitAttribute(builder, "FromLine", FromLine, null);
            EmitAttribute(builder, "Priority", Priority, default(SendMailTaskPriority));
            EmitReferenceAttribute(builder, "SmtpConnectionName", SmtpConnection);
            EmitAttribute(builder, "Source", Source, null);
            EmitAttribute(builder, "Subject", Subject, null);
            EmitAttribute(builder, "ToLine", ToLine, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstSendMailTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(BccLine, node.BccLine)
                && Equals(CCLine, node.CCLine)
                && Equals(FromLine, node.FromLine)
                && Equals(Priority, node.Priority)
                && ReferenceStructureEquals(SmtpConnection, node.SmtpConnection)
                && Equals(Source, node.Source)
                && Equals(Subject, node.Subject)
                && Equals(ToLine, node.ToLine);
        }
    }
}
