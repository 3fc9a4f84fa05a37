/*
 * Models one variable-mapping entry of a for-each construct: a required reference to a variable
 * node plus an integer Index. The entry is read from and written back to the markup element named
 * VariableMapping. Parsing stores the VariableName attribute as an unbound reference, and
 * BindReference later resolves it through the symbol table into Variable. Every other override
 * lets the base class run first and then handles Variable and Index: markup, XML and JSON output,
 * copying, merging, lookup by name, validation and structural comparison.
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
    public partial class AstForEachVariableMappingNode : AstNamedNode
    {
        /// <summary>
        /// The resolved target of the VariableName attribute. It stays null until binding finds a
        /// variable node or a caller assigns one.
        /// </summary>
        private AstVariableNode _variable;
        /// <summary>
        /// Passed by ref to SetReference together with _variable. It is not read anywhere else in
        /// this file.
        /// </summary>
        private int _variableSetCount;
        private int _index;
        /// <summary>
        /// Passed by ref to SetValue together with _index, and read nowhere else in this file.
        /// </summary>
        private int _indexSetCount;

        public AstForEachVariableMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The last argument is true here and false on Index, which matches Variable being the only
        /// property that Validate checks.
        /// </summary>
        [AstXNameBinding("VariableName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstVariableNode Variable
        {
            get { return _variable; }
            set
            {
                // OnVariableChanged runs after SetReference on every assignment, including those
                // made by BindReference, ForceNull, DuplicateInto and MergeFrom.
                SetReference(ref _variable, value, "Variable", ref _variableSetCount);
                OnVariableChanged();
            }
        }

        /// <summary>
        /// If no implementing declaration exists elsewhere in the partial class, the compiler
        /// removes the call in the setter.
        /// </summary>
        partial void OnVariableChanged();

        [AstXNameBinding("Index", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Index
        {
            get { return _index; }
            set { SetValue(ref _index, value, "Index", ref _indexSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachVariableMappingNode"; }
        }

        /// <summary>
        /// The element name used in markup differs from the class name that FriendlyTypeNameStatic
        /// returns.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "VariableMapping";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string "Variable" given to AddUnboundReference must match the name that
            // BindReference tests. If either string changes alone, the reference is never resolved
            // by this class.
            if (attribute.Name == "VariableName")
            {
                AddUnboundReference("Variable", attribute, context);
                return;
            }

            if (attribute.Name == "Index")
            {
                // The attribute text is converted to int. When the attribute is absent, Index
                // keeps its field default of 0.
                ParseAttributeValue<int>(attribute, "Index", value => Index = value);
                return;
            }

            // Any attribute not named above goes up to the named-node base.
            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Variable")
            {
                AstVariableNode referenceValue = LookupReference<AstVariableNode>(symbolTable, value);
                // A null lookup result does not return false here. Control falls through to the
                // base implementation with the same arguments.
                if (referenceValue != null)
                {
                    Variable = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Variable")
            {
                // Clearing goes through the setter, so the change hook runs. base.ForceNull is
                // still called for every property name, matched or not.
                Variable = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "VariableName", Variable);
            // 0 is passed as the default value for Index.
            EmitAttribute(builder, "Index", Index, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Variable == null)
            {
                ReportRequired(validationReporter, "Variable");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of this type under the new parent and copies only the two XML
            // mapping names. Property values are copied later by DuplicateInto.
            return new AstForEachVariableMappingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check. A target of the wrong type has already
            // been partly written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstForEachVariableMappingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the duplicate mapping, while
            // Index is copied as a plain int.
            result.Variable = DuplicateReference(Variable, duplicateMapping);
            result.Index = Index;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a source of another type throws InvalidCastException, not the
            // ArgumentException that DuplicateInto uses.
            var node = (AstForEachVariableMappingNode)frameworkItem;
            // The very same variable node object is assigned, not a duplicate of it.
            Variable = node.Variable;
            Index = node.Index;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each emit helper receives the requested propertyName together with its own property
            // name.
            EmitReferenceXml(propertyName, "Variable", "VariableName", Variable);
            EmitAttributeXml(propertyName, "Index", Index);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Variable":
                    return Variable;
                case "Index":
                    // The int is boxed into the object return value.
                    return Index;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // includeLeadingComma is threaded by ref through the base call and through each
            // append.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Variable", Variable);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Index", Index, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstForEachVariableMappingNode;
            // The as-cast also accepts subclasses. A null or differently typed value, or a
            // mismatch in the base comparison, returns false before this class's own properties
            // are compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Variable is compared with ReferenceStructureEquals and Index with the two-argument
            // Equals. Evaluation stops at the first mismatch.
            return ReferenceStructureEquals(Variable, node.Variable)
                && Equals(Index, node.Index);
        }
    }
}
