/*
 * Models one table inside a tabular perspective: a required reference to an AstTableNode, an
 * IncludeAllColumns flag and a collection of column references. The table is named in the
 * TabularTableName attribute. Parsing only records that name as an unbound reference, and
 * BindReference later resolves it through a symbol table and assigns TabularTable. Validate
 * reports the table as required if it is still null. The remaining overrides call or fall back to
 * the base and handle the members they touch in the order flag, table, columns.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Tabular
{
    public partial class AstTabularPerspectiveTableReferenceNode : AstNode
    {
        /// <summary>
        /// Plain value flag that is false unless set; the emitters treat false as its default.
        /// </summary>
        private bool _includeAllColumns;
        /// <summary>
        /// Like the other SetCount field, it is handed by ref to the setter helper together with
        /// its value, and this class never reads it itself.
        /// </summary>
        private int _includeAllColumnsSetCount;
        /// <summary>
        /// Holds the resolved table object, not its name; the name exists only in the markup and in
        /// the unbound reference recorded during parsing.
        /// </summary>
        private AstTableNode _tabularTable;
        private int _tabularTableSetCount;
        /// <summary>
        /// Created in the constructor under the name "Columns", so it is non-null after
        /// construction.
        /// </summary>
        private VulcanCollection<AstTabularPerspectiveColumnReferenceNode> _columns;

        public AstTabularPerspectiveTableReferenceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstTabularPerspectiveColumnReferenceNode>("Columns");
        }

        [AstXNameBinding("IncludeAllColumns", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IncludeAllColumns
        {
            get { return _includeAllColumns; }
            // Goes through SetValue instead of assigning the field, and hands over the counter as
            // well.
            set { SetValue(ref _includeAllColumns, value, "IncludeAllColumns", ref _includeAllColumnsSetCount); }
        }

        [AstXNameBinding("TabularTableName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstTableNode TabularTable
        {
            get { return _tabularTable; }
            set
            {
                // SetReference receives the counter in the same way that SetValue does for plain
                // values.
                SetReference(ref _tabularTable, value, "TabularTable", ref _tabularTableSetCount);
                // Runs after the field has changed, so the hook sees the new table.
                OnTabularTableChanged();
            }
        }

        /// <summary>
        /// Partial hook with no body in this part; if no other part of the partial class implements
        /// it, the call in the setter does nothing.
        /// </summary>
        partial void OnTabularTableChanged();

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTabularPerspectiveColumnReferenceNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTabularPerspectiveTableReferenceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Table";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "IncludeAllColumns")
            {
                // ParseAttributeValue converts the text to bool, and the value is assigned through
                // the setter.
                ParseAttributeValue<bool>(attribute, "IncludeAllColumns", value => IncludeAllColumns = value);
                return;
            }

            if (attribute.Name == "TabularTableName")
            {
                // Only the attribute is recorded here, keyed by the property name "TabularTable";
                // the property stays unset until BindReference receives that same name together
                // with a symbol table.
                AddUnboundReference("TabularTable", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Column children inside a Columns wrapper become column references parented to
                // this node; other element names get null from the factory.
                ParseCollection<AstTabularPerspectiveColumnReferenceNode>(child, Columns, context, elementName => elementName == "Column" ? new AstTabularPerspectiveColumnReferenceNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "TabularTable")
            {
                // When the lookup yields null, the request is not handled here: it falls through
                // to the base implementation and TabularTable keeps its current value.
                AstTableNode referenceValue = LookupReference<AstTableNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigns through the property, so SetReference and the change hook run
                    // exactly as they would for a manual assignment.
                    TabularTable = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "TabularTable")
            {
                // Clears the reference through the setter so the hook runs, then still passes the
                // call on to the base.
                TabularTable = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // false is supplied as the default to compare against; the reference below takes no
            // default argument.
            EmitAttribute(builder, "IncludeAllColumns", IncludeAllColumns, default(bool));
            // Written under the markup name TabularTableName, which is the attribute
            // ParseAttribute reads back.
            EmitReferenceAttribute(builder, "TabularTableName", TabularTable);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection is the left operand, so columns are emitted even when the base has
            // already produced children.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Any column at all answers true without consulting the base.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                // Column references are appended after the entries already in the base list.
                foreach (AstTabularPerspectiveColumnReferenceNode item in _columns)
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
            // Only the table is checked here; an empty Columns collection and a false flag are not
            // reported by this method.
            if (TabularTable == null)
            {
                ReportRequired(validationReporter, "TabularTable");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Fresh node that carries only the copied XML mapping names; the flag, table and
            // columns are filled in by DuplicateInto.
            return new AstTabularPerspectiveTableReferenceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The as-cast and null check turn a wrong target type into an ArgumentException, but
            // only after the base copy has already run.
            var result = targetItem as AstTabularPerspectiveTableReferenceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.IncludeAllColumns = IncludeAllColumns;
            // The reference goes through DuplicateReference with duplicateMapping, instead of
            // being assigned directly the way the flag is.
            result.TabularTable = DuplicateReference(TabularTable, duplicateMapping);
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTabularPerspectiveTableReferenceNode)frameworkItem;
            // The direct cast above throws for any other node type; unlike DuplicateInto, the
            // table reference here is copied as the same object, with no mapping lookup.
            IncludeAllColumns = node.IncludeAllColumns;
            TabularTable = node.TabularTable;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only the reference has differing names: the property TabularTable is written as the
            // attribute TabularTableName.
            EmitAttributeXml(propertyName, "IncludeAllColumns", IncludeAllColumns);
            EmitReferenceXml(propertyName, "TabularTable", "TabularTableName", TabularTable);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names must match exactly; any unknown name is left to the base.
            switch (propertyName)
            {
                case "IncludeAllColumns":
                    return IncludeAllColumns;
                case "TabularTable":
                    return TabularTable;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // false is again passed as the flag's default, so JSON and Biml emission share the
            // same default.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeAllColumns", IncludeAllColumns, default(bool));
            // JSON uses the property name TabularTable, not the markup attribute name
            // TabularTableName.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "TabularTable", TabularTable);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTabularPerspectiveTableReferenceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares the flag by value, the table via ReferenceStructureEquals and the columns
            // via CollectionStructureEquals; && stops at the first mismatch, so for example a
            // differing flag skips both later checks.
            return Equals(IncludeAllColumns, node.IncludeAllColumns)
                && ReferenceStructureEquals(TabularTable, node.TabularTable)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
