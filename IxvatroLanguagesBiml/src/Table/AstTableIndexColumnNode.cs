/*
 * Represents one column entry of a table index. It holds a required reference to a table column
 * and a sort direction that starts as Asc, and it is written under the element name Column. The
 * column name is parsed as an unbound reference keyed "Column" and resolved in BindReference as an
 * AstTableColumnBaseNode, so an AstTableHashedKeyColumnNode, which derives from that type, can be
 * referenced. SortOrder is parsed straight into its property. The remaining overrides handle
 * Column and then SortOrder after the base, but only Column can be cleared by ForceNull or
 * reported by Validate.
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

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstTableIndexColumnNode : AstNode
    {
        /// <summary>
        /// Backing field for Column; written only through the setter and SetReference in this file.
        /// </summary>
        private AstTableColumnBaseNode _column;
        /// <summary>
        /// Counter passed by ref to SetReference with _column; not read directly here.
        /// </summary>
        private int _columnSetCount;
        /// <summary>
        /// Starts at Asc, the same value passed as the default to EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        private SortOrder _sortOrder = SortOrder.Asc;
        /// <summary>
        /// Counter passed by ref to SetValue with _sortOrder.
        /// </summary>
        private int _sortOrderSetCount;

        public AstTableIndexColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Required reference bound to the ColumnName attribute; Validate reports it when null.
        /// </summary>
        [AstXNameBinding("ColumnName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstTableColumnBaseNode Column
        {
            get { return _column; }
            set
            {
                // The change hook runs after SetReference on every assignment, including null from
                // ForceNull.
                SetReference(ref _column, value, "Column", ref _columnSetCount);
                OnColumnChanged();
            }
        }

        /// <summary>
        /// Partial method hook with no body here; without an implementation elsewhere, calling it
        /// has no effect.
        /// </summary>
        partial void OnColumnChanged();

        /// <summary>
        /// Plain enum setting, written by parsing, duplication and merging through SetValue;
        /// nothing in this file validates it.
        /// </summary>
        [AstXNameBinding("SortOrder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { SetValue(ref _sortOrder, value, "SortOrder", ref _sortOrderSetCount); }
        }

        /// <summary>
        /// Hides the inherited static member with this class's own name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTableIndexColumnNode"; }
        }

        /// <summary>
        /// Element name used for this node in markup, the same local name for every index column.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        /// <summary>
        /// ColumnName is deferred under the key "Column", which BindReference must match, while
        /// SortOrder is converted to the enum immediately. Both return early, so the base parser
        /// sees only other attributes.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ColumnName")
            {
                AddUnboundReference("Column", attribute, context);
                return;
            }

            if (attribute.Name == "SortOrder")
            {
                ParseAttributeValue<SortOrder>(attribute, "SortOrder", value => SortOrder = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Looks value up as an AstTableColumnBaseNode for the "Column" key; a null lookup result
        /// or any other propertyName falls through to the base.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Column")
            {
                AstTableColumnBaseNode referenceValue = LookupReference<AstTableColumnBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Column = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Only Column can be cleared; SortOrder keeps its value, and the base still runs for every
        /// key.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Column")
            {
                Column = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Writes base attributes, then ColumnName, then SortOrder with Asc as its default.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ColumnName", Column);
            EmitAttribute(builder, "SortOrder", SortOrder, SortOrder.Asc);
        }

        /// <summary>
        /// Only the Column reference is checked after the base validation; no check on SortOrder is
        /// made here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Column == null)
            {
                ReportRequired(validationReporter, "Column");
            }
        }

        /// <summary>
        /// Creates an empty index column under parentItem with the same XmlMapping names; Column is
        /// unset and SortOrder is Asc until DuplicateInto copies them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstTableIndexColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The type check follows the base copy; Column then goes through DuplicateReference with
        /// the mapping, while SortOrder is copied as a plain value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTableIndexColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Column = DuplicateReference(Column, duplicateMapping);
            result.SortOrder = SortOrder;
        }

        /// <summary>
        /// Takes both Column and SortOrder from the other node after the base merge; the cast
        /// throws InvalidCastException if frameworkItem is another type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTableIndexColumnNode)frameworkItem;
            Column = node.Column;
            SortOrder = node.SortOrder;
        }

        /// <summary>
        /// Both helpers run for any propertyName after the base, each receiving the requested name
        /// with its own property name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Column", "ColumnName", Column);
            EmitAttributeXml(propertyName, "SortOrder", SortOrder);
        }

        /// <summary>
        /// Answers "Column" and "SortOrder", returning the enum boxed; other names go to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Column":
                    return Column;
                case "SortOrder":
                    return SortOrder;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Column is appended before SortOrder. Only the reference receives includeNullValues
        /// without includeDefaultValues, and only SortOrder gets a default to compare against.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Column", Column);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortOrder", SortOrder, SortOrder.Asc);
        }

        /// <summary>
        /// Short-circuits: the column references are compared first, and SortOrder only when they
        /// match; the same column with different sort orders gives false.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstTableIndexColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Column, node.Column)
                && Equals(SortOrder, node.SortOrder);
        }
    }
}
