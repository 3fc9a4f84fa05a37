/*
 * Holds one reference entry inside a cube perspective. It points at one named node through Target
 * and can nest further references in Attributes, Hierarchies and Measures, so references form a
 * tree of any depth under a perspective. Target is read from a TargetName attribute in two steps:
 * parsing stores the raw name as an unbound reference, and a later BindReference call looks it up
 * in a symbol table and assigns the result. Every write to Target, whether from binding, merging,
 * duplication or ForceNull, goes through the property setter, so the reference bookkeeping and the
 * OnTargetChanged hook run each time. Validation reports a missing Target.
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
    public partial class AstCubePerspectiveReferenceNode : AstNode
    {
        /// <summary>
        /// _target points at a node defined elsewhere rather than owning a child. _targetSetCount
        /// is passed by ref to SetReference on every assignment.
        /// </summary>
        private AstNamedNode _target;
        private int _targetSetCount;
        /// <summary>
        /// Nested reference lists of this same type, which is what lets references nest without a
        /// depth limit.
        /// </summary>
        private VulcanCollection<AstCubePerspectiveReferenceNode> _attributes;
        private VulcanCollection<AstCubePerspectiveReferenceNode> _hierarchies;
        private VulcanCollection<AstCubePerspectiveReferenceNode> _measures;

        public AstCubePerspectiveReferenceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _attributes = CreateCollection<AstCubePerspectiveReferenceNode>("Attributes");
            _hierarchies = CreateCollection<AstCubePerspectiveReferenceNode>("Hierarchies");
            _measures = CreateCollection<AstCubePerspectiveReferenceNode>("Measures");
        }

        /// <summary>
        /// Bound from the TargetName attribute with the Reference role, unlike the three lists,
        /// which are Definition children.
        /// </summary>
        [AstXNameBinding("TargetName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstNamedNode Target
        {
            get { return _target; }
            // Every assignment, null included, goes through SetReference and then fires
            // OnTargetChanged, even when the new value equals the old one.
            set
            {
                SetReference(ref _target, value, "Target", ref _targetSetCount);
                OnTargetChanged();
            }
        }

        /// <summary>
        /// Partial hook called after every Target assignment; if no body is supplied for it, the
        /// call does nothing.
        /// </summary>
        partial void OnTargetChanged();

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Attributes
        {
            get { return _attributes; }
        }

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Hierarchies
        {
            get { return _hierarchies; }
        }

        [AstXNameBinding("Reference", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubePerspectiveReferenceNode> Measures
        {
            get { return _measures; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCubePerspectiveReferenceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Reference";
        }

        /// <summary>
        /// TargetName is not resolved here. The raw attribute is queued as an unbound reference for
        /// "Target" and the method returns, so the base never parses it. Example:
        /// TargetName="Sales" leaves Target null until BindReference later receives "Sales" for
        /// "Target".
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "TargetName")
            {
                AddUnboundReference("Target", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Same wrapper dispatch as the perspective node. A matched Attributes, Hierarchies or
        /// Measures element fills its list and returns; anything else goes to the base. The factory
        /// creates a child reference parented to this reference for "Reference" and returns null
        /// for other names.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Attributes", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Attributes, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Hierarchies", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Hierarchies, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "Measures", context))
            {
                ParseCollection<AstCubePerspectiveReferenceNode>(child, Measures, context, elementName => elementName == "Reference" ? new AstCubePerspectiveReferenceNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Resolves the queued "Target" name: LookupReference looks up value in symbolTable as an
        /// AstNamedNode. On success the setter assigns it and the method returns true. If the
        /// lookup gives null, or propertyName is anything else, the call falls through to the base
        /// and returns its result; in the failed case Target keeps its earlier value.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Target")
            {
                AstNamedNode referenceValue = LookupReference<AstNamedNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Target = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clears Target through the setter so the hook fires. base.ForceNull is still called
        /// afterwards for every name, "Target" included.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Target")
            {
                Target = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// TargetName is written after the base attributes, through EmitReferenceAttribute with the
        /// current Target.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "TargetName", Target);
        }

        /// <summary>
        /// Base children first, then Attributes, Hierarchies and Measures in that order.
        /// EmitCollection comes before || so every list is emitted even after hasChildren turns
        /// true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Attributes", Attributes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Hierarchies", Hierarchies) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Measures", Measures) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Returns true on the first non-empty list. The base is consulted only when all three are
        /// empty.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Attributes.Count > 0 || Hierarchies.Count > 0 || Measures.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds only the direct items of the three lists after the base entries; deeper nested
        /// references are not walked here.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_attributes != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _attributes)
                {
                    list.Add(item);
                }
            }
            if (_hierarchies != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _hierarchies)
                {
                    list.Add(item);
                }
            }
            if (_measures != null)
            {
                foreach (AstCubePerspectiveReferenceNode item in _measures)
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
            if (Target == null)
            {
                ReportRequired(validationReporter, "Target");
            }
        }

        /// <summary>
        /// Empty reference under the new parent with only the two XmlMapping values copied. Target
        /// and the lists are set later by DuplicateInto.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstCubePerspectiveReferenceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// Rejects a target of another type with ArgumentException. Target is passed with the
        /// mapping to DuplicateReference rather than assigned directly, and the three nested lists
        /// are then duplicated in order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCubePerspectiveReferenceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Target = DuplicateReference(Target, duplicateMapping);
            DuplicateCollection(Attributes, result.Attributes, duplicateMapping);
            DuplicateCollection(Hierarchies, result.Hierarchies, duplicateMapping);
            DuplicateCollection(Measures, result.Measures, duplicateMapping);
        }

        /// <summary>
        /// Target is overwritten from the source without a null check, so merging a source whose
        /// Target is null clears this one. The lists are merged pairwise, and the direct cast
        /// throws InvalidCastException for a source of another type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstCubePerspectiveReferenceNode)frameworkItem;
            Target = node.Target;
            MergeCollection(Attributes, node.Attributes, unboundReferences, mergeBoundXObjects);
            MergeCollection(Hierarchies, node.Hierarchies, unboundReferences, mergeBoundXObjects);
            MergeCollection(Measures, node.Measures, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// The base handles its own properties first. EmitReferenceXml then gets the requested
        /// propertyName together with "Target" and "TargetName"; this override does no name check
        /// of its own.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Target", "TargetName", Target);
        }

        /// <summary>
        /// The exact, case-sensitive name selects Target or one of the live lists; any other name
        /// goes to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Target":
                    return Target;
                case "Attributes":
                    return Attributes;
                case "Hierarchies":
                    return Hierarchies;
                case "Measures":
                    return Measures;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Target is written through AppendJsonReference, which gets only the naming and null
        /// flags, ahead of the three lists. includeLeadingComma is threaded by ref through every
        /// call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Target", Target);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Attributes", Attributes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Hierarchies", Hierarchies);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Measures", Measures);
        }

        /// <summary>
        /// Targets are compared with ReferenceStructureEquals before any list, so differing targets
        /// return false without walking the nested trees. A null or another type returns false
        /// before the base is asked.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstCubePerspectiveReferenceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Target, node.Target)
                && CollectionStructureEquals(Attributes, node.Attributes)
                && CollectionStructureEquals(Hierarchies, node.Hierarchies)
                && CollectionStructureEquals(Measures, node.Measures);
        }
    }
}
