/*
 * A reference from a script project to a variable, identified by an optional namespace and a
 * variable name that Validate requires, with a data type that defaults to String. Attributes are
 * parsed one by one into the three properties, written back as Biml attributes, and copied through
 * duplication and merging. Validate reports the node when its name's set counter shows no
 * assignment. The element name Variable matches the name AstScriptProjectNode's parser accepts
 * inside both of its variable lists.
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
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Script
{
    public partial class AstScriptProjectVariableReferenceNode : AstNode
    {
        private string _namespace;
        private int _namespaceSetCount;
        private string _variableName;
        /// <summary>
        /// The counter Validate tests: a value below 1 reports VariableName as missing, whatever
        /// the current value is. Apart from the SetValue call in the setter, only MergeFrom writes
        /// it.
        /// </summary>
        private int _variableNameSetCount;
        /// <summary>
        /// String here matches the default passed to the Biml and JSON emitters for DataType.
        /// </summary>
        private TypeCode _dataType = TypeCode.String;
        private int _dataTypeSetCount;

        public AstScriptProjectVariableReferenceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("Namespace", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Namespace
        {
            get { return _namespace; }
            set { SetValue(ref _namespace, value, "Namespace", ref _namespaceSetCount); }
        }

        /// <summary>
        /// The only binding in this class with its last flag true, and the only property Validate
        /// requires.
        /// </summary>
        [AstXNameBinding("VariableName", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string VariableName
        {
            get { return _variableName; }
            set { SetValue(ref _variableName, value, "VariableName", ref _variableNameSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstScriptProjectVariableReferenceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Variable";
        }

        /// <summary>
        /// Converts each of the three known attributes to its property type and assigns through the
        /// setter, which passes that property's set counter; DataType text is parsed as a TypeCode.
        /// Any other attribute goes to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Namespace")
            {
                ParseAttributeValue<string>(attribute, "Namespace", value => Namespace = value);
                return;
            }

            if (attribute.Name == "VariableName")
            {
                ParseAttributeValue<string>(attribute, "VariableName", value => VariableName = value);
                return;
            }

            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<TypeCode>(attribute, "DataType", value => DataType = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Namespace", Namespace, null);
            EmitAttribute(builder, "VariableName", VariableName, null);
            EmitAttribute(builder, "DataType", DataType, TypeCode.String);
        }

        /// <summary>
        /// After the base checks, tests the set counter rather than the value: the requirement
        /// depends on whether a name was assigned through SetValue or copied in by MergeFrom.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (_variableNameSetCount < 1)
            {
                ReportRequired(validationReporter, "VariableName");
            }
        }

        /// <summary>
        /// Builds an empty reference under the given parent carrying only the XML property and
        /// element names; the three values are filled in by DuplicateInto.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstScriptProjectVariableReferenceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstScriptProjectVariableReferenceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Namespace = Namespace;
            result.VariableName = VariableName;
            result.DataType = DataType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstScriptProjectVariableReferenceNode)frameworkItem;
            Namespace = node.Namespace;
            VariableName = node.VariableName;
            // Runs after the setter, so the source counter overwrites whatever the setter left and
            // this node's counter mirrors the source. Merging from a node whose name was never set
            // (counter 0) leaves a counter of 0, and Validate still reports the name as required.
            _variableNameSetCount = node._variableNameSetCount;
            DataType = node.DataType;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Namespace", Namespace);
            EmitAttributeXml(propertyName, "VariableName", VariableName);
            EmitAttributeXml(propertyName, "DataType", DataType);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Namespace":
                    return Namespace;
                case "VariableName":
                    return VariableName;
                case "DataType":
                    return DataType;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Writes the base properties, then the three values, passing null as the default for the
        /// two strings and String for the data type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Namespace", Namespace, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VariableName", VariableName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, TypeCode.String);
        }

        /// <summary>
        /// Null or another node type compares unequal; otherwise the base must match, then
        /// namespace, name and data type in turn, with two nulls counting as equal.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstScriptProjectVariableReferenceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(Namespace, node.Namespace)
                && Equals(VariableName, node.VariableName)
                && Equals(DataType, node.DataType);
        }
    }
}
