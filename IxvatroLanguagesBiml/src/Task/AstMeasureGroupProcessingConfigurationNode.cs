/*
 * Configures processing for one cube measure group. The measure group is a reference, not a child.
 * Parsing stores the MeasureGroupName text as an unbound reference, and a later BindReference call
 * resolves that name through a symbol table and assigns the node. Validate reports the reference
 * as required while it is still null, which is where a name that never resolved shows up.
 * MeasureGroupId is a plain string that is parsed and emitted directly. Every override runs the
 * base processing-configuration step first and then handles these two properties.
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
    public partial class AstMeasureGroupProcessingConfigurationNode : AstProcessingConfigurationNode
    {
        /// <summary>
        /// Holds the resolved node and is set through SetReference rather than SetValue. It stays
        /// null after parsing until binding succeeds.
        /// </summary>
        private AstCubeMeasureGroupNode _measureGroup;
        private int _measureGroupSetCount;
        /// <summary>
        /// Plain text kept next to the reference; nothing in this class checks that it agrees with
        /// MeasureGroup.
        /// </summary>
        private string _measureGroupId;
        private int _measureGroupIdSetCount;

        public AstMeasureGroupProcessingConfigurationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("MeasureGroupName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstCubeMeasureGroupNode MeasureGroup
        {
            get { return _measureGroup; }
            set
            {
                SetReference(ref _measureGroup, value, "MeasureGroup", ref _measureGroupSetCount);
                // Runs after every assignment, including the null set by ForceNull and the
                // assignments made by binding, duplication and merging.
                OnMeasureGroupChanged();
            }
        }

        partial void OnMeasureGroupChanged();

        [AstXNameBinding("MeasureGroupId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MeasureGroupId
        {
            get { return _measureGroupId; }
            set { SetValue(ref _measureGroupId, value, "MeasureGroupId", ref _measureGroupIdSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMeasureGroupProcessingConfigurationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MeasureGroupProcessingConfiguration";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The attribute is named MeasureGroupName, but it is queued under the property name
            // MeasureGroup, which is the name BindReference checks for. No lookup happens at parse
            // time.
            if (attribute.Name == "MeasureGroupName")
            {
                AddUnboundReference("MeasureGroup", attribute, context);
                return;
            }

            if (attribute.Name == "MeasureGroupId")
            {
                // Parsed as a string through the setter; an unqualified attribute name is
                // required, as with MeasureGroupName.
                ParseAttributeValue<string>(attribute, "MeasureGroupId", value => MeasureGroupId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // Example: a queued value of Sales is looked up as an AstCubeMeasureGroupNode. If the
            // lookup returns a node, MeasureGroup is set to it and true is returned.
            if (propertyName == "MeasureGroup")
            {
                AstCubeMeasureGroupNode referenceValue = LookupReference<AstCubeMeasureGroupNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    MeasureGroup = referenceValue;
                    return true;
                }
            }

            // Reached when the lookup returns null or the property is not MeasureGroup.
            // MeasureGroup keeps its previous value, and the base binding decides the result.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears the reference when MeasureGroup is named. The base is then called for every
            // property name, including MeasureGroup.
            if (propertyName == "MeasureGroup")
            {
                MeasureGroup = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The reference is written under MeasureGroupName, the same attribute ParseAttribute
            // reads, so emitted Biml parses back into the same unbound reference.
            EmitReferenceAttribute(builder, "MeasureGroupName", MeasureGroup);
            // A null Id is passed as the default.
            EmitAttribute(builder, "MeasureGroupId", MeasureGroupId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only the bound node is checked, not MeasureGroupId. A node with an Id but an
            // unresolved name still reports MeasureGroup as required.
            if (MeasureGroup == null)
            {
                ReportRequired(validationReporter, "MeasureGroup");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the two XmlMapping names are copied; DuplicateInto supplies the reference and
            // the Id.
            return new AstMeasureGroupProcessingConfigurationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMeasureGroupProcessingConfigurationNode;
            if (result == null)
            {
                // The base copy has already run on the target when this type check throws.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the shared duplicateMapping,
            // while the Id string is assigned as is.
            result.MeasureGroup = DuplicateReference(MeasureGroup, duplicateMapping);
            result.MeasureGroupId = MeasureGroupId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException after the
            // base merge has run.
            var node = (AstMeasureGroupProcessingConfigurationNode)frameworkItem;
            // The source's node object is assigned itself, so after the merge both configurations
            // refer to the same measure group instance.
            MeasureGroup = node.MeasureGroup;
            MeasureGroupId = node.MeasureGroupId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The helper receives the requested name, the property name and the attribute name
            // MeasureGroupName.
            EmitReferenceXml(propertyName, "MeasureGroup", "MeasureGroupName", MeasureGroup);
            EmitAttributeXml(propertyName, "MeasureGroupId", MeasureGroupId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "MeasureGroup":
                    return MeasureGroup;
                case "MeasureGroupId":
                    return MeasureGroupId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // AppendJsonReference takes no includeDefaultValues flag, unlike the value append
            // below.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "MeasureGroup", MeasureGroup);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MeasureGroupId", MeasureGroupId, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstMeasureGroupProcessingConfigurationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The reference is compared with ReferenceStructureEquals. The Id uses object.Equals,
            // which treats two null strings as equal and otherwise compares the text ordinally.
            return ReferenceStructureEquals(MeasureGroup, node.MeasureGroup)
                && Equals(MeasureGroupId, node.MeasureGroupId);
        }
    }
}
