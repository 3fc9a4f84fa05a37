/*
 * Holds a table in the Biml tree and moves it between markup, bound references, copies and
 * serialised forms. Parsing stores plain attributes at once, records the three reference
 * attributes as unbound names, and builds single children and seven collections through
 * per-element factories. BindReference later resolves those names through a symbol table.
 * Emission, JSON output, lookup by name, duplication, merging and structural equality each walk
 * the same properties in a fixed order, so a new property needs a matching entry in every walk.
 * Names not matched here fall through to the base class in parsing, binding and property lookup.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using TableCompressionType = Ixvatro.Utility.Database.Specification.TableCompressionType;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstTableNode : AstNamedNode, IScopeBoundary
    {
        /// <summary>
        /// Each stored property has a backing field paired with an int counter; the setters below
        /// pass both by ref to SetValue, SetReference or SetChild, and no other member of this
        /// class touches the counters.
        /// </summary>
        private AstSchemaNode _schema;
        private int _schemaSetCount;
        private string _friendlyName;
        private int _friendlyNameSetCount;
        /// <summary>
        /// Starts at None, the same default that GetBimlAttributeFragment and GetJson pass for
        /// CompressionType; a change here has to be matched there, or the stored default and the
        /// emitted default would differ.
        /// </summary>
        private TableCompressionType _compressionType = TableCompressionType.None;
        private int _compressionTypeSetCount;
        private string _externalPartitionScheme;
        private int _externalPartitionSchemeSetCount;
        private AstPartitionSchemeNode _partitionScheme;
        private int _partitionSchemeSetCount;
        private AstTableColumnBaseNode _partitionColumn;
        private int _partitionColumnSetCount;
        private AstTableFileGroupBaseNode _fileGroup;
        private int _fileGroupSetCount;
        private AstViewNode _view;
        private int _viewSetCount;
        /// <summary>
        /// The seven collections are created once in the constructor and exposed only through
        /// getter-only properties, so callers can change their contents but never swap the
        /// collection instances.
        /// </summary>
        private VulcanCollection<AstTableColumnBaseNode> _columns;
        private VulcanCollection<AstTableKeyBaseNode> _keys;
        private VulcanCollection<AstTableIndexNode> _indexes;
        private VulcanCollection<AstCheckConstraintNode> _checkConstraints;
        private VulcanCollection<AstTableStaticSourceNode> _staticSources;
        /// <summary>
        /// Starts true, matching the default of true passed when AutoCreateSinglePartition is
        /// written as Biml or JSON.
        /// </summary>
        private bool _autoCreateSinglePartition = true;
        private int _autoCreateSinglePartitionSetCount;
        private VulcanCollection<AstTabularHierarchyNode> _hierarchies;
        private VulcanCollection<AstTabularPartitionNode> _partitions;

        public AstTableNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each name given to CreateCollection is the property name that GetPropertyValue, the
            // Biml collection writer and the JSON writer use for the same collection.
            _columns = CreateCollection<AstTableColumnBaseNode>("Columns");
            _keys = CreateCollection<AstTableKeyBaseNode>("Keys");
            _indexes = CreateCollection<AstTableIndexNode>("Indexes");
            _checkConstraints = CreateCollection<AstCheckConstraintNode>("CheckConstraints");
            _staticSources = CreateCollection<AstTableStaticSourceNode>("StaticSources");
            _hierarchies = CreateCollection<AstTabularHierarchyNode>("Hierarchies");
            _partitions = CreateCollection<AstTabularPartitionNode>("Partitions");
        }

        /// <summary>
        /// Schema is the only binding here whose last argument is true, and Validate reports the
        /// table when Schema is still null.
        /// </summary>
        [AstXNameBinding("SchemaName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstSchemaNode Schema
        {
            get { return _schema; }
            set
            {
                // The reference is stored before the hook runs, so OnSchemaChanged reads the new
                // schema; the schema part of this class then sets the scoped-name prefix from
                // Schema.ScopedName, or to null when Schema is null.
                SetReference(ref _schema, value, "Schema", ref _schemaSetCount);
                OnSchemaChanged();
            }
        }

        /// <summary>
        /// Declared here without a body; the schema part of this class supplies it. Binding,
        /// ForceNull, DuplicateInto and MergeFrom all assign through the Schema setter, so each of
        /// them refreshes the scoped-name prefix too.
        /// </summary>
        partial void OnSchemaChanged();

        [AstXNameBinding("FriendlyName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { SetValue(ref _friendlyName, value, "FriendlyName", ref _friendlyNameSetCount); }
        }

        [AstXNameBinding("CompressionType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TableCompressionType CompressionType
        {
            get { return _compressionType; }
            set { SetValue(ref _compressionType, value, "CompressionType", ref _compressionTypeSetCount); }
        }

        [AstXNameBinding("ExternalPartitionScheme", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ExternalPartitionScheme
        {
            get { return _externalPartitionScheme; }
            set { SetValue(ref _externalPartitionScheme, value, "ExternalPartitionScheme", ref _externalPartitionSchemeSetCount); }
        }

        /// <summary>
        /// Named in markup by PartitionSchemeName; the attribute text is kept as an unbound
        /// reference until BindReference finds an AstPartitionSchemeNode with that name.
        /// </summary>
        [AstXNameBinding("PartitionSchemeName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstPartitionSchemeNode PartitionScheme
        {
            get { return _partitionScheme; }
            set
            {
                SetReference(ref _partitionScheme, value, "PartitionScheme", ref _partitionSchemeSetCount);
                OnPartitionSchemeChanged();
            }
        }

        /// <summary>
        /// Called after the partition scheme is stored, like OnPartitionColumnChanged for the
        /// column; if no part of the class gives these hooks a body, C# drops the calls and the
        /// setters only store the value.
        /// </summary>
        partial void OnPartitionSchemeChanged();

        [AstXNameBinding("PartitionColumnName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstTableColumnBaseNode PartitionColumn
        {
            get { return _partitionColumn; }
            set
            {
                SetReference(ref _partitionColumn, value, "PartitionColumn", ref _partitionColumnSetCount);
                OnPartitionColumnChanged();
            }
        }

        partial void OnPartitionColumnChanged();

        /// <summary>
        /// Two element names share one property: DatabaseFileGroup and ExternalFileGroup each map
        /// to their own subtype, and CreateAstTableFileGroupBaseNodeItem creates the matching node
        /// during parsing.
        /// </summary>
        [AstXNameBinding("DatabaseFileGroup", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDatabaseFileGroupResourceNode))]
        [AstXNameBinding("ExternalFileGroup", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalDatabaseFileGroupResourceNode))]
        public AstTableFileGroupBaseNode FileGroup
        {
            get { return _fileGroup; }
            set { SetChild(ref _fileGroup, value, "FileGroup", ref _fileGroupSetCount); }
        }

        [AstXNameBinding("View", PropertyRole.Definition, SchemaType.Child, false)]
        public AstViewNode View
        {
            get { return _view; }
            set { SetChild(ref _view, value, "View", ref _viewSetCount); }
        }

        /// <summary>
        /// Four element names fill the one Columns collection, each with its own subtype;
        /// CreateAstTableColumnBaseNodeItem switches on the same four names and has to stay in step
        /// with these bindings.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableColumnNode))]
        [AstXNameBinding("TableReference", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableColumnTableReferenceNode))]
        [AstXNameBinding("MultipleColumnTableReference", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMultipleColumnTableReferenceNode))]
        [AstXNameBinding("HashedKey", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableHashedKeyColumnNode))]
        public VulcanCollection<AstTableColumnBaseNode> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// A table may hold any mix of primary, unique and identity keys here; PreferredKey in the
        /// schema part picks among them in the order primary, identity, unique.
        /// </summary>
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

        [AstXNameBinding("CheckConstraint", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCheckConstraintNode> CheckConstraints
        {
            get { return _checkConstraints; }
        }

        [AstXNameBinding("StaticSource", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableStaticSourceNode> StaticSources
        {
            get { return _staticSources; }
        }

        [AstXNameBinding("AutoCreateSinglePartition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AutoCreateSinglePartition
        {
            get { return _autoCreateSinglePartition; }
            set { SetValue(ref _autoCreateSinglePartition, value, "AutoCreateSinglePartition", ref _autoCreateSinglePartitionSetCount); }
        }

        [AstXNameBinding("Hierarchy", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTabularHierarchyNode> Hierarchies
        {
            get { return _hierarchies; }
        }

        [AstXNameBinding("Partition", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTabularPartitionNode> Partitions
        {
            get { return _partitions; }
        }

        /// <summary>
        /// Created once, empty and readonly; items added to it are not written to Biml or JSON and
        /// are not carried over by DuplicateInto or MergeFrom.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }

        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        /// <summary>
        /// Hides the base static with new; as a static it resolves by declared type, not by the
        /// runtime type of a node.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Table";
        }

        /// <summary>
        /// Handles each table attribute and returns at once, so the base parser sees only names not
        /// matched here. Plain values are converted and stored immediately through
        /// ParseAttributeValue. The three reference attributes only record their text with
        /// AddUnboundReference, under the property name that BindReference later checks.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "SchemaName")
            {
                // The attribute is SchemaName, but the record is keyed by "Schema", the property
                // name that BindReference and ForceNull compare against.
                AddUnboundReference("Schema", attribute, context);
                return;
            }

            if (attribute.Name == "FriendlyName")
            {
                ParseAttributeValue<string>(attribute, "FriendlyName", value => FriendlyName = value);
                return;
            }

            if (attribute.Name == "CompressionType")
            {
                ParseAttributeValue<TableCompressionType>(attribute, "CompressionType", value => CompressionType = value);
                return;
            }

            if (attribute.Name == "ExternalPartitionScheme")
            {
                ParseAttributeValue<string>(attribute, "ExternalPartitionScheme", value => ExternalPartitionScheme = value);
                return;
            }

            if (attribute.Name == "PartitionSchemeName")
            {
                AddUnboundReference("PartitionScheme", attribute, context);
                return;
            }

            if (attribute.Name == "PartitionColumnName")
            {
                AddUnboundReference("PartitionColumn", attribute, context);
                return;
            }

            if (attribute.Name == "AutoCreateSinglePartition")
            {
                ParseAttributeValue<bool>(attribute, "AutoCreateSinglePartition", value => AutoCreateSinglePartition = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Routes each child element. The two file-group elements and View become single child
        /// nodes. The wrapper elements Columns, Keys, Indexes, CheckConstraints, StaticSources,
        /// Hierarchies and Partitions have their inner elements parsed into the matching
        /// collection.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "DatabaseFileGroup", context) || IsElement(child, "ExternalFileGroup", context))
            {
                FileGroup = ParseSingleton<AstTableFileGroupBaseNode>(child, "FileGroup", context, CreateAstTableFileGroupBaseNodeItem);
                return;
            }

            if (IsElement(child, "View", context))
            {
                View = ParseSingleton<AstViewNode>(child, "View", context, elementName => new AstViewNode(this));
                return;
            }

            // The factory is called for each element inside the wrapper; a name it does not know
            // yields null, and ParseCollection decides what becomes of that element.
            if (IsElement(child, "Columns", context))
            {
                ParseCollection<AstTableColumnBaseNode>(child, Columns, context, CreateAstTableColumnBaseNodeItem);
                return;
            }

            if (IsElement(child, "Keys", context))
            {
                ParseCollection<AstTableKeyBaseNode>(child, Keys, context, CreateAstTableKeyBaseNodeItem);
                return;
            }

            if (IsElement(child, "Indexes", context))
            {
                // Here the wrapper is plural and the item singular: Indexes holds Index elements,
                // and any other name inside it gets null.
                ParseCollection<AstTableIndexNode>(child, Indexes, context, elementName => elementName == "Index" ? new AstTableIndexNode(this) : null);
                return;
            }

            if (IsElement(child, "CheckConstraints", context))
            {
                ParseCollection<AstCheckConstraintNode>(child, CheckConstraints, context, elementName => elementName == "CheckConstraint" ? new AstCheckConstraintNode(this) : null);
                return;
            }

            if (IsElement(child, "StaticSources", context))
            {
                ParseCollection<AstTableStaticSourceNode>(child, StaticSources, context, elementName => elementName == "StaticSource" ? new AstTableStaticSourceNode(this) : null);
                return;
            }

            if (IsElement(child, "Hierarchies", context))
            {
                ParseCollection<AstTabularHierarchyNode>(child, Hierarchies, context, elementName => elementName == "Hierarchy" ? new AstTabularHierarchyNode(this) : null);
                return;
            }

            if (IsElement(child, "Partitions", context))
            {
                ParseCollection<AstTabularPartitionNode>(child, Partitions, context, elementName => elementName == "Partition" ? new AstTabularPartitionNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Returns null for any name other than the two file-group elements; ParseChild calls it
        /// only after matching one of those two names.
        /// </summary>
        private AstTableFileGroupBaseNode CreateAstTableFileGroupBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "DatabaseFileGroup":
                    return new AstDatabaseFileGroupResourceNode(this);
                case "ExternalFileGroup":
                    return new AstExternalDatabaseFileGroupResourceNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps each of the four column element names to its node type, with this table as parent,
        /// and returns null for an unknown name. Example: a HashedKey element inside Columns
        /// becomes an AstTableHashedKeyColumnNode.
        /// </summary>
        private AstTableColumnBaseNode CreateAstTableColumnBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Column":
                    return new AstTableColumnNode(this);
                case "TableReference":
                    return new AstTableColumnTableReferenceNode(this);
                case "MultipleColumnTableReference":
                    return new AstMultipleColumnTableReferenceNode(this);
                case "HashedKey":
                    return new AstTableHashedKeyColumnNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Example: Keys holding PrimaryKey then Identity yields an AstTablePrimaryKeyNode then an
        /// AstTableIdentityNode, each with this table as parent; other names give null.
        /// </summary>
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

        /// <summary>
        /// Resolves a name recorded by ParseAttribute. A found target is assigned through the
        /// property setter, so Schema also refreshes the scoped-name prefix, and true is returned.
        /// A failed lookup does not return false here: control falls past the other checks, whose
        /// names do not match, into base.BindReference with the same arguments. Example: for
        /// propertyName "Schema" and value "Db.dbo", a null lookup passes the call to the base
        /// class.
        /// </summary>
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

            if (propertyName == "PartitionScheme")
            {
                AstPartitionSchemeNode referenceValue = LookupReference<AstPartitionSchemeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    PartitionScheme = referenceValue;
                    return true;
                }
            }

            if (propertyName == "PartitionColumn")
            {
                AstTableColumnBaseNode referenceValue = LookupReference<AstTableColumnBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    PartitionColumn = referenceValue;
                    return true;
                }
            }

            // Reached for properties this class does not own, and for its own references whose
            // lookup returned null.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clears a reference through its setter, so clearing Schema also clears the scoped-name
        /// prefix. No branch returns, so base.ForceNull always runs as well, with the same property
        /// name and index.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Schema")
            {
                Schema = null;
            }

            if (propertyName == "PartitionScheme")
            {
                PartitionScheme = null;
            }

            if (propertyName == "PartitionColumn")
            {
                PartitionColumn = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Writes the table's attributes after those of the base, in a fixed order. References are
        /// written by name through EmitReferenceAttribute. Plain values are passed with the
        /// defaults null, None and true, the same values their fields start with.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "SchemaName", Schema);
            EmitAttribute(builder, "FriendlyName", FriendlyName, null);
            EmitAttribute(builder, "CompressionType", CompressionType, TableCompressionType.None);
            EmitAttribute(builder, "ExternalPartitionScheme", ExternalPartitionScheme, null);
            EmitReferenceAttribute(builder, "PartitionSchemeName", PartitionScheme);
            EmitReferenceAttribute(builder, "PartitionColumnName", PartitionColumn);
            EmitAttribute(builder, "AutoCreateSinglePartition", AutoCreateSinglePartition, true);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each line calls the emitter first and ORs the earlier result after it, so every
            // child and collection is written even once hasChildren is true; written the other way
            // round, || would skip every emitter after the first that returned true. Example: with
            // FileGroup set, View null and Columns non-empty, FileGroup gives true, View gives
            // false but hasChildren stays true, and Columns is still written.
            hasChildren = EmitChild(builder, indentCount, FileGroup) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, View) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Keys", Keys) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Indexes", Indexes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "CheckConstraints", CheckConstraints) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "StaticSources", StaticSources) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Hierarchies", Hierarchies) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Partitions", Partitions) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Covers the same children as GetBimlChildFragment. Short-circuiting is fine here because
        /// the checks have no side effects: the first non-null child or non-empty collection
        /// answers true.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return FileGroup != null || View != null || Columns.Count > 0 || Keys.Count > 0 || Indexes.Count > 0 || CheckConstraints.Count > 0 || StaticSources.Count > 0 || Hierarchies.Count > 0 || Partitions.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds this table's own nodes to the base list: FileGroup and View when set, then every
        /// item of the seven collections, one collection after another, each in its own order.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (FileGroup != null)
            {
                list.Add(FileGroup);
            }
            if (View != null)
            {
                list.Add(View);
            }
            if (_columns != null)
            {
                foreach (AstTableColumnBaseNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_keys != null)
            {
                foreach (AstTableKeyBaseNode item in _keys)
                {
                    list.Add(item);
                }
            }
            if (_indexes != null)
            {
                foreach (AstTableIndexNode item in _indexes)
                {
                    list.Add(item);
                }
            }
            if (_checkConstraints != null)
            {
                foreach (AstCheckConstraintNode item in _checkConstraints)
                {
                    list.Add(item);
                }
            }
            if (_staticSources != null)
            {
                foreach (AstTableStaticSourceNode item in _staticSources)
                {
                    list.Add(item);
                }
            }
            if (_hierarchies != null)
            {
                foreach (AstTabularHierarchyNode item in _hierarchies)
                {
                    list.Add(item);
                }
            }
            if (_partitions != null)
            {
                foreach (AstTabularPartitionNode item in _partitions)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Runs the base checks first; the only check this class adds is a required-property report
        /// when Schema is null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Schema == null)
            {
                ReportRequired(validationReporter, "Schema");
            }
        }

        /// <summary>
        /// Makes an empty table under the given parent and carries over only the XmlMapping
        /// property and element names; DuplicateInto is the member that copies the table's
        /// properties.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstTableNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// Copies this table into targetItem. The type check comes after base.DuplicateInto, so
        /// when the target is not an AstTableNode the base copy has already been applied before
        /// ArgumentException is thrown. References go through DuplicateReference with
        /// duplicateMapping, children and collections through their duplicate helpers, and plain
        /// values are assigned directly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTableNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Assigning through the setter runs OnSchemaChanged on the copy, so its scoped-name
            // prefix follows whatever schema DuplicateReference returns.
            result.Schema = DuplicateReference(Schema, duplicateMapping);
            result.FriendlyName = FriendlyName;
            result.CompressionType = CompressionType;
            result.ExternalPartitionScheme = ExternalPartitionScheme;
            result.PartitionScheme = DuplicateReference(PartitionScheme, duplicateMapping);
            result.PartitionColumn = DuplicateReference(PartitionColumn, duplicateMapping);
            result.FileGroup = DuplicateChild(FileGroup, duplicateMapping);
            result.View = DuplicateChild(View, duplicateMapping);
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            DuplicateCollection(Keys, result.Keys, duplicateMapping);
            DuplicateCollection(Indexes, result.Indexes, duplicateMapping);
            DuplicateCollection(CheckConstraints, result.CheckConstraints, duplicateMapping);
            DuplicateCollection(StaticSources, result.StaticSources, duplicateMapping);
            result.AutoCreateSinglePartition = AutoCreateSinglePartition;
            DuplicateCollection(Hierarchies, result.Hierarchies, duplicateMapping);
            DuplicateCollection(Partitions, result.Partitions, duplicateMapping);
        }

        /// <summary>
        /// Overwrites this table's attributes and references with those of frameworkItem, nulls
        /// included: a source without a Schema clears this table's Schema and its prefix. The cast
        /// throws InvalidCastException when frameworkItem is not an AstTableNode. Each child is
        /// passed to MergeChild along with this table's current child, and the result is assigned
        /// back; collections go to MergeCollection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTableNode)frameworkItem;
            Schema = node.Schema;
            FriendlyName = node.FriendlyName;
            CompressionType = node.CompressionType;
            ExternalPartitionScheme = node.ExternalPartitionScheme;
            PartitionScheme = node.PartitionScheme;
            PartitionColumn = node.PartitionColumn;
            FileGroup = MergeChild(FileGroup, node.FileGroup, unboundReferences, mergeBoundXObjects);
            View = MergeChild(View, node.View, unboundReferences, mergeBoundXObjects);
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            MergeCollection(Keys, node.Keys, unboundReferences, mergeBoundXObjects);
            MergeCollection(Indexes, node.Indexes, unboundReferences, mergeBoundXObjects);
            MergeCollection(CheckConstraints, node.CheckConstraints, unboundReferences, mergeBoundXObjects);
            MergeCollection(StaticSources, node.StaticSources, unboundReferences, mergeBoundXObjects);
            AutoCreateSinglePartition = node.AutoCreateSinglePartition;
            MergeCollection(Hierarchies, node.Hierarchies, unboundReferences, mergeBoundXObjects);
            MergeCollection(Partitions, node.Partitions, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Calls one helper for each attribute, reference and single child, and each helper gets
        /// the requested propertyName next to its own name; the seven collections have no entry
        /// here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // For a reference, the second argument is the property name and the third is the
            // attribute name it uses in markup, here Schema and SchemaName.
            EmitReferenceXml(propertyName, "Schema", "SchemaName", Schema);
            EmitAttributeXml(propertyName, "FriendlyName", FriendlyName);
            EmitAttributeXml(propertyName, "CompressionType", CompressionType);
            EmitAttributeXml(propertyName, "ExternalPartitionScheme", ExternalPartitionScheme);
            EmitReferenceXml(propertyName, "PartitionScheme", "PartitionSchemeName", PartitionScheme);
            EmitReferenceXml(propertyName, "PartitionColumn", "PartitionColumnName", PartitionColumn);
            EmitAttributeXml(propertyName, "AutoCreateSinglePartition", AutoCreateSinglePartition);
            EmitChildXml(propertyName, "FileGroup", FileGroup);
            EmitChildXml(propertyName, "View", View);
        }

        /// <summary>
        /// Maps each property name to its value, using the same names given to CreateCollection and
        /// to the JSON writer; the base class answers any other name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Schema":
                    return Schema;
                case "FriendlyName":
                    return FriendlyName;
                case "CompressionType":
                    return CompressionType;
                case "ExternalPartitionScheme":
                    return ExternalPartitionScheme;
                case "PartitionScheme":
                    return PartitionScheme;
                case "PartitionColumn":
                    return PartitionColumn;
                case "FileGroup":
                    return FileGroup;
                case "View":
                    return View;
                case "Columns":
                    return Columns;
                case "Keys":
                    return Keys;
                case "Indexes":
                    return Indexes;
                case "CheckConstraints":
                    return CheckConstraints;
                case "StaticSources":
                    return StaticSources;
                case "AutoCreateSinglePartition":
                    return AutoCreateSinglePartition;
                case "Hierarchies":
                    return Hierarchies;
                case "Partitions":
                    return Partitions;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Writes the table's properties after the base ones, in the same order that DuplicateInto
        /// copies them. References go through AppendJsonReference, plain values carry the defaults
        /// null, None and true, and children and collections receive all of the caller's include
        /// flags.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Schema", Schema);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FriendlyName", FriendlyName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionType", CompressionType, TableCompressionType.None);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExternalPartitionScheme", ExternalPartitionScheme, null);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "PartitionScheme", PartitionScheme);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "PartitionColumn", PartitionColumn);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FileGroup", FileGroup);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "View", View);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Keys", Keys);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Indexes", Indexes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CheckConstraints", CheckConstraints);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "StaticSources", StaticSources);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AutoCreateSinglePartition", AutoCreateSinglePartition, true);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Hierarchies", Hierarchies);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Partitions", Partitions);
        }

        /// <summary>
        /// Compares two tables field by field after the type test and the base comparison.
        /// References use ReferenceStructureEquals, plain values use Equals, and children and
        /// collections use their structural helpers. Because &amp;&amp; stops at the first
        /// difference, two tables that differ only in CompressionType fail at the third test and
        /// return false.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstTableNode;
            // A null value, or a value of another type, fails the as cast and returns false before
            // the base comparison runs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Schema, node.Schema)
                && Equals(FriendlyName, node.FriendlyName)
                && Equals(CompressionType, node.CompressionType)
                && Equals(ExternalPartitionScheme, node.ExternalPartitionScheme)
                && ReferenceStructureEquals(PartitionScheme, node.PartitionScheme)
                && ReferenceStructureEquals(PartitionColumn, node.PartitionColumn)
                && ChildStructureEquals(FileGroup, node.FileGroup)
                && ChildStructureEquals(View, node.View)
                && CollectionStructureEquals(Columns, node.Columns)
                && CollectionStructureEquals(Keys, node.Keys)
                && CollectionStructureEquals(Indexes, node.Indexes)
                && CollectionStructureEquals(CheckConstraints, node.CheckConstraints)
                && CollectionStructureEquals(StaticSources, node.StaticSources)
                && Equals(AutoCreateSinglePartition, node.AutoCreateSinglePartition)
                && CollectionStructureEquals(Hierarchies, node.Hierarchies)
                && CollectionStructureEquals(Partitions, node.Partitions);
        }
    }
}
