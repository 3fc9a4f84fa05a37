/*
 * Represents a dataflow input that is connected to an output path by reference, plus two free-text
 * strings, a path annotation and a pipeline path reference id. Parsing does not resolve the
 * OutputPathName attribute: it records an unbound reference, and BindReference later looks the
 * name up in a symbol table and assigns OutputPath. The OutputPath setter also raises the
 * OnOutputPathChanged hook. Validation requires that reference on every input except
 * AstTransformationNode.ImplicitInputPath. The other members copy, merge, serialize, look up and
 * compare these three properties on top of the base node.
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
    public partial class AstDataflowInputPathNode : AstNamedNode
    {
        /// <summary>
        /// Holds the resolved output path object, not its name, and stays null until binding or
        /// another assignment sets it.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private string _pathAnnotation;
        private int _pathAnnotationSetCount;
        private string _pipelinePathRefId;
        private int _pipelinePathRefIdSetCount;

        public AstDataflowInputPathNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("OutputPathName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set
            {
                // SetReference runs before the change hook, so an implementation of
                // OnOutputPathChanged sees the new value. Every assignment raises the hook,
                // including the null written by ForceNull and the value written by BindReference.
                SetReference(ref _outputPath, value, "OutputPath", ref _outputPathSetCount);
                OnOutputPathChanged();
            }
        }

        /// <summary>
        /// A partial void method may have no implementation, and calls to it then have no effect.
        /// </summary>
        partial void OnOutputPathChanged();

        /// <summary>
        /// String properties start as null, and null is the default passed to the BIML and JSON
        /// writers.
        /// </summary>
        [AstXNameBinding("PathAnnotation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PathAnnotation
        {
            get { return _pathAnnotation; }
            set { SetValue(ref _pathAnnotation, value, "PathAnnotation", ref _pathAnnotationSetCount); }
        }

        [AstXNameBinding("PipelinePathRefId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PipelinePathRefId
        {
            get { return _pipelinePathRefId; }
            set { SetValue(ref _pipelinePathRefId, value, "PipelinePathRefId", ref _pipelinePathRefIdSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowInputPathNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "InputPath";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "OutputPathName")
            {
                // Only the name is recorded here, and it is recorded under the property name
                // OutputPath, not the attribute name; BindReference and ForceNull are keyed by
                // that property name.
                AddUnboundReference("OutputPath", attribute, context);
                return;
            }

            if (attribute.Name == "PathAnnotation")
            {
                ParseAttributeValue<string>(attribute, "PathAnnotation", value => PathAnnotation = value);
                return;
            }

            if (attribute.Name == "PipelinePathRefId")
            {
                ParseAttributeValue<string>(attribute, "PipelinePathRefId", value => PipelinePathRefId = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// For OutputPath, looks up the recorded name as an AstDataflowOutputPathNode. A successful
        /// lookup assigns the result and returns true; a null lookup result falls through to the
        /// base, as does every other property name.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "OutputPath")
            {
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
            // Clearing goes through the setter, so the change hook still fires. The base is called
            // for every property name, including OutputPath.
            if (propertyName == "OutputPath")
            {
                OutputPath = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Writes the reference under OutputPathName, the same attribute name ParseAttribute
            // reads, so the written BIML parses back into an unbound reference.
            EmitReferenceAttribute(builder, "OutputPathName", OutputPath);
            EmitAttribute(builder, "PathAnnotation", PathAnnotation, null);
            EmitAttribute(builder, "PipelinePathRefId", PipelinePathRefId, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            // Base validation runs first; OutputPath is then checked, with the shared implicit
            // input instance compared using !=.
            base.Validate(validationReporter);
            // The implicit input with no output to follow is reported by its component's data flow.
            if (OutputPath == null && this != AstTransformationNode.ImplicitInputPath)
            {
                ReportRequired(validationReporter, "OutputPath");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstDataflowInputPathNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check comes after the base copy, so a wrong target has already received the
            // base members when the exception is thrown.
            var result = targetItem as AstDataflowInputPathNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the mapping table instead of
            // being assigned as is.
            result.OutputPath = DuplicateReference(OutputPath, duplicateMapping);
            result.PathAnnotation = PathAnnotation;
            result.PipelinePathRefId = PipelinePathRefId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast, so a node of another type throws InvalidCastException after the base
            // merge has run.
            var node = (AstDataflowInputPathNode)frameworkItem;
            // The reference is taken as is, so the merged node points at the same output path
            // object as the source, and the hook fires on this node.
            OutputPath = node.OutputPath;
            PathAnnotation = node.PathAnnotation;
            PipelinePathRefId = node.PipelinePathRefId;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "OutputPath", "OutputPathName", OutputPath);
            EmitAttributeXml(propertyName, "PathAnnotation", PathAnnotation);
            EmitAttributeXml(propertyName, "PipelinePathRefId", PipelinePathRefId);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "PathAnnotation":
                    return PathAnnotation;
                case "PipelinePathRefId":
                    return PipelinePathRefId;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The reference has its own helper, which takes includeNullValues but not
            // includeDefaultValues.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "OutputPath", OutputPath);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PathAnnotation", PathAnnotation, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PipelinePathRefId", PipelinePathRefId, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before asking the base.
            var node = value as AstDataflowInputPathNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Output paths are compared with ReferenceStructureEquals rather than Equals. The
            // strings use Equals(object, object), which is ordinal for strings and treats two
            // nulls as equal and one null as unequal.
            return ReferenceStructureEquals(OutputPath, node.OutputPath)
                && Equals(PathAnnotation, node.PathAnnotation)
                && Equals(PipelinePathRefId, node.PipelinePathRefId);
        }
    }
}
