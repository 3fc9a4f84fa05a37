/*
 * Models one input of a precedence constraint: a reference to a named output path, plus its
 * evaluation operation, evaluation value, expression and naming attributes. Attributes come in
 * through ParseAttribute, which only records OutputPathName as an unbound reference; BindReference
 * later resolves it against a symbol table, and the Biml, XML and JSON emitters write the values
 * back out. Each scalar lives in a backing field paired with a counter, and the setter passes both
 * to SetValue or SetReference. SsisObjectName is the one derived value: its getter falls back to
 * DefaultSsisObjectName. Emitting to Biml, duplicating, merging and structural comparison read the
 * backing field instead, so a derived name never turns into an explicit one.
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
    public partial class AstTaskflowInputPathNode : AstNode
    {
        /// <summary>
        /// Null until BindReference resolves OutputPathName or a caller assigns it; Validate
        /// reports it as required while it is null.
        /// </summary>
        private AstTaskflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        /// <summary>
        /// Constraint here and Success below are also the default arguments given to EmitAttribute
        /// and AppendJsonValue, so change the initialisers and those arguments together.
        /// </summary>
        private TaskEvaluationOperationType _evaluationOperation = TaskEvaluationOperationType.Constraint;
        private int _evaluationOperationSetCount;
        private TaskEvaluationOperationValue _evaluationValue = TaskEvaluationOperationValue.Success;
        private int _evaluationValueSetCount;
        private string _expression;
        private int _expressionSetCount;
        /// <summary>
        /// Null means no explicit name was set, and the SsisObjectName getter then derives one.
        /// Read this field rather than the property wherever only an explicitly set name belongs.
        /// </summary>
        private string _ssisObjectName;
        private int _ssisObjectNameSetCount;
        private string _pathAnnotation;
        private int _pathAnnotationSetCount;
        private string _pipelinePathRefId;
        private int _pipelinePathRefIdSetCount;
        private string _ssisName;
        private int _ssisNameSetCount;

        public AstTaskflowInputPathNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("OutputPathName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstTaskflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set
            {
                // SetReference stores the new value first, so OnOutputPathChanged already sees the
                // updated OutputPath.
                SetReference(ref _outputPath, value, "OutputPath", ref _outputPathSetCount);
                OnOutputPathChanged();
            }
        }

        /// <summary>
        /// Partial hook run after every OutputPath assignment, including those made by
        /// BindReference, ForceNull, DuplicateInto and MergeFrom.
        /// </summary>
        partial void OnOutputPathChanged();

        [AstXNameBinding("EvaluationOperation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TaskEvaluationOperationType EvaluationOperation
        {
            get { return _evaluationOperation; }
            set { SetValue(ref _evaluationOperation, value, "EvaluationOperation", ref _evaluationOperationSetCount); }
        }

        [AstXNameBinding("EvaluationValue", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TaskEvaluationOperationValue EvaluationValue
        {
            get { return _evaluationValue; }
            set { SetValue(ref _evaluationValue, value, "EvaluationValue", ref _evaluationValueSetCount); }
        }

        [AstXNameBinding("Expression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Expression
        {
            get { return _expression; }
            set { SetValue(ref _expression, value, "Expression", ref _expressionSetCount); }
        }

        [AstXNameBinding("SsisObjectName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SsisObjectName
        {
            // Take an input at position 1 in the Inputs of a constraints node whose nearest
            // AstTaskNode ancestor is named Load: this yields "Constraint Load 1". At position 0
            // it yields "Constraint Load", and with no task ancestor just "Constraint".
            get { return _ssisObjectName ?? DefaultSsisObjectName(); }
            set { SetValue(ref _ssisObjectName, value, "SsisObjectName", ref _ssisObjectNameSetCount); }
        }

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

        [AstXNameBinding("SsisName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SsisName
        {
            get { return _ssisName; }
            set { SetValue(ref _ssisName, value, "SsisName", ref _ssisNameSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTaskflowInputPathNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name for this node in Biml; it matches the "Input" name that the constraints
            // node's ParseChild maps to this type.
            return "Input";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The target is not looked up here because it may not be parsed yet. Instead the
            // reference is queued under the property name "OutputPath", which BindReference later
            // matches.
            if (attribute.Name == "OutputPathName")
            {
                AddUnboundReference("OutputPath", attribute, context);
                return;
            }

            if (attribute.Name == "EvaluationOperation")
            {
                ParseAttributeValue<TaskEvaluationOperationType>(attribute, "EvaluationOperation", value => EvaluationOperation = value);
                return;
            }

            if (attribute.Name == "EvaluationValue")
            {
                ParseAttributeValue<TaskEvaluationOperationValue>(attribute, "EvaluationValue", value => EvaluationValue = value);
                return;
            }

            if (attribute.Name == "Expression")
            {
                ParseAttributeValue<string>(attribute, "Expression", value => Expression = value);
                return;
            }

            if (attribute.Name == "SsisObjectName")
            {
                ParseAttributeValue<string>(attribute, "SsisObjectName", value => SsisObjectName = value);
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

            if (attribute.Name == "SsisName")
            {
                ParseAttributeValue<string>(attribute, "SsisName", value => SsisName = value);
                return;
            }

            // Any attribute not named above is handed to the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "OutputPath")
            {
                AstTaskflowOutputPathNode referenceValue = LookupReference<AstTaskflowOutputPathNode>(symbolTable, value);
                // If the lookup finds nothing, OutputPath is left unchanged and the request falls
                // through to the base, which decides the result.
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
            // Clears the reference first, then still lets the base handle the same property name.
            if (propertyName == "OutputPath")
            {
                OutputPath = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // OutputPath is written as the OutputPathName attribute, the same name ParseAttribute
            // accepts, so emitted Biml parses back into a reference.
            EmitReferenceAttribute(builder, "OutputPathName", OutputPath);
            EmitAttribute(builder, "EvaluationOperation", EvaluationOperation, TaskEvaluationOperationType.Constraint);
            EmitAttribute(builder, "EvaluationValue", EvaluationValue, TaskEvaluationOperationValue.Success);
            EmitAttribute(builder, "Expression", Expression, null);
            // Uses the backing field, not the property, so a derived default name is never written
            // out as an explicit attribute.
            EmitAttribute(builder, "SsisObjectName", _ssisObjectName, null);
            EmitAttribute(builder, "PathAnnotation", PathAnnotation, null);
            EmitAttribute(builder, "PipelinePathRefId", PipelinePathRefId, null);
            EmitAttribute(builder, "SsisName", SsisName, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only OutputPath is checked here; an OutputPathName that never resolved leaves it
            // null and is reported as required.
            if (OutputPath == null)
            {
                ReportRequired(validationReporter, "OutputPath");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the given parent and copies only the XML mapping names;
            // DuplicateInto fills in the properties afterwards.
            return new AstTaskflowInputPathNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTaskflowInputPathNode;
            if (result == null)
            {
                // This guard runs before any property is copied, but after base.DuplicateInto has
                // already run on the target.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference is translated through the same mapping used for the rest of the
            // duplicated tree, rather than copied as is.
            result.OutputPath = DuplicateReference(OutputPath, duplicateMapping);
            result.EvaluationOperation = EvaluationOperation;
            result.EvaluationValue = EvaluationValue;
            result.Expression = Expression;
            // Copies the backing field, so a target without an explicit name keeps deriving its
            // own name from its new position.
            result.SsisObjectName = _ssisObjectName;
            result.PathAnnotation = PathAnnotation;
            result.PipelinePathRefId = PipelinePathRefId;
            result.SsisName = SsisName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type fails with InvalidCastException, unlike
            // the ArgumentException thrown by DuplicateInto.
            var node = (AstTaskflowInputPathNode)frameworkItem;
            // Assigns the source's OutputPath object directly; unlike DuplicateInto, no mapping is
            // applied.
            OutputPath = node.OutputPath;
            EvaluationOperation = node.EvaluationOperation;
            EvaluationValue = node.EvaluationValue;
            Expression = node.Expression;
            SsisObjectName = node._ssisObjectName;
            PathAnnotation = node.PathAnnotation;
            PipelinePathRefId = node.PipelinePathRefId;
            SsisName = node.SsisName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call receives the requested propertyName alongside its own property name.
            // OutputPath is paired with OutputPathName, the attribute name used in Biml.
            EmitReferenceXml(propertyName, "OutputPath", "OutputPathName", OutputPath);
            EmitAttributeXml(propertyName, "EvaluationOperation", EvaluationOperation);
            EmitAttributeXml(propertyName, "EvaluationValue", EvaluationValue);
            EmitAttributeXml(propertyName, "Expression", Expression);
            EmitAttributeXml(propertyName, "SsisObjectName", _ssisObjectName);
            EmitAttributeXml(propertyName, "PathAnnotation", PathAnnotation);
            EmitAttributeXml(propertyName, "PipelinePathRefId", PipelinePathRefId);
            EmitAttributeXml(propertyName, "SsisName", SsisName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "EvaluationOperation":
                    return EvaluationOperation;
                case "EvaluationValue":
                    return EvaluationValue;
                case "Expression":
                    return Expression;
                case "SsisObjectName":
                    // Returns the property, so a derived default name is reported here even when
                    // none was set.
                    return SsisObjectName;
                case "PathAnnotation":
                    return PathAnnotation;
                case "PipelinePathRefId":
                    return PipelinePathRefId;
                case "SsisName":
                    return SsisName;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "OutputPath", OutputPath);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EvaluationOperation", EvaluationOperation, TaskEvaluationOperationType.Constraint);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EvaluationValue", EvaluationValue, TaskEvaluationOperationValue.Success);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Expression", Expression, null);
            // Also reads the property, so JSON carries the derived name; the Biml emitter, by
            // contrast, writes only an explicit name.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisObjectName", SsisObjectName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PathAnnotation", PathAnnotation, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PipelinePathRefId", PipelinePathRefId, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisName", SsisName, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTaskflowInputPathNode;
            // Returns false for null or another type before the base comparison result is used.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // SsisObjectName is compared by backing field, so two inputs with no explicit name are
            // equal even when their derived names differ by position. OutputPath is compared with
            // ReferenceStructureEquals.
            return ReferenceStructureEquals(OutputPath, node.OutputPath)
                && Equals(EvaluationOperation, node.EvaluationOperation)
                && Equals(EvaluationValue, node.EvaluationValue)
                && Equals(Expression, node.Expression)
                && Equals(_ssisObjectName, node._ssisObjectName)
                && Equals(PathAnnotation, node.PathAnnotation)
                && Equals(PipelinePathRefId, node.PipelinePathRefId)
                && Equals(SsisName, node.SsisName);
        }
    }
}
