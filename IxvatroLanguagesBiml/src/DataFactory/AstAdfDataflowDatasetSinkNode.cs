/*
 * Models a dataset sink node in a dataflow. It holds a reference to an upstream output stream,
 * write-permission flags, a table action, duplicate-column switches, column mappings, and lists of
 * pre- and post-SQL scripts. Markup comes in through ParseAttribute and ParseChild. The
 * InputStreamName attribute is only recorded as unbound at parse time and is resolved later by
 * BindReference against a symbol table. The same state goes back out as Biml, as JSON and per
 * property. Copying runs DuplicateHusk and then DuplicateInto, while MergeFrom overwrites this
 * node from another sink node.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataflowDatasetSinkNode : AstAdfDataflowDatasetBaseNode
    {
        /// <summary>
        /// Holds the resolved stream node, not its name; it stays null until BindReference finds a
        /// match or a caller assigns InputStream, and Validate reports it as required while it is
        /// null.
        /// </summary>
        private AstAdfDataflowOutputStreamNode _inputStream;
        /// <summary>
        /// Each scalar field below has a matching _xxxSetCount counter that is passed by ref to
        /// SetReference or SetValue together with that field; keep the pairs together when adding a
        /// property.
        /// </summary>
        private int _inputStreamSetCount;
        private bool _allowDelete;
        private int _allowDeleteSetCount;
        /// <summary>
        /// AllowInsert is the only flag that starts as true, so the Biml and JSON emitters pass
        /// true as its default; changing this initializer means changing those arguments as well.
        /// </summary>
        private bool _allowInsert = true;
        private int _allowInsertSetCount;
        private bool _allowUpdate;
        private int _allowUpdateSetCount;
        private bool _allowUpsert;
        private int _allowUpsertSetCount;
        /// <summary>
        /// None is the starting table action and is also the default value passed for TableAction
        /// in GetBimlAttributeFragment and GetJson.
        /// </summary>
        private AdfDataflowSinkTableAction _tableAction = AdfDataflowSinkTableAction.None;
        private int _tableActionSetCount;
        private bool _skipDuplicateInputColumns;
        private int _skipDuplicateInputColumnsSetCount;
        private bool _skipDuplicateOutputColumns;
        private int _skipDuplicateOutputColumnsSetCount;
        /// <summary>
        /// Column mappings are framework nodes kept in a named collection, whereas the two script
        /// lists below hold plain strings and are not nodes.
        /// </summary>
        private VulcanCollection<AstAdfColumnMappingKeyValueNode> _columnMappings;
        private System.Collections.ObjectModel.ObservableCollection<string> _preSqlScripts;
        private System.Collections.ObjectModel.ObservableCollection<string> _postSqlScripts;

        public AstAdfDataflowDatasetSinkNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name given here is the same one GetPropertyValue and GetJson use for this
            // collection.
            _columnMappings = CreateCollection<AstAdfColumnMappingKeyValueNode>("ColumnMappings");
            _preSqlScripts = new System.Collections.ObjectModel.ObservableCollection<string>();
            _postSqlScripts = new System.Collections.ObjectModel.ObservableCollection<string>();
        }

        [AstXNameBinding("InputStreamName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAdfDataflowOutputStreamNode InputStream
        {
            get { return _inputStream; }
            set
            {
                // The setter runs the hook only after SetReference, so the hook sees the new value
                // in _inputStream; MergeFrom, DuplicateInto, BindReference and ForceNull all go
                // through this setter.
                SetReference(ref _inputStream, value, "InputStream", ref _inputStreamSetCount);
                OnInputStreamChanged();
            }
        }

        /// <summary>
        /// A C# partial method returns void and may be left without a body, in which case the call
        /// in the setter has no effect.
        /// </summary>
        partial void OnInputStreamChanged();

        [AstXNameBinding("AllowDelete", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AllowDelete
        {
            get { return _allowDelete; }
            set { SetValue(ref _allowDelete, value, "AllowDelete", ref _allowDeleteSetCount); }
        }

        [AstXNameBinding("AllowInsert", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AllowInsert
        {
            get { return _allowInsert; }
            set { SetValue(ref _allowInsert, value, "AllowInsert", ref _allowInsertSetCount); }
        }

        [AstXNameBinding("AllowUpdate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AllowUpdate
        {
            get { return _allowUpdate; }
            set { SetValue(ref _allowUpdate, value, "AllowUpdate", ref _allowUpdateSetCount); }
        }

        [AstXNameBinding("AllowUpsert", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AllowUpsert
        {
            get { return _allowUpsert; }
            set { SetValue(ref _allowUpsert, value, "AllowUpsert", ref _allowUpsertSetCount); }
        }

        [AstXNameBinding("TableAction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AdfDataflowSinkTableAction TableAction
        {
            get { return _tableAction; }
            set { SetValue(ref _tableAction, value, "TableAction", ref _tableActionSetCount); }
        }

        [AstXNameBinding("SkipDuplicateInputColumns", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SkipDuplicateInputColumns
        {
            get { return _skipDuplicateInputColumns; }
            set { SetValue(ref _skipDuplicateInputColumns, value, "SkipDuplicateInputColumns", ref _skipDuplicateInputColumnsSetCount); }
        }

        [AstXNameBinding("SkipDuplicateOutputColumns", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SkipDuplicateOutputColumns
        {
            get { return _skipDuplicateOutputColumns; }
            set { SetValue(ref _skipDuplicateOutputColumns, value, "SkipDuplicateOutputColumns", ref _skipDuplicateOutputColumnsSetCount); }
        }

        [AstXNameBinding("ColumnMapping", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfColumnMappingKeyValueNode> ColumnMappings
        {
            get { return _columnMappings; }
        }

        [AstXNameBinding("PreSqlScript", PropertyRole.Definition, SchemaType.Child, false)]
        public System.Collections.ObjectModel.ObservableCollection<string> PreSqlScripts
        {
            get { return _preSqlScripts; }
        }

        [AstXNameBinding("PostSqlScript", PropertyRole.Definition, SchemaType.Child, false)]
        public System.Collections.ObjectModel.ObservableCollection<string> PostSqlScripts
        {
            get { return _postSqlScripts; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowDatasetSinkNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DatasetSink";
        }

        /// <summary>
        /// Checks attribute names one at a time and returns as soon as one matches; any name not
        /// listed here falls through to the base parser, so inherited attributes are still read.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "InputStreamName")
            {
                // The stream name cannot be resolved while parsing because the target node may not
                // exist yet, so it is stored as an unbound reference under the property name
                // InputStream and bound later in BindReference.
                AddUnboundReference("InputStream", attribute, context);
                return;
            }

            if (attribute.Name == "AllowDelete")
            {
                ParseAttributeValue<bool>(attribute, "AllowDelete", value => AllowDelete = value);
                return;
            }

            if (attribute.Name == "AllowInsert")
            {
                ParseAttributeValue<bool>(attribute, "AllowInsert", value => AllowInsert = value);
                return;
            }

            if (attribute.Name == "AllowUpdate")
            {
                ParseAttributeValue<bool>(attribute, "AllowUpdate", value => AllowUpdate = value);
                return;
            }

            if (attribute.Name == "AllowUpsert")
            {
                ParseAttributeValue<bool>(attribute, "AllowUpsert", value => AllowUpsert = value);
                return;
            }

            if (attribute.Name == "TableAction")
            {
                // Parsed with the enum type so the text maps onto an AdfDataflowSinkTableAction
                // member rather than a bool.
                ParseAttributeValue<AdfDataflowSinkTableAction>(attribute, "TableAction", value => TableAction = value);
                return;
            }

            if (attribute.Name == "SkipDuplicateInputColumns")
            {
                ParseAttributeValue<bool>(attribute, "SkipDuplicateInputColumns", value => SkipDuplicateInputColumns = value);
                return;
            }

            if (attribute.Name == "SkipDuplicateOutputColumns")
            {
                ParseAttributeValue<bool>(attribute, "SkipDuplicateOutputColumns", value => SkipDuplicateOutputColumns = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Reads the three wrapper elements; ColumnMappings produces child nodes, while the two
        /// script wrappers produce string lists.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ColumnMappings", context))
            {
                // The factory returns a new mapping node only for ColumnMapping elements and null
                // for any other element name, with this node as the parent of each new mapping.
                ParseCollection<AstAdfColumnMappingKeyValueNode>(child, ColumnMappings, context, elementName => elementName == "ColumnMapping" ? new AstAdfColumnMappingKeyValueNode(this) : null);
                return;
            }

            if (IsElement(child, "PreSqlScripts", context))
            {
                ParseValueList(child, PreSqlScripts);
                return;
            }

            if (IsElement(child, "PostSqlScripts", context))
            {
                ParseValueList(child, PostSqlScripts);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Resolves the deferred InputStreamName reference; the result is true only when
        /// LookupReference finds a stream node. A failed lookup falls through to the base binder,
        /// and so do other property names.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "InputStream")
            {
                AstAdfDataflowOutputStreamNode referenceValue = LookupReference<AstAdfDataflowOutputStreamNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    InputStream = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Only InputStream is a reference here, so it is the only property this override
            // clears; base.ForceNull still runs for every property name, including this one.
            if (propertyName == "InputStream")
            {
                InputStream = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Base attributes are written first, so inherited attributes come before this node's own
        /// in the output.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "InputStreamName", InputStream);
            // The last argument of each call is the property's initial value, which keeps these
            // defaults in step with the field initializers above.
            EmitAttribute(builder, "AllowDelete", AllowDelete, default(bool));
            EmitAttribute(builder, "AllowInsert", AllowInsert, true);
            EmitAttribute(builder, "AllowUpdate", AllowUpdate, default(bool));
            EmitAttribute(builder, "AllowUpsert", AllowUpsert, default(bool));
            EmitAttribute(builder, "TableAction", TableAction, AdfDataflowSinkTableAction.None);
            EmitAttribute(builder, "SkipDuplicateInputColumns", SkipDuplicateInputColumns, default(bool));
            EmitAttribute(builder, "SkipDuplicateOutputColumns", SkipDuplicateOutputColumns, default(bool));
        }

        /// <summary>
        /// Each Emit call is placed to the left of the || so it always runs; with the operands
        /// swapped, short-circuiting would skip every later collection once hasChildren was true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "ColumnMappings", ColumnMappings) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "PreSqlScripts", "PreSqlScript", PreSqlScripts) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "PostSqlScripts", "PostSqlScript", PostSqlScripts) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Mirrors GetBimlChildFragment, so any non-empty list, or child content from the base,
        /// counts as having children; for example, one PostSqlScript with no mappings gives true.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ColumnMappings.Count > 0 || PreSqlScripts.Count > 0 || PostSqlScripts.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds each column mapping to the base list because mappings are nodes owned by this sink;
        /// the script strings are not nodes and are left out.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columnMappings != null)
            {
                foreach (AstAdfColumnMappingKeyValueNode item in _columnMappings)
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
            if (InputStream == null)
            {
                ReportRequired(validationReporter, "InputStream");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAdfDataflowDatasetSinkNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowDatasetSinkNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DuplicateReference is given the mapping from originals to copies, so the duplicate's
            // InputStream can be redirected to a copied stream.
            result.InputStream = DuplicateReference(InputStream, duplicateMapping);
            result.AllowDelete = AllowDelete;
            result.AllowInsert = AllowInsert;
            result.AllowUpdate = AllowUpdate;
            result.AllowUpsert = AllowUpsert;
            result.TableAction = TableAction;
            result.SkipDuplicateInputColumns = SkipDuplicateInputColumns;
            result.SkipDuplicateOutputColumns = SkipDuplicateOutputColumns;
            DuplicateCollection(ColumnMappings, result.ColumnMappings, duplicateMapping);
            // The target lists are cleared before copying so the result matches this node exactly
            // instead of appending to scripts that were already there.
            result.PreSqlScripts.Clear();
            foreach (string script in PreSqlScripts) result.PreSqlScripts.Add(script);
            result.PostSqlScripts.Clear();
            foreach (string script in PostSqlScripts) result.PostSqlScripts.Add(script);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so merging from a node of another type throws InvalidCastException
            // after the base merge has already run.
            var node = (AstAdfDataflowDatasetSinkNode)frameworkItem;
            // The reference object itself is taken from the other node, so both nodes then point
            // at the same stream instance.
            InputStream = node.InputStream;
            AllowDelete = node.AllowDelete;
            AllowInsert = node.AllowInsert;
            AllowUpdate = node.AllowUpdate;
            AllowUpsert = node.AllowUpsert;
            TableAction = node.TableAction;
            SkipDuplicateInputColumns = node.SkipDuplicateInputColumns;
            SkipDuplicateOutputColumns = node.SkipDuplicateOutputColumns;
            MergeCollection(ColumnMappings, node.ColumnMappings, unboundReferences, mergeBoundXObjects);
            PreSqlScripts.Clear();
            foreach (string script in node.PreSqlScripts) PreSqlScripts.Add(script);
            PostSqlScripts.Clear();
            foreach (string script in node.PostSqlScripts) PostSqlScripts.Add(script);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "InputStream", "InputStreamName", InputStream);
            EmitAttributeXml(propertyName, "AllowDelete", AllowDelete);
            EmitAttributeXml(propertyName, "AllowInsert", AllowInsert);
            EmitAttributeXml(propertyName, "AllowUpdate", AllowUpdate);
            EmitAttributeXml(propertyName, "AllowUpsert", AllowUpsert);
            EmitAttributeXml(propertyName, "TableAction", TableAction);
            EmitAttributeXml(propertyName, "SkipDuplicateInputColumns", SkipDuplicateInputColumns);
            EmitAttributeXml(propertyName, "SkipDuplicateOutputColumns", SkipDuplicateOutputColumns);
            EmitValueListXml(propertyName, "PreSqlScripts", "PreSqlScript", PreSqlScripts);
            EmitValueListXml(propertyName, "PostSqlScripts", "PostSqlScript", PostSqlScripts);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "InputStream":
                    return InputStream;
                case "AllowDelete":
                    return AllowDelete;
                case "AllowInsert":
                    return AllowInsert;
                case "AllowUpdate":
                    return AllowUpdate;
                case "AllowUpsert":
                    return AllowUpsert;
                case "TableAction":
                    return TableAction;
                case "SkipDuplicateInputColumns":
                    return SkipDuplicateInputColumns;
                case "SkipDuplicateOutputColumns":
                    return SkipDuplicateOutputColumns;
                case "ColumnMappings":
                    return ColumnMappings;
                case "PreSqlScripts":
                    return PreSqlScripts;
                case "PostSqlScripts":
                    return PostSqlScripts;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "InputStream", InputStream);
            // The defaults given match those in GetBimlAttributeFragment, so includeDefaultValues
            // compares against the same values as the Biml output.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AllowDelete", AllowDelete, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AllowInsert", AllowInsert, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AllowUpdate", AllowUpdate, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AllowUpsert", AllowUpsert, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TableAction", TableAction, AdfDataflowSinkTableAction.None);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SkipDuplicateInputColumns", SkipDuplicateInputColumns, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SkipDuplicateOutputColumns", SkipDuplicateOutputColumns, default(bool));
            // ColumnMappings and both script lists go through AppendJsonCollection together with
            // includeEmptyCollections.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ColumnMappings", ColumnMappings);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PreSqlScripts", PreSqlScripts);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PostSqlScripts", PostSqlScripts);
        }

        /// <summary>
        /// Structural equality is false for null or for a different type, then requires base
        /// equality and equal values for each property in turn.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataflowDatasetSinkNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The script lists use SequenceEqual with default string equality, which is order- and
            // case-sensitive; for example, ["a","b"] compared with ["b","a"] returns false.
            return ReferenceStructureEquals(InputStream, node.InputStream)
                && Equals(AllowDelete, node.AllowDelete)
                && Equals(AllowInsert, node.AllowInsert)
                && Equals(AllowUpdate, node.AllowUpdate)
                && Equals(AllowUpsert, node.AllowUpsert)
                && Equals(TableAction, node.TableAction)
                && Equals(SkipDuplicateInputColumns, node.SkipDuplicateInputColumns)
                && Equals(SkipDuplicateOutputColumns, node.SkipDuplicateOutputColumns)
                && CollectionStructureEquals(ColumnMappings, node.ColumnMappings)
                && System.Linq.Enumerable.SequenceEqual(PreSqlScripts, node.PreSqlScripts)
                && System.Linq.Enumerable.SequenceEqual(PostSqlScripts, node.PostSqlScripts);
        }
    }
}
