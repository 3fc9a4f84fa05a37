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
using Ixvatro.Languages.Biml.Tabular;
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
        private VulcanCollection<AstTableIndexNode> _allMergedIndexes;
        private VulcanCollection<AstTableKeyBaseNode> _allMergedKeys;
        private VulcanCollection<AstTableColumnBaseNode> _allRelationalColumns;
        private string _compressionType;
        private int _compressionTypeSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private string _externalPartitionScheme;
        private int _externalPartitionSchemeSetCount;
        private string _fileGroup;
        private int _fileGroupSetCount;
        private string _preferredKey;
        private int _preferredKeySetCount;
        private string _view;
        private int _viewSetCount;

        public AstTableNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstTableColumnBaseNode>("Columns");
            _keys = CreateCollection<AstTableKeyBaseNode>("Keys");
            _indexes = CreateCollection<AstTableIndexNode>("Indexes");
            _allMergedIndexes = CreateCollection<AstTableIndexNode>("AllMergedIndexes");
            _allMergedKeys = CreateCollection<AstTableKeyBaseNode>("AllMergedKeys");
            _allRelationalColumns = CreateCollection<AstTableColumnBaseNode>("AllRelationalColumns");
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

        [AstXNameBinding("Index", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableIndexNode> AllMergedIndexes
        {
            get { return _allMergedIndexes; }
        }

        [AstXNameBinding("PrimaryKey", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTablePrimaryKeyNode))]
        [AstXNameBinding("UniqueKey", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableUniqueKeyNode))]
        [AstXNameBinding("Identity", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableIdentityNode))]
        public VulcanCollection<AstTableKeyBaseNode> AllMergedKeys
        {
            get { return _allMergedKeys; }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableColumnNode))]
        [AstXNameBinding("TableReference", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableColumnTableReferenceNode))]
        public VulcanCollection<AstTableColumnBaseNode> AllRelationalColumns
        {
            get { return _allRelationalColumns; }
        }

        [AstXNameBinding("CompressionType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CompressionType
        {
            get { return _compressionType; }
            set { SetValue(ref _compressionType, value, "CompressionType", ref _compressionTypeSetCount); }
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

        [AstXNameBinding("ExternalPartitionScheme", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ExternalPartitionScheme
        {
            get { return _externalPartitionScheme; }
            set { SetValue(ref _externalPartitionScheme, value, "ExternalPartitionScheme", ref _externalPartitionSchemeSetCount); }
        }

        [AstXNameBinding("FileGroup", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileGroup
        {
            get { return _fileGroup; }
            set { SetValue(ref _fileGroup, value, "FileGroup", ref _fileGroupSetCount); }
        }

        [AstXNameBinding("PreferredKey", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PreferredKey
        {
            get { return _preferredKey; }
            set { SetValue(ref _preferredKey, value, "PreferredKey", ref _preferredKeySetCount); }
        }

        [AstXNameBinding("View", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string View
        {
            get { return _view; }
            set { SetValue(ref _view, value, "View", ref _viewSetCount); }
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

            if (attribute.Name == "CompressionType")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    CompressionType = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("CompressionType");
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "ExternalPartitionScheme")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    ExternalPartitionScheme = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("ExternalPartitionScheme");
                return;
            }

            if (attribute.Name == "FileGroup")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    FileGroup = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("FileGroup");
                return;
            }

            if (attribute.Name == "PreferredKey")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    PreferredKey = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("PreferredKey");
                return;
            }

            if (attribute.Name == "View")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    View = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("View");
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

            if (IsElement(child, "AllMergedIndexes", context))
            {
                ParseCollection(child, AllMergedIndexes, context, elementName => elementName == "Index" ? new AstTableIndexNode(this) : null);
                return;
            }

            if (IsElement(child, "AllMergedKeys", context))
            {
                ParseCollection(child, AllMergedKeys, context, CreateAstTableKeyBaseNodeItem);
                return;
            }

            if (IsElement(child, "AllRelationalColumns", context))
            {
                ParseCollection(child, AllRelationalColumns, context, CreateAstTableColumnBaseNodeItem);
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
            if (propertyName == "Schema")
            {
                Schema = null;
            }

            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "SchemaName", Schema);
            EmitAttribute(builder, "FriendlyName", FriendlyName, null);
            EmitAttribute(builder, "CompressionType", CompressionType, null);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "ExternalPartitionScheme", ExternalPartitionScheme, null);
            EmitAttribute(builder, "FileGroup", FileGroup, null);
            EmitAttribute(builder, "PreferredKey", PreferredKey, null);
            EmitAttribute(builder, "View", View, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Keys", Keys) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Indexes", Indexes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "AllMergedIndexes", AllMergedIndexes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "AllMergedKeys", AllMergedKeys) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "AllRelationalColumns", AllRelationalColumns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Columns.Count > 0 || Keys.Count > 0 || Indexes.Count > 0 || AllMergedIndexes.Count > 0 || AllMergedKeys.Count > 0 || AllRelationalColumns.Count > 0 || base.HasAnyBimlChildNodes();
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
            foreach (AstTableIndexNode item in AllMergedIndexes)
            {
                list.Add(item);
            }
            foreach (AstTableKeyBaseNode item in AllMergedKeys)
            {
                list.Add(item);
            }
            foreach (AstTableColumnBaseNode item in AllRelationalColumns)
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
                && CollectionStructureEquals(Indexes, node.Indexes)
                && CollectionStructureEquals(AllMergedIndexes, node.AllMergedIndexes)
                && CollectionStructureEquals(AllMergedKeys, node.AllMergedKeys)
                && CollectionStructureEquals(AllRelationalColumns, node.AllRelationalColumns)
                && Equals(CompressionType, node.CompressionType)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(ExternalPartitionScheme, node.ExternalPartitionScheme)
                && Equals(FileGroup, node.FileGroup)
                && Equals(PreferredKey, node.PreferredKey)
                && Equals(View, node.View);
        }
    }
}
