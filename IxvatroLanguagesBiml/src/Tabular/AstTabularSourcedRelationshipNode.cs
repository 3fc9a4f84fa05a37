/*
 * Models a tabular relationship that has one required member, a reference to a target column
 * (AstTableColumnBaseNode), plus a cardinality, a filter direction and a row-level security flag.
 * The column name from TargetColumnName is kept as an unbound reference during parsing and
 * resolved later by BindReference; Validate reports the column as required if it is still null.
 * The three value properties start at ManyToOne, OneDirection and false. The same defaults are
 * repeated in Biml emission and JSON output, so all of those places must change together. This
 * class overrides attribute emission only and adds no child elements of its own.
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
    public partial class AstTabularSourcedRelationshipNode : AstNode
    {
        /// <summary>
        /// Holds the resolved column object; it stays null until BindReference succeeds or a caller
        /// assigns it.
        /// </summary>
        private AstTableColumnBaseNode _targetColumn;
        /// <summary>
        /// Like every SetCount field here, it is passed by ref with its value to SetValue or
        /// SetReference and is not read anywhere else in this class.
        /// </summary>
        private int _targetColumnSetCount;
        /// <summary>
        /// Starts at ManyToOne; the default arguments in GetBimlAttributeFragment and GetJson
        /// repeat this value.
        /// </summary>
        private TabularRelationshipCardinality _cardinality = TabularRelationshipCardinality.ManyToOne;
        private int _cardinalitySetCount;
        /// <summary>
        /// Starts at OneDirection, and that value is repeated in the emitters in the same way.
        /// </summary>
        private TabularRelationshipFilterDirection _filterDirection = TabularRelationshipFilterDirection.OneDirection;
        private int _filterDirectionSetCount;
        /// <summary>
        /// Starts false, which matches the default(bool) passed to the emitters.
        /// </summary>
        private bool _rowLevelSecurity;
        private int _rowLevelSecuritySetCount;

        /// <summary>
        /// Nothing to create here, because the class holds no collections.
        /// </summary>
        public AstTabularSourcedRelationshipNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("TargetColumnName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstTableColumnBaseNode TargetColumn
        {
            get { return _targetColumn; }
            set
            {
                SetReference(ref _targetColumn, value, "TargetColumn", ref _targetColumnSetCount);
                // Called after SetReference has run, so the hook sees the new column.
                OnTargetColumnChanged();
            }
        }

        /// <summary>
        /// Partial hook with no body in this part; without an implementing part elsewhere, the call
        /// in the setter does nothing.
        /// </summary>
        partial void OnTargetColumnChanged();

        [AstXNameBinding("Cardinality", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TabularRelationshipCardinality Cardinality
        {
            get { return _cardinality; }
            // Goes through SetValue together with its counter instead of writing the field
            // directly; the other two value properties do the same.
            set { SetValue(ref _cardinality, value, "Cardinality", ref _cardinalitySetCount); }
        }

        [AstXNameBinding("FilterDirection", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TabularRelationshipFilterDirection FilterDirection
        {
            get { return _filterDirection; }
            set { SetValue(ref _filterDirection, value, "FilterDirection", ref _filterDirectionSetCount); }
        }

        [AstXNameBinding("RowLevelSecurity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RowLevelSecurity
        {
            get { return _rowLevelSecurity; }
            set { SetValue(ref _rowLevelSecurity, value, "RowLevelSecurity", ref _rowLevelSecuritySetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTabularSourcedRelationshipNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Relationship";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "TargetColumnName")
            {
                // The name is only recorded under "TargetColumn"; no lookup happens during
                // parsing.
                AddUnboundReference("TargetColumn", attribute, context);
                return;
            }

            if (attribute.Name == "Cardinality")
            {
                // ParseAttributeValue converts the text to the enum type, and the setter then
                // stores it.
                ParseAttributeValue<TabularRelationshipCardinality>(attribute, "Cardinality", value => Cardinality = value);
                return;
            }

            if (attribute.Name == "FilterDirection")
            {
                ParseAttributeValue<TabularRelationshipFilterDirection>(attribute, "FilterDirection", value => FilterDirection = value);
                return;
            }

            if (attribute.Name == "RowLevelSecurity")
            {
                ParseAttributeValue<bool>(attribute, "RowLevelSecurity", value => RowLevelSecurity = value);
                return;
            }

            // Unrecognised attributes fall through to the base parser; every branch above returns,
            // so each attribute is handled exactly once.
            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "TargetColumn")
            {
                // A null result means the name was not resolved here; the call then falls through
                // to the base, and TargetColumn keeps its current value.
                AstTableColumnBaseNode referenceValue = LookupReference<AstTableColumnBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigns through the property, so SetReference and OnTargetColumnChanged both
                    // run.
                    TargetColumn = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "TargetColumn")
            {
                // Clears the reference through the setter so the hook runs, then the base receives
                // the same call.
                TargetColumn = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written under TargetColumnName, the attribute name that ParseAttribute reads.
            EmitReferenceAttribute(builder, "TargetColumnName", TargetColumn);
            // Example: a Cardinality left at ManyToOne is compared against the ManyToOne passed
            // here; changing the field initializer without changing this argument would put the
            // initial value and the default out of step.
            EmitAttribute(builder, "Cardinality", Cardinality, TabularRelationshipCardinality.ManyToOne);
            EmitAttribute(builder, "FilterDirection", FilterDirection, TabularRelationshipFilterDirection.OneDirection);
            EmitAttribute(builder, "RowLevelSecurity", RowLevelSecurity, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only the column is checked; the enum properties and the flag always hold some value.
            if (TargetColumn == null)
            {
                ReportRequired(validationReporter, "TargetColumn");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Empty shell that carries only the XML mapping names; the four properties are copied
            // by DuplicateInto.
            return new AstTabularSourcedRelationshipNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The as-cast and null check turn a wrong target type into an ArgumentException, but
            // only after the base copy has already run.
            var result = targetItem as AstTabularSourcedRelationshipNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference is passed through duplicateMapping, while the three value properties
            // below are copied as they are.
            result.TargetColumn = DuplicateReference(TargetColumn, duplicateMapping);
            result.Cardinality = Cardinality;
            result.FilterDirection = FilterDirection;
            result.RowLevelSecurity = RowLevelSecurity;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: any other node type fails with InvalidCastException after the base
            // merge has already run.
            var node = (AstTabularSourcedRelationshipNode)frameworkItem;
            // Unlike DuplicateInto, the column reference is taken as the same object, with no
            // mapping lookup.
            TargetColumn = node.TargetColumn;
            Cardinality = node.Cardinality;
            FilterDirection = node.FilterDirection;
            RowLevelSecurity = node.RowLevelSecurity;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Only the reference has differing names: the property TargetColumn is written as the
            // attribute TargetColumnName.
            EmitReferenceXml(propertyName, "TargetColumn", "TargetColumnName", TargetColumn);
            EmitAttributeXml(propertyName, "Cardinality", Cardinality);
            EmitAttributeXml(propertyName, "FilterDirection", FilterDirection);
            EmitAttributeXml(propertyName, "RowLevelSecurity", RowLevelSecurity);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names must match exactly; any unknown name is left to the base.
            switch (propertyName)
            {
                case "TargetColumn":
                    return TargetColumn;
                case "Cardinality":
                    return Cardinality;
                case "FilterDirection":
                    return FilterDirection;
                case "RowLevelSecurity":
                    return RowLevelSecurity;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The JSON key is TargetColumn, whereas Biml markup uses TargetColumnName.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "TargetColumn", TargetColumn);
            // These defaults must match the field initializers; otherwise an untouched property
            // would be treated as differing from its default.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Cardinality", Cardinality, TabularRelationshipCardinality.ManyToOne);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FilterDirection", FilterDirection, TabularRelationshipFilterDirection.OneDirection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowLevelSecurity", RowLevelSecurity, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTabularSourcedRelationshipNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares the column via ReferenceStructureEquals and the other three by value; &&
            // stops at the first mismatch, so for example a different column skips the enum and
            // flag checks.
            return ReferenceStructureEquals(TargetColumn, node.TargetColumn)
                && Equals(Cardinality, node.Cardinality)
                && Equals(FilterDirection, node.FilterDirection)
                && Equals(RowLevelSecurity, node.RowLevelSecurity);
        }
    }
}
