/*
 * Models one Output entry in component error handling: a reference to a dataflow output path,
 * error and truncation row dispositions that start at FailComponent, and a list of column nodes.
 * The Output reference is not parsed directly; the OutputName attribute is queued as an unbound
 * reference and later resolved by BindReference through a symbol table. Emitting writes it back
 * under OutputName. Every assignment to Output, whether from binding, ForceNull, duplication or
 * merging, also calls the OnOutputChanged hook. Validate reports Output as required while it is
 * null, so an OutputName that never bound leaves it null and is reported.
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
    public partial class AstComponentErrorHandlingOutputNode : AstNode
    {
        /// <summary>
        /// Holds the resolved node, not its name; the name from OutputName is only turned into this
        /// node by BindReference.
        /// </summary>
        private AstDataflowOutputPathNode _output;
        /// <summary>
        /// Passed by reference to SetReference; Validate tests Output for null instead of reading
        /// this count.
        /// </summary>
        private int _outputSetCount;
        private ErrorRowDisposition _errorRowDisposition = ErrorRowDisposition.FailComponent;
        private int _errorRowDispositionSetCount;
        private TruncationRowDisposition _truncationRowDisposition = TruncationRowDisposition.FailComponent;
        private int _truncationRowDispositionSetCount;
        private VulcanCollection<AstComponentErrorHandlingColumnNode> _columns;

        public AstComponentErrorHandlingOutputNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstComponentErrorHandlingColumnNode>("Columns");
        }

        /// <summary>
        /// The XML attribute is OutputName while the property and binding key are "Output";
        /// ParseAttribute, BindReference, ForceNull and EmitReferenceXml each translate between the
        /// two.
        /// </summary>
        [AstXNameBinding("OutputName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstDataflowOutputPathNode Output
        {
            get { return _output; }
            set
            {
                // SetReference runs before the hook, so OnOutputChanged sees the new value already
                // stored in _output.
                SetReference(ref _output, value, "Output", ref _outputSetCount);
                OnOutputChanged();
            }
        }

        /// <summary>
        /// Partial hook called after every assignment through the Output setter.
        /// </summary>
        partial void OnOutputChanged();

        [AstXNameBinding("ErrorRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ErrorRowDisposition ErrorRowDisposition
        {
            get { return _errorRowDisposition; }
            set { SetValue(ref _errorRowDisposition, value, "ErrorRowDisposition", ref _errorRowDispositionSetCount); }
        }

        [AstXNameBinding("TruncationRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TruncationRowDisposition TruncationRowDisposition
        {
            get { return _truncationRowDisposition; }
            set { SetValue(ref _truncationRowDisposition, value, "TruncationRowDisposition", ref _truncationRowDispositionSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstComponentErrorHandlingColumnNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentErrorHandlingOutputNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Output";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "OutputName")
            {
                // The attribute text is not resolved here; it is queued under the property name
                // "Output" so that BindReference can resolve it later.
                AddUnboundReference("Output", attribute, context);
                return;
            }

            if (attribute.Name == "ErrorRowDisposition")
            {
                ParseAttributeValue<ErrorRowDisposition>(attribute, "ErrorRowDisposition", value => ErrorRowDisposition = value);
                return;
            }

            if (attribute.Name == "TruncationRowDisposition")
            {
                ParseAttributeValue<TruncationRowDisposition>(attribute, "TruncationRowDisposition", value => TruncationRowDisposition = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                ParseCollection<AstComponentErrorHandlingColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstComponentErrorHandlingColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Output")
            {
                // Example: OutputName="X" queued during parsing arrives here as value "X"; if the
                // symbol table yields an output path for it, Output is set and true is returned,
                // otherwise the call falls through to the base.
                AstDataflowOutputPathNode referenceValue = LookupReference<AstDataflowOutputPathNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Output = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing goes through the setter, so OnOutputChanged fires; base.ForceNull is then
            // called for every property name, including "Output".
            if (propertyName == "Output")
            {
                Output = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Writes the reference under OutputName, the same attribute name ParseAttribute reads,
            // so emitted Biml parses back into an unbound reference.
            EmitReferenceAttribute(builder, "OutputName", Output);
            EmitAttribute(builder, "ErrorRowDisposition", ErrorRowDisposition, ErrorRowDisposition.FailComponent);
            EmitAttribute(builder, "TruncationRowDisposition", TruncationRowDisposition, TruncationRowDisposition.FailComponent);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection stays left of || so the columns are emitted even when the base
            // already wrote children.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Example: one column gives true at once; with no columns the base alone decides.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Columns are appended after the base's nodes, so the base's items come first.
            if (_columns != null)
            {
                foreach (AstComponentErrorHandlingColumnNode item in _columns)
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
            // Checks the reference itself rather than _outputSetCount, so both assigning null and
            // a failed binding end in a required report.
            if (Output == null)
            {
                ReportRequired(validationReporter, "Output");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under the given parent, copying only the XML
            // mapping names; DuplicateInto fills in the reference, values and columns.
            return new AstComponentErrorHandlingOutputNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target has already received the
            // base's data when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstComponentErrorHandlingOutputNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the shared mapping rather than
            // being assigned straight across, and the result passes through the setter and its
            // hook.
            result.Output = DuplicateReference(Output, duplicateMapping);
            result.ErrorRowDisposition = ErrorRowDisposition;
            result.TruncationRowDisposition = TruncationRowDisposition;
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a node of another type throws InvalidCastException.
            var node = (AstComponentErrorHandlingOutputNode)frameworkItem;
            // The source's bound node is assigned through the setter, so OnOutputChanged fires; no
            // set count is copied, unlike InputName in the input node.
            Output = node.Output;
            ErrorRowDisposition = node.ErrorRowDisposition;
            TruncationRowDisposition = node.TruncationRowDisposition;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Takes both the property name "Output" and the attribute name "OutputName" because
            // the two differ for this reference.
            EmitReferenceXml(propertyName, "Output", "OutputName", Output);
            EmitAttributeXml(propertyName, "ErrorRowDisposition", ErrorRowDisposition);
            EmitAttributeXml(propertyName, "TruncationRowDisposition", TruncationRowDisposition);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Returns the resolved path node, not the OutputName text, and null when nothing
                // is bound.
                case "Output":
                    return Output;
                case "ErrorRowDisposition":
                    return ErrorRowDisposition;
                case "TruncationRowDisposition":
                    return TruncationRowDisposition;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // AppendJsonReference takes only includeNullValues, with no default value or
            // includeDefaultValues flag, unlike the disposition entries after it.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Output", Output);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorRowDisposition", ErrorRowDisposition, ErrorRowDisposition.FailComponent);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TruncationRowDisposition", TruncationRowDisposition, TruncationRowDisposition.FailComponent);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstComponentErrorHandlingOutputNode;
            // A null or differently typed value returns false before base.StructureEquals is
            // called.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The reference is compared with ReferenceStructureEquals rather than Equals, then the
            // dispositions and columns; the first mismatch ends the check.
            return ReferenceStructureEquals(Output, node.Output)
                && Equals(ErrorRowDisposition, node.ErrorRowDisposition)
                && Equals(TruncationRowDisposition, node.TruncationRowDisposition)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
