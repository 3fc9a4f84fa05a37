/*
 * Holds a transformation component's locale id, external-metadata validation flag and optional
 * error-handling child, and carries them through the node model's operations: parsing Biml,
 * emitting Biml, XML and JSON, duplicating, merging, lookup by property name and structural
 * comparison. Each override calls the base class first and then handles these three properties, so
 * a new property has to be added to each of these methods. The field defaults -1 and true also
 * appear as the default arguments in Biml and JSON emission, and the two places must stay in step.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public abstract partial class AstTransformationNode : AstNamedNode, IDataflowItem, IScopeBoundary
    {
        /// <summary>
        /// -1 means no locale was set; the same -1 is passed as the default to EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        private int _localeId = -1;
        /// <summary>
        /// Each property has its own counter, passed by ref to SetValue or SetChild together with
        /// its field.
        /// </summary>
        private int _localeIdSetCount;
        private bool _validateExternalMetadata = true;
        private int _validateExternalMetadataSetCount;
        /// <summary>
        /// Null when the Biml has no ErrorHandling element; emission, HasAnyBimlChildNodes,
        /// DefinedAstNodes and StructureEquals all accept null.
        /// </summary>
        private AstComponentErrorHandlingNode _errorHandling;
        private int _errorHandlingSetCount;

        protected AstTransformationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("LocaleId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LocaleId
        {
            get { return _localeId; }
            // Goes through SetValue rather than a plain assignment, so the property name and its
            // counter go with each change.
            set { SetValue(ref _localeId, value, "LocaleId", ref _localeIdSetCount); }
        }

        [AstXNameBinding("ValidateExternalMetadata", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ValidateExternalMetadata
        {
            get { return _validateExternalMetadata; }
            set { SetValue(ref _validateExternalMetadata, value, "ValidateExternalMetadata", ref _validateExternalMetadataSetCount); }
        }

        [AstXNameBinding("ErrorHandling", PropertyRole.Definition, SchemaType.Child, false)]
        public AstComponentErrorHandlingNode ErrorHandling
        {
            get { return _errorHandling; }
            // SetChild rather than SetValue, because the value is a child node and not a scalar.
            set { SetChild(ref _errorHandling, value, "ErrorHandling", ref _errorHandlingSetCount); }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            // Returns the single readonly instance created with the object, so callers add to and
            // read from the same list.
            get { return _importedScopeChildren; }
        }

        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        /// <summary>
        /// Uses new to hide the base class's static of the same name; which one is used depends on
        /// the static type named.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTransformationNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The return after each match keeps the base parser from handling the same attribute a
            // second time.
            if (attribute.Name == "LocaleId")
            {
                ParseAttributeValue<int>(attribute, "LocaleId", value => LocaleId = value);
                return;
            }

            if (attribute.Name == "ValidateExternalMetadata")
            {
                ParseAttributeValue<bool>(attribute, "ValidateExternalMetadata", value => ValidateExternalMetadata = value);
                return;
            }

            // Any attribute not named here is passed to the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "ErrorHandling", context))
            {
                // The factory lambda creates the node with this component as its parent.
                ErrorHandling = ParseSingleton<AstComponentErrorHandlingNode>(child, "ErrorHandling", context, elementName => new AstComponentErrorHandlingNode(this));
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base attributes are written first, so these two come after the inherited ones in
            // the output.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "LocaleId", LocaleId, -1);
            EmitAttribute(builder, "ValidateExternalMetadata", ValidateExternalMetadata, true);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitChild is the left operand so that it runs even when the base already wrote
            // children; with the operands swapped, the || would skip it once hasChildren was true.
            hasChildren = EmitChild(builder, indentCount, ErrorHandling) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Must agree with GetBimlChildFragment: true exactly when this class or the base has a
            // child to emit.
            return ErrorHandling != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (ErrorHandling != null)
            {
                // Added after the base's nodes, so callers that walk DefinedAstNodes see the
                // error-handling node last.
                list.Add(ErrorHandling);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check comes after base.DuplicateInto has already run; a target of the wrong
            // type throws ArgumentException.
            var result = targetItem as AstTransformationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.LocaleId = LocaleId;
            result.ValidateExternalMetadata = ValidateExternalMetadata;
            // The mapping is passed on, so the copied child is recorded against its source for
            // other references in the same duplication.
            result.ErrorHandling = DuplicateChild(ErrorHandling, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of the wrong type throws InvalidCastException here rather
            // than ArgumentException.
            var node = (AstTransformationNode)frameworkItem;
            LocaleId = node.LocaleId;
            ValidateExternalMetadata = node.ValidateExternalMetadata;
            // MergeChild is given the current child and the incoming one, together with the
            // unbound references to resolve.
            ErrorHandling = MergeChild(ErrorHandling, node.ErrorHandling, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The requested property name is passed to each helper together with the helper's own
            // name.
            EmitAttributeXml(propertyName, "LocaleId", LocaleId);
            EmitAttributeXml(propertyName, "ValidateExternalMetadata", ValidateExternalMetadata);
            EmitChildXml(propertyName, "ErrorHandling", ErrorHandling);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names not matched here fall through to the base, so a subclass or base property with
            // the same name would be shadowed.
            switch (propertyName)
            {
                case "LocaleId":
                    return LocaleId;
                case "ValidateExternalMetadata":
                    return ValidateExternalMetadata;
                case "ErrorHandling":
                    return ErrorHandling;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The defaults -1 and true match the field initializers, so includeDefaultValues
            // decides whether untouched values are written.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LocaleId", LocaleId, -1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ValidateExternalMetadata", ValidateExternalMetadata, true);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ErrorHandling", ErrorHandling);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTransformationNode;
            // Null or another type gives false before the base comparison runs; the base must also
            // match before the own fields are checked.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Equals on the boxed int and bool compares values; ErrorHandling is compared by
            // structure and not by reference.
            return Equals(LocaleId, node.LocaleId)
                && Equals(ValidateExternalMetadata, node.ValidateExternalMetadata)
                && ChildStructureEquals(ErrorHandling, node.ErrorHandling);
        }
    }
}
