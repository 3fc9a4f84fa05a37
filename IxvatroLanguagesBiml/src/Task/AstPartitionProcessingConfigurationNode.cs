/*
 * Models a processing configuration that points at one cube partition and carries an optional
 * MeasureGroupId string, and moves that state between Biml markup, JSON, duplicates, merges and
 * structural comparison. Parsing does not look up the partition: it queues the PartitionName text
 * as an unbound reference under the property name "Partition", and BindReference later resolves
 * that text through the symbol table. MeasureGroupId is converted straight from its attribute
 * text. Every override either runs its base first or falls back to it for names it does not claim.
 * The "Partition" and "MeasureGroupId" strings must match across parse, bind, null-out, emit,
 * lookup and JSON for the round trip to hold.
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
    public partial class AstPartitionProcessingConfigurationNode : AstProcessingConfigurationNode
    {
        /// <summary>
        /// Backing field for Partition; it is written only through the setter, so SetReference and
        /// the change hook both run on each assignment.
        /// </summary>
        private AstCubePartitionNode _partition;
        /// <summary>
        /// Passed by reference to SetReference together with the field; no other code in this class
        /// reads it.
        /// </summary>
        private int _partitionSetCount;
        private string _measureGroupId;
        private int _measureGroupIdSetCount;

        /// <summary>
        /// Only forwards the parent item, so both properties start null until parsing, binding,
        /// duplication or merging assigns them.
        /// </summary>
        public AstPartitionProcessingConfigurationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The markup attribute is PartitionName while the property is Partition; Validate reports
        /// this property as required when it is null.
        /// </summary>
        [AstXNameBinding("PartitionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstCubePartitionNode Partition
        {
            get { return _partition; }
            set
            {
                // SetReference receives the property name string that binding, ForceNull and
                // emitting also use.
                SetReference(ref _partition, value, "Partition", ref _partitionSetCount);
                // Called after SetReference, so the hook sees the stored value; the setter does
                // not compare old and new, so the hook also runs when the same partition is
                // assigned again.
                OnPartitionChanged();
            }
        }

        /// <summary>
        /// Partial method declaration; if no body is defined for it in the class, C# removes the
        /// call in the setter.
        /// </summary>
        partial void OnPartitionChanged();

        /// <summary>
        /// A plain string definition with no required check, so null is an accepted, unset state.
        /// </summary>
        [AstXNameBinding("MeasureGroupId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MeasureGroupId
        {
            get { return _measureGroupId; }
            set { SetValue(ref _measureGroupId, value, "MeasureGroupId", ref _measureGroupIdSetCount); }
        }

        /// <summary>
        /// Hides the base static of the same name, so the string returned depends on the type named
        /// in the call.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPartitionProcessingConfigurationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name in Biml markup; it drops the Ast prefix and Node suffix of the class
            // name.
            return "PartitionProcessingConfiguration";
        }

        /// <summary>
        /// Each matched attribute returns at once, so the base only sees attribute names this class
        /// does not claim.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "PartitionName")
            {
                // Queued under "Partition", which is the property name BindReference matches when
                // it resolves the text later.
                AddUnboundReference("Partition", attribute, context);
                return;
            }

            if (attribute.Name == "MeasureGroupId")
            {
                ParseAttributeValue<string>(attribute, "MeasureGroupId", value => MeasureGroupId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Returns true only when the name is "Partition" and the lookup finds an
        /// AstCubePartitionNode; if a PartitionName has no matching partition in the table, the
        /// base implementation's result is returned instead.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Partition")
            {
                AstCubePartitionNode referenceValue = LookupReference<AstCubePartitionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigned through the setter so SetReference and OnPartitionChanged run as
                    // for any other assignment.
                    Partition = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Only Partition is cleared here; the base is still called for every name, including
            // "Partition", and collectionIndex goes only to it.
            if (propertyName == "Partition")
            {
                Partition = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so this node's two attributes follow them.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "PartitionName", Partition);
            // null is supplied as the default value for MeasureGroupId.
            EmitAttribute(builder, "MeasureGroupId", MeasureGroupId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // This check pairs with the required flag on the PartitionName binding; an unresolved
            // or missing PartitionName leaves Partition null and is reported here.
            if (Partition == null)
            {
                ReportRequired(validationReporter, "Partition");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under the given parent and copies only the XML
            // mapping names; DuplicateInto fills in the property values.
            return new AstPartitionProcessingConfigurationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPartitionProcessingConfigurationNode;
            // A target of another type, or null, makes the as-cast yield null and raises
            // ArgumentException.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The partition goes through DuplicateReference with duplicateMapping, so the copy can
            // point at a mapped item; the string is assigned directly.
            result.Partition = DuplicateReference(Partition, duplicateMapping);
            result.MeasureGroupId = MeasureGroupId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Hard cast: a framework item of another type throws InvalidCastException after the
            // base merge has run.
            var node = (AstPartitionProcessingConfigurationNode)frameworkItem;
            // The source's partition object is taken over without remapping, and both values
            // overwrite this node's even when the source's are null.
            Partition = node.Partition;
            MeasureGroupId = node.MeasureGroupId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both helpers are called for every request and receive the requested name along with
            // their own property name; index goes only to the base call.
            EmitReferenceXml(propertyName, "Partition", "PartitionName", Partition);
            EmitAttributeXml(propertyName, "MeasureGroupId", MeasureGroupId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // "Partition" yields the bound AstCubePartitionNode or null and "MeasureGroupId" the
            // string; any other name is answered by the base.
            switch (propertyName)
            {
                case "Partition":
                    return Partition;
                case "MeasureGroupId":
                    return MeasureGroupId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by reference through the base and both appends, so
            // the state left by one writer carries into the next.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The reference writer is not given includeDefaultValues, while MeasureGroupId passes
            // null as its default.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Partition", Partition);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MeasureGroupId", MeasureGroupId, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPartitionProcessingConfigurationNode;
            // The as-cast yields null for null or for another type, which returns false before the
            // base comparison.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Partition is compared with ReferenceStructureEquals, while the id uses static
            // object.Equals, so two null ids match and strings compare by value.
            return ReferenceStructureEquals(Partition, node.Partition)
                && Equals(MeasureGroupId, node.MeasureGroupId);
        }
    }
}
