/*
 * Models an override entry that names a dataflow output path node and carries an optional
 * annotation string. The annotation is a plain attribute value, but the output path is a
 * reference. Parsing only records the OutputPathName attribute as unbound, and BindReference later
 * looks the text up in a symbol table and assigns OutputPath. Validation reports the reference as
 * required while it is null. Duplication passes it through the duplicate mapping. Emission, JSON
 * output and comparison use reference-specific helpers, and merging shares the same target node.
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
    public partial class AstDataflowOutputPathOverrideNode : AstNode
    {
        /// <summary>
        /// Backing field and set counter for the optional annotation.
        /// </summary>
        private string _pathAnnotation;
        private int _pathAnnotationSetCount;
        /// <summary>
        /// Holds the referenced output path node itself, not its name; the counter beside it is
        /// passed to SetReference.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;

        public AstDataflowOutputPathOverrideNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("PathAnnotation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PathAnnotation
        {
            get { return _pathAnnotation; }
            set { SetValue(ref _pathAnnotation, value, "PathAnnotation", ref _pathAnnotationSetCount); }
        }

        /// <summary>
        /// The property is called OutputPath, but its XML attribute is OutputPathName and its role
        /// is Reference, so the XML carries a name to resolve rather than a nested element.
        /// </summary>
        [AstXNameBinding("OutputPathName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set
            {
                // Uses SetReference rather than SetValue because the value is another node.
                // OnOutputPathChanged runs after every assignment, including null and assignments
                // made by binding, merging or ForceNull.
                SetReference(ref _outputPath, value, "OutputPath", ref _outputPathSetCount);
                OnOutputPathChanged();
            }
        }

        /// <summary>
        /// A partial method declared without a body; when no part of the class supplies one, C#
        /// drops the call in the setter.
        /// </summary>
        partial void OnOutputPathChanged();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowOutputPathOverrideNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name DataflowOutputPathOverride, distinct from the type name.
            return "DataflowOutputPathOverride";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "PathAnnotation")
            {
                ParseAttributeValue<string>(attribute, "PathAnnotation", value => PathAnnotation = value);
                return;
            }

            if (attribute.Name == "OutputPathName")
            {
                // The attribute text is not resolved here. It is recorded as an unbound reference
                // under the property name OutputPath rather than the attribute name, because
                // BindReference matches on that property name.
                AddUnboundReference("OutputPath", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "OutputPath")
            {
                // Looks the text up as an output path node. If nothing is found, control falls
                // through to the base implementation instead of returning false, so the base
                // decides the result.
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    OutputPath = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing through the setter keeps OnOutputPathChanged in play; the base is then
            // called for every property name, OutputPath included.
            if (propertyName == "OutputPath")
            {
                OutputPath = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "PathAnnotation", PathAnnotation, null);
            // The reference is written under its attribute name OutputPathName, with no default
            // argument, unlike the annotation.
            EmitReferenceAttribute(builder, "OutputPathName", OutputPath);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // A null reference is reported as required whether it was never set, failed to bind,
            // or was forced to null; the annotation is optional and not checked.
            if (OutputPath == null)
            {
                ReportRequired(validationReporter, "OutputPath");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstDataflowOutputPathOverrideNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowOutputPathOverrideNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.PathAnnotation = PathAnnotation;
            // The reference goes through DuplicateReference with the original-to-duplicate mapping
            // instead of being assigned as is, unlike the plain annotation string.
            result.OutputPath = DuplicateReference(OutputPath, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstDataflowOutputPathOverrideNode)frameworkItem;
            PathAnnotation = node.PathAnnotation;
            // Assigns the very node the source points at, null included, after a cast that throws
            // InvalidCastException for another type once the base merge has run.
            OutputPath = node.OutputPath;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "PathAnnotation", PathAnnotation);
            // Takes both the property name and the attribute name, since the two differ for this
            // reference.
            EmitReferenceXml(propertyName, "OutputPath", "OutputPathName", OutputPath);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "PathAnnotation":
                    return PathAnnotation;
                case "OutputPath":
                    // Returns the referenced node object, not its name.
                    return OutputPath;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PathAnnotation", PathAnnotation, null);
            // The reference helper takes includeNullValues but no default value or
            // includeDefaultValues, unlike the annotation call above.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "OutputPath", OutputPath);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDataflowOutputPathOverrideNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The annotation is compared by string content, with two nulls equal, and the
            // reference through ReferenceStructureEquals. A mismatch in either, or in the base
            // comparison, yields false.
            return Equals(PathAnnotation, node.PathAnnotation)
                && ReferenceStructureEquals(OutputPath, node.OutputPath);
        }
    }
}
