/*
 * Models a multiple-column table reference element on top of AstTableColumnTableReferenceBaseNode,
 * holding a required reference to a foreign column and an optional group-name string. The foreign
 * column is read as a name in ParseAttribute and queued as an unbound reference. It becomes a
 * column node only when BindReference finds the name in the symbol table, while the group name is
 * a plain string assigned directly. Both members then pass through the same overrides for Biml,
 * XML, JSON, property lookup, duplication, merging and structural equality, each of which calls
 * the base first. Validate requires the foreign column by testing the resolved value for null.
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
    public partial class AstMultipleColumnTableReferenceNode : AstTableColumnTableReferenceBaseNode
    {
        /// <summary>
        /// Resolved foreign column; it stays null until BindReference finds the parsed name or a
        /// caller sets ForeignColumn.
        /// </summary>
        private AstTableColumnBaseNode _foreignColumn;
        private int _foreignColumnSetCount;
        /// <summary>
        /// Plain string with no binding; it is parsed and copied as text.
        /// </summary>
        private string _multipleColumnTableReferenceGroupName;
        private int _multipleColumnTableReferenceGroupNameSetCount;

        public AstMultipleColumnTableReferenceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The attribute name ForeignColumnName maps to the property ForeignColumn; ParseAttribute,
        /// EmitReferenceAttribute and EmitReferenceXml use the attribute name, and the other
        /// members use the property name.
        /// </summary>
        [AstXNameBinding("ForeignColumnName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstTableColumnBaseNode ForeignColumn
        {
            get { return _foreignColumn; }
            set
            {
                // OnForeignColumnChanged runs after every assignment, including the null from
                // ForceNull and the values from BindReference, DuplicateInto and MergeFrom.
                SetReference(ref _foreignColumn, value, "ForeignColumn", ref _foreignColumnSetCount);
                OnForeignColumnChanged();
            }
        }

        /// <summary>
        /// Extension point for another part of this partial class; under C# partial-method rules
        /// the call in the setter has no effect when no part supplies a body.
        /// </summary>
        partial void OnForeignColumnChanged();

        [AstXNameBinding("MultipleColumnTableReferenceGroupName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MultipleColumnTableReferenceGroupName
        {
            get { return _multipleColumnTableReferenceGroupName; }
            set { SetValue(ref _multipleColumnTableReferenceGroupName, value, "MultipleColumnTableReferenceGroupName", ref _multipleColumnTableReferenceGroupNameSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMultipleColumnTableReferenceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MultipleColumnTableReference";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ForeignColumnName")
            {
                // The column name is queued unresolved under "ForeignColumn", and the early return
                // keeps the base parser from seeing it.
                AddUnboundReference("ForeignColumn", attribute, context);
                return;
            }

            if (attribute.Name == "MultipleColumnTableReferenceGroupName")
            {
                // The group name, by contrast, is assigned at once through the property setter in
                // the lambda.
                ParseAttributeValue<string>(attribute, "MultipleColumnTableReferenceGroupName", value => MultipleColumnTableReferenceGroupName = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "ForeignColumn")
            {
                // LookupReference is asked for an AstTableColumnBaseNode, so a bound value is
                // always typed as a column node; on a miss the method falls through to the base
                // class with the same arguments instead of returning false here.
                AstTableColumnBaseNode referenceValue = LookupReference<AstTableColumnBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    ForeignColumn = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "ForeignColumn")
            {
                ForeignColumn = null;
            }

            // The base ForceNull runs for every name, whether or not it matched.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // ForeignColumnName is written before the group name, and both follow the base
            // attributes.
            EmitReferenceAttribute(builder, "ForeignColumnName", ForeignColumn);
            EmitAttribute(builder, "MultipleColumnTableReferenceGroupName", MultipleColumnTableReferenceGroupName, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The check tests the resolved value, not _foreignColumnSetCount: a name that never
            // bound, or a later ForceNull, leaves ForeignColumn null and is reported, while the
            // group name is not checked.
            if (ForeignColumn == null)
            {
                ReportRequired(validationReporter, "ForeignColumn");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Empty copy under the given parent with only the XML mapping names; its members are
            // filled in by DuplicateInto.
            return new AstMultipleColumnTableReferenceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check; after it, the foreign column goes through
            // DuplicateReference with the mapping, while the group-name string is assigned
            // directly.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMultipleColumnTableReferenceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ForeignColumn = DuplicateReference(ForeignColumn, duplicateMapping);
            result.MultipleColumnTableReferenceGroupName = MultipleColumnTableReferenceGroupName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: another item type throws InvalidCastException. Both members are then
            // assigned through their setters, and neither set counter is copied from the source.
            var node = (AstMultipleColumnTableReferenceNode)frameworkItem;
            ForeignColumn = node.ForeignColumn;
            MultipleColumnTableReferenceGroupName = node.MultipleColumnTableReferenceGroupName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both helpers receive the requested property name, and the reference helper also
            // receives the attribute name ForeignColumnName.
            EmitReferenceXml(propertyName, "ForeignColumn", "ForeignColumnName", ForeignColumn);
            EmitAttributeXml(propertyName, "MultipleColumnTableReferenceGroupName", MultipleColumnTableReferenceGroupName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The string switch is case-sensitive, and any unmatched name goes to the base class.
            switch (propertyName)
            {
                case "ForeignColumn":
                    return ForeignColumn;
                case "MultipleColumnTableReferenceGroupName":
                    return MultipleColumnTableReferenceGroupName;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Appended after the base members in the order ForeignColumn, then group name, sharing
            // the ref comma flag.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "ForeignColumn", ForeignColumn);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MultipleColumnTableReferenceGroupName", MultipleColumnTableReferenceGroupName, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstMultipleColumnTableReferenceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // After the type and base checks above, the column is compared with
            // ReferenceStructureEquals and the group name with string equality, where two nulls
            // match; the chain stops at the first mismatch.
            return ReferenceStructureEquals(ForeignColumn, node.ForeignColumn)
                && Equals(MultipleColumnTableReferenceGroupName, node.MultipleColumnTableReferenceGroupName);
        }
    }
}
