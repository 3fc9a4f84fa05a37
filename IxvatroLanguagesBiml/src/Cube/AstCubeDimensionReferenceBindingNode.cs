/*
 * Adds two more references to the inherited CubeDimension binding: an intermediate cube dimension
 * and an intermediate attribute. No Validate override here requires either of them. ParseAttribute
 * records each one as an unbound reference under its property name. BindReference later looks up
 * each name in the symbol table with its own node type and assigns the result through the setter.
 * The parse, bind and lookup overrides test the two new names before falling back to the base, and
 * ForceNull clears a matching one and then still calls the base. The output, copy and merge
 * overrides let the base handle CubeDimension first and then add the two intermediate references.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Cube
{
    public partial class AstCubeDimensionReferenceBindingNode : AstCubeDimensionBindingBaseNode
    {
        /// <summary>
        /// Backing field for IntermediateCubeDimension; the setter routes each assignment into it
        /// through SetReference.
        /// </summary>
        private AstCubeDimensionNode _intermediateCubeDimension;
        /// <summary>
        /// Passed by ref to SetReference together with its field on each assignment; no other
        /// method here reads it.
        /// </summary>
        private int _intermediateCubeDimensionSetCount;
        /// <summary>
        /// Backing field for IntermediateAttribute, which holds an AstAttributeNode rather than one
        /// of the cube attribute nodes.
        /// </summary>
        private AstAttributeNode _intermediateAttribute;
        /// <summary>
        /// Passed by ref to SetReference together with _intermediateAttribute; no other method here
        /// reads it.
        /// </summary>
        private int _intermediateAttributeSetCount;

        public AstCubeDimensionReferenceBindingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Resolved from IntermediateCubeDimensionName; unlike CubeDimension, nothing in this class
        /// reports it when it is null.
        /// </summary>
        [AstXNameBinding("IntermediateCubeDimensionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstCubeDimensionNode IntermediateCubeDimension
        {
            get { return _intermediateCubeDimension; }
            set
            {
                // SetReference updates the field and its counter by ref before the hook runs, and
                // ForceNull uses the same path with null.
                SetReference(ref _intermediateCubeDimension, value, "IntermediateCubeDimension", ref _intermediateCubeDimensionSetCount);
                OnIntermediateCubeDimensionChanged();
            }
        }

        /// <summary>
        /// Partial hook called after each assignment; if no other part of the class implements it,
        /// the call does nothing.
        /// </summary>
        partial void OnIntermediateCubeDimensionChanged();

        /// <summary>
        /// Bound from IntermediateAttributeName and looked up as an AstAttributeNode during
        /// binding.
        /// </summary>
        [AstXNameBinding("IntermediateAttributeName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstAttributeNode IntermediateAttribute
        {
            get { return _intermediateAttribute; }
            set
            {
                // SetReference updates the field and its counter by ref before the hook runs, and
                // ForceNull uses the same path with null.
                SetReference(ref _intermediateAttribute, value, "IntermediateAttribute", ref _intermediateAttributeSetCount);
                OnIntermediateAttributeChanged();
            }
        }

        /// <summary>
        /// Partial hook called after each assignment; if no other part of the class implements it,
        /// the call does nothing.
        /// </summary>
        partial void OnIntermediateAttributeChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubeDimensionReferenceBindingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Nodes of this class are written as ReferenceBinding elements.
            return "ReferenceBinding";
        }

        /// <summary>
        /// Two separate unqualified-name tests, each returning once it has stored its unbound
        /// reference. Other attributes, CubeDimensionName included, go to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "IntermediateCubeDimensionName")
            {
                AddUnboundReference("IntermediateCubeDimension", attribute, context);
                return;
            }

            if (attribute.Name == "IntermediateAttributeName")
            {
                AddUnboundReference("IntermediateAttribute", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // The tests are independent. If IntermediateCubeDimension fails to resolve, the second
            // test does not match that name, so control reaches the base call, which also handles
            // the inherited CubeDimension.
            if (propertyName == "IntermediateCubeDimension")
            {
                AstCubeDimensionNode referenceValue = LookupReference<AstCubeDimensionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    IntermediateCubeDimension = referenceValue;
                    return true;
                }
            }

            // Looked up with its own type, AstAttributeNode, and assigned through the setter when
            // found.
            if (propertyName == "IntermediateAttribute")
            {
                AstAttributeNode referenceValue = LookupReference<AstAttributeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    IntermediateAttribute = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Both tests run in sequence, and the base is called afterwards for every name. That
            // call is how CubeDimension gets cleared for this class.
            if (propertyName == "IntermediateCubeDimension")
            {
                IntermediateCubeDimension = null;
            }

            if (propertyName == "IntermediateAttribute")
            {
                IntermediateAttribute = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base writes CubeDimensionName first, and then the two intermediate names follow
            // in a fixed order.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "IntermediateCubeDimensionName", IntermediateCubeDimension);
            EmitReferenceAttribute(builder, "IntermediateAttributeName", IntermediateAttribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer copies PropertyName and XmlElementName onto the new node's
            // existing XmlMapping. The husk takes none of this node's references; DuplicateInto
            // copies those.
            return new AstCubeDimensionReferenceBindingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base checks the target against the base type and sets CubeDimension before this
            // narrower check runs. A target that is a different binding subclass therefore already
            // has CubeDimension set when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubeDimensionReferenceBindingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each intermediate reference goes through DuplicateReference with the mapping and is
            // assigned through the target's setter.
            result.IntermediateCubeDimension = DuplicateReference(IntermediateCubeDimension, duplicateMapping);
            result.IntermediateAttribute = DuplicateReference(IntermediateAttribute, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a wrong item type throws InvalidCastException after the base
            // merge. Both references are then copied with no null check.
            var node = (AstCubeDimensionReferenceBindingNode)frameworkItem;
            IntermediateCubeDimension = node.IntermediateCubeDimension;
            IntermediateAttribute = node.IntermediateAttribute;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // EmitReferenceXml is called for both references with the requested name, whatever
            // that name is.
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "IntermediateCubeDimension", "IntermediateCubeDimensionName", IntermediateCubeDimension);
            EmitReferenceXml(propertyName, "IntermediateAttribute", "IntermediateAttributeName", IntermediateAttribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact, case-sensitive matching. Unmatched names, including CubeDimension, are passed
            // to the base.
            switch (propertyName)
            {
                case "IntermediateCubeDimension":
                    return IntermediateCubeDimension;
                case "IntermediateAttribute":
                    return IntermediateAttribute;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by ref through the base and both appends, which run
            // in declaration order.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "IntermediateCubeDimension", IntermediateCubeDimension);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "IntermediateAttribute", IntermediateAttribute);
        }

        public override bool StructureEquals(object value)
        {
            // The as cast gives null for null or another type, which returns false. The base then
            // compares CubeDimension after its own type test.
            var node = value as AstCubeDimensionReferenceBindingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && stops at the first mismatch, so IntermediateAttribute is compared only when
            // the intermediate cube dimensions match.
            return ReferenceStructureEquals(IntermediateCubeDimension, node.IntermediateCubeDimension)
                && ReferenceStructureEquals(IntermediateAttribute, node.IntermediateAttribute);
        }
    }
}
