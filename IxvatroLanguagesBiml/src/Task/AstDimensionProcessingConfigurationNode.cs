/*
 * Holds a reference to a dimension metadata node and an optional DimensionId string for one
 * dimension processing configuration in the markup tree. Parsing does not resolve the dimension
 * right away. It records the DimensionName attribute as an unbound reference under the key
 * "Dimension", and BindReference later looks that name up in a symbol table and assigns Dimension.
 * DimensionId is parsed straight into its property. Emitting markup, XML and JSON, duplicating,
 * merging and structural comparison each call the base class first and then handle these two
 * properties. Validate reports a null Dimension as a missing required value.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstDimensionProcessingConfigurationNode : AstProcessingConfigurationNode
    {
        /// <summary>
        /// Resolved dimension target; parsing reaches it only through BindReference, so it is null
        /// until binding succeeds or the property is assigned directly.
        /// </summary>
        private AstDimensionMetadataNode _dimension;
        /// <summary>
        /// Set counter passed by ref to SetReference together with _dimension; each property has
        /// its own counter.
        /// </summary>
        private int _dimensionSetCount;
        private string _dimensionId;
        private int _dimensionIdSetCount;

        public AstDimensionProcessingConfigurationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The markup attribute is DimensionName but the property and every property-name key in
        /// this class is "Dimension", so ParseAttribute, BindReference and the emit helpers each
        /// spell out both names.
        /// </summary>
        [AstXNameBinding("DimensionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDimensionMetadataNode Dimension
        {
            get { return _dimension; }
            set
            {
                // OnDimensionChanged runs on every assignment, including null from ForceNull and
                // the values copied by DuplicateInto and MergeFrom; without a partial body the
                // call does nothing.
                SetReference(ref _dimension, value, "Dimension", ref _dimensionSetCount);
                OnDimensionChanged();
            }
        }

        partial void OnDimensionChanged();

        [AstXNameBinding("DimensionId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DimensionId
        {
            get { return _dimensionId; }
            set { SetValue(ref _dimensionId, value, "DimensionId", ref _dimensionIdSetCount); }
        }

        /// <summary>
        /// Static members cannot be overridden, so "new" hides the base class's static of the same
        /// name, and each node type declares its own.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDimensionProcessingConfigurationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The markup element name differs from the class name.
            return "DimensionProcessingConfiguration";
        }

        /// <summary>
        /// Each recognised attribute returns early so the base parser never sees it; any other
        /// attribute name goes to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DimensionName")
            {
                // The name is only recorded here, under the property key "Dimension" rather than
                // the attribute name, so that BindReference can match it later against
                // propertyName == "Dimension".
                AddUnboundReference("Dimension", attribute, context);
                return;
            }

            if (attribute.Name == "DimensionId")
            {
                ParseAttributeValue<string>(attribute, "DimensionId", value => DimensionId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Returns true once the name is bound. For example, DimensionName="Sales" is recorded as
        /// ("Dimension", "Sales"); this method then receives propertyName "Dimension" and value
        /// "Sales", and if LookupReference finds that dimension, it assigns it and returns true.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Dimension")
            {
                AstDimensionMetadataNode referenceValue = LookupReference<AstDimensionMetadataNode>(symbolTable, value);
                // A failed lookup is not reported here; the call falls through to the base with
                // the same arguments, which then decides the result.
                if (referenceValue != null)
                {
                    Dimension = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears Dimension and still calls the base, so the base also sees the property name;
            // "DimensionId" has no case here and is left to the base.
            if (propertyName == "Dimension")
            {
                Dimension = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes come first, so the output order is base attributes, then
            // DimensionName, then DimensionId.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "DimensionName", Dimension);
            EmitAttribute(builder, "DimensionId", DimensionId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only Dimension is checked; a null DimensionId is not reported.
            if (Dimension == null)
            {
                ReportRequired(validationReporter, "Dimension");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The new node carries only the XmlMapping names and no property values; DuplicateInto
            // fills those in.
            return new AstDimensionProcessingConfigurationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type gets the
            // base properties before ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDimensionProcessingConfigurationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the mapping of originals to
            // copies, whereas DimensionId is copied as is.
            result.Dimension = DuplicateReference(Dimension, duplicateMapping);
            result.DimensionId = DimensionId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so a source of another type throws InvalidCastException, and only after
            // base.MergeFrom has run.
            var node = (AstDimensionProcessingConfigurationNode)frameworkItem;
            // Takes the other node's dimension instance directly; unboundReferences is not used
            // for these two properties.
            Dimension = node.Dimension;
            DimensionId = node.DimensionId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both helpers receive the requested propertyName; index plays no part for these
            // single-valued properties.
            EmitReferenceXml(propertyName, "Dimension", "DimensionName", Dimension);
            EmitAttributeXml(propertyName, "DimensionId", DimensionId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The keys are property names, so "DimensionName" is not recognised here and falls
            // through to the base.
            switch (propertyName)
            {
                case "Dimension":
                    return Dimension;
                case "DimensionId":
                    return DimensionId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // overrideProperties, includeGuid and the other base-only flags are passed only to the
            // base call; the two properties use null as the default value.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Dimension", Dimension);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DimensionId", DimensionId, null);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or one of another type returns false before any field comparison.
            var node = value as AstDimensionProcessingConfigurationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Dimension is compared with ReferenceStructureEquals. DimensionId uses static Equals,
            // so two nulls are equal and two strings are compared by content.
            return ReferenceStructureEquals(Dimension, node.Dimension)
                && Equals(DimensionId, node.DimensionId);
        }
    }
}
