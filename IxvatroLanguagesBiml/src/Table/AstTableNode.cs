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
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstTableNode : AstNamedNode, IScopeBoundary
    {
        private AstSchemaNode _schema;
        private int _schemaSetCount;
        private string _friendlyName;
        private int _friendlyNameSetCount;
        private VulcanCollection<AstTableColumnBaseNode> _columns;
        private VulcanCollection<AstTableKeyBaseNode> _keys;
        private VulcanCollection<AstTableIndexNode> _indexes;

        public AstTableNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstTableColumnBaseNode>("Columns");
            _keys = CreateCollection<AstTableKeyBaseNode>("Keys");
            _indexes = CreateCollection<AstTableIndexNode>("Indexes");
        }

        [AstXNameBinding("SchemaName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstSchemaNode Schema
        {
            get { return _schema; }
            set
            {
                SetReference(ref _schema, value, "Schema", ref _schemaSetCount);
                OnSchemaChanged();
            }
        }

        partial void OnSchemaChanged();

        [AstXNameBinding("FriendlyName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { SetValue(ref _friendlyName, value, "FriendlyName", ref _friendlyNameSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableColumnNode))]
        [AstXNameBinding("TableReference", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableColumnTableReferenceNode))]
        public VulcanCollection<AstTableColumnBaseNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("PrimaryKey", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTablePrimaryKeyNode))]
        [AstXNameBinding("UniqueKey", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableUniqueKeyNode))]
        [AstXNameBinding("Identity", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableIdentityNode))]
        public VulcanCollection<AstTableKeyBaseNode> Keys
        {
            get { return _keys; }
        }

        [AstXNameBinding("Index", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableIndexNode> Indexes
        {
            get { return _indexes; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }

        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Table";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "SchemaName")
            {
                AddUnboundReference("Schema", attribute, context);
                return;
            }

            if (attribute.Name == "FriendlyName")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    FriendlyName = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FriendlyName");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                ParseCollection(child, Columns, context, CreateAstTableColumnBaseNodeItem);
                return;
            }

            if (IsElement(child, "Keys", context))
            {
                ParseCollection(child, Keys, context, CreateAstTableKeyBaseNodeItem);
                return;
            }

            if (IsElement(child, "Indexes", context))
            {
                ParseCollection(child, Indexes, context, elementName => elementName == "Index" ? new AstTableIndexNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        private AstTableColumnBaseNode CreateAstTableColumnBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Column":
                    return new AstTableColumnNode(this);
                case "TableReference":
                    return new AstTableColumnTableReferenceNode(this);
                default:
                    return null;
            }
        }

        private AstTableKeyBaseNode CreateAstTableKeyBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "PrimaryKey":
                    return new AstTablePrimaryKeyNode(this);
                case "UniqueKey":
                    return new AstTableUniqueKeyNode(this);
                case "Identity":
                    return new AstTableIdentityNode(this);
                default:
                    return null;
            }
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Schema")
            {
                AstSchemaNode referenceValue = LookupReference<AstSchemaNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Schema = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Schema")
            {
                Schema = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "SchemaName", Schema);
            EmitAttribute(builder, "FriendlyName", FriendlyName, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Keys", Keys) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Indexes", Indexes) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Columns.Count > 0 || Keys.Count > 0 || Indexes.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            foreach (AstTableColumnBaseNode item in Columns)
            {
                list.Add(item);
            }
            foreach (AstTableKeyBaseNode item in Keys)
            {
                list.Add(item);
            }
            foreach (AstTableIndexNode item in Indexes)
            {
                list.Add(item);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Schema == null)
            {
                ReportRequired(validationReporter, "Schema");
            }
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTableNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Schema, node.Schema)
                && Equals(FriendlyName, node.FriendlyName)
                && CollectionStructureEquals(Columns, node.Columns)
                && CollectionStructureEquals(Keys, node.Keys)
                && CollectionStructureEquals(Indexes, node.Indexes);
        }
    }
}
