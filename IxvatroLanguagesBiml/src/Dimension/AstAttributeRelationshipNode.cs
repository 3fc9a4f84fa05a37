/*
 * Defines a relationship between two attributes, a parent and a child, each held as a reference
 * that is resolved by name. ParseAttribute records the ParentAttributeName and ChildAttributeName
 * values as unbound references, and BindReference later looks them up in the symbol table and
 * assigns them through the setters. Each setter calls SetReference and then a partial change hook.
 * Validate reports each endpoint that is still null, and the same two properties take a matching
 * path through Biml and XML emitting, JSON output, duplication, merging, lookup by name and
 * structural comparison.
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

namespace Ixvatro.Languages.Biml.Dimension
{
    public partial class AstAttributeRelationshipNode : AstNamedNode
    {
        /// <summary>
        /// Each endpoint has its own counter, passed by reference to SetReference along with the
        /// property name.
        /// </summary>
        private AstAttributeNode _parentAttribute;
        private int _parentAttributeSetCount;
        private AstAttributeNode _childAttribute;
        private int _childAttributeSetCount;

        public AstAttributeRelationshipNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ParentAttributeName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAttributeNode ParentAttribute
        {
            get { return _parentAttribute; }
            set
            {
                // SetReference runs first and the change hook runs after it, so the hook sees the
                // new parent.
                SetReference(ref _parentAttribute, value, "ParentAttribute", ref _parentAttributeSetCount);
                OnParentAttributeChanged();
            }
        }

        /// <summary>
        /// Declared without a body; C# removes calls to it unless another part of the class
        /// implements it.
        /// </summary>
        partial void OnParentAttributeChanged();

        [AstXNameBinding("ChildAttributeName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAttributeNode ChildAttribute
        {
            get { return _childAttribute; }
            set
            {
                SetReference(ref _childAttribute, value, "ChildAttribute", ref _childAttributeSetCount);
                OnChildAttributeChanged();
            }
        }

        partial void OnChildAttributeChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAttributeRelationshipNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The Biml element name is "Relationship", which is not the same as the class name.
            return "Relationship";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ParentAttributeName")
            {
                // The name is stored, not resolved; the key "ParentAttribute" must match the
                // string BindReference checks for.
                AddUnboundReference("ParentAttribute", attribute, context);
                return;
            }

            if (attribute.Name == "ChildAttributeName")
            {
                AddUnboundReference("ChildAttribute", attribute, context);
                return;
            }

            // Only attribute names not handled above reach the base class.
            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "ParentAttribute")
            {
                // When no attribute matches the name, control falls through past the child check
                // to base.BindReference, and no value is assigned here.
                AstAttributeNode referenceValue = LookupReference<AstAttributeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    ParentAttribute = referenceValue;
                    return true;
                }
            }

            if (propertyName == "ChildAttribute")
            {
                AstAttributeNode referenceValue = LookupReference<AstAttributeNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    ChildAttribute = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Both checks are independent, and base.ForceNull always runs afterwards with the same
            // property name.
            if (propertyName == "ParentAttribute")
            {
                ParentAttribute = null;
            }

            if (propertyName == "ChildAttribute")
            {
                ChildAttribute = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes come first, then the parent name and then the child name.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ParentAttributeName", ParentAttribute);
            EmitReferenceAttribute(builder, "ChildAttributeName", ChildAttribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The checks are independent, so a relationship missing both endpoints produces two
            // reports.
            if (ParentAttribute == null)
            {
                ReportRequired(validationReporter, "ParentAttribute");
            }
            if (ChildAttribute == null)
            {
                ReportRequired(validationReporter, "ChildAttribute");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only an empty node with the same XML mapping is created here; DuplicateInto copies
            // the endpoints into it afterwards.
            return new AstAttributeRelationshipNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // been partly filled when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAttributeRelationshipNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Endpoints are mapped through duplicateMapping, so a duplicated tree can point at its
            // own copies of the attributes.
            result.ParentAttribute = DuplicateReference(ParentAttribute, duplicateMapping);
            result.ChildAttribute = DuplicateReference(ChildAttribute, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException.
            var node = (AstAttributeRelationshipNode)frameworkItem;
            // Endpoints are copied without remapping, so the merged node points at the same
            // attribute objects as the source.
            ParentAttribute = node.ParentAttribute;
            ChildAttribute = node.ChildAttribute;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Both the property name and the XML attribute name are passed, because they differ
            // here.
            EmitReferenceXml(propertyName, "ParentAttribute", "ParentAttributeName", ParentAttribute);
            EmitReferenceXml(propertyName, "ChildAttribute", "ChildAttributeName", ChildAttribute);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // The keys are property names, not the XML names such as "ParentAttributeName".
                case "ParentAttribute":
                    return ParentAttribute;
                case "ChildAttribute":
                    return ChildAttribute;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // JSON uses the property names as keys; includeNullValues applies to an endpoint that
            // is still unset.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "ParentAttribute", ParentAttribute);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "ChildAttribute", ChildAttribute);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAttributeRelationshipNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // This instance comparison checks the type and the base first and uses
            // ReferenceStructureEquals for each endpoint, while the static overload compares the
            // endpoints with ==.
            return ReferenceStructureEquals(ParentAttribute, node.ParentAttribute)
                && ReferenceStructureEquals(ChildAttribute, node.ChildAttribute);
        }
    }
}
