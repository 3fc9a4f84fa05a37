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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstExecuteSqlTaskNode : AstTaskNode
    {
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private string _directInput;
        private int _directInputSetCount;
        private VulcanCollection<AstExecuteSqlParameterNode> _parameters;
        private string _sqlCommand;
        private int _sqlCommandSetCount;

        public AstExecuteSqlTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _parameters = CreateCollection<AstExecuteSqlParameterNode>("Parameters");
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
        public string DirectInput
        {
            get { return _directInput; }
            set { SetValue(ref _directInput, value, "DirectInput", ref _directInputSetCount); }
        }

        [AstXNameBinding("Parameter", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstExecuteSqlParameterNode> Parameters
        {
            get { return _parameters; }
        }

        [AstXNameBinding("SqlCommand", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SqlCommand
        {
            get { return _sqlCommand; }
            set { SetValue(ref _sqlCommand, value, "SqlCommand", ref _sqlCommandSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstExecuteSqlTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ExecuteSQL";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "SqlCommand")
            {
                ParseAttributeValue<string>(attribute, "SqlCommand", value => SqlCommand = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "DirectInput", context))
            {
                DirectInput = GetElementText(child);
                child.AddAnnotation(this);
                child.AddAnnotation("DirectInput");
                return;
            }

            if (IsElement(child, "Parameters", context))
            {
                ParseCollection<AstExecuteSqlParameterNode>(child, Parameters, context, elementName => elementName == "Parameter" ? new AstExecuteSqlParameterNode(this) : null);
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
            EmitAttribute(builder, "SqlCommand", SqlCommand, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitTextElement(builder, indentCount, "DirectInput", DirectInput) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Parameters", Parameters) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return DirectInput != null || Parameters.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_parameters != null)
            {
                foreach (AstExecuteSqlParameterNode item in _parameters)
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
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstExecuteSqlTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstExecuteSqlTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DirectInput = DirectInput;
            DuplicateCollection(Parameters, result.Parameters, duplicateMapping);
            result.SqlCommand = SqlCommand;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "DirectInput":
                    return DirectInput;
                case "Parameters":
                    return Parameters;
                case "SqlCommand":
                    return SqlCommand;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DirectInput", DirectInput, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Parameters", Parameters);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SqlCommand", SqlCommand, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstExecuteSqlTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DirectInput, node.DirectInput)
                && CollectionStructureEquals(Parameters, node.Parameters)
                && Equals(SqlCommand, node.SqlCommand);
        }
    }
}
