/*
 * Models a package variable, with its data type, namespace, value text and eight other settings,
 * and carries them between Biml XML, Biml text, JSON and node copies. Ten settings travel as
 * attributes, while Value is the element's own text: ParseSelf reads it, and GetBimlText and
 * EmitTextXml write it back. Three fields start at non-default values (DataType String, Namespace
 * "User", IncludeInDebugDump Default), and the same values are passed as defaults to the Biml and
 * JSON writers. A new property has to be added to the parser, both emitters, GetJson,
 * GetPropertyValue, DuplicateInto, MergeFrom and StructureEquals, since each lists the properties
 * one by one.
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
    public partial class AstVariableNode : AstNamedNode
    {
        /// <summary>
        /// TypeCode.String is the starting data type, and GetBimlAttributeFragment and GetJson pass
        /// the same value as DataType's default; change them together.
        /// </summary>
        private TypeCode _dataType = TypeCode.String;
        /// <summary>
        /// Each set-count field is passed by reference to SetValue along with its property's field,
        /// one counter per property.
        /// </summary>
        private int _dataTypeSetCount;
        /// <summary>
        /// Starts as "User", the default the emitters also receive. QualifiedName falls back to
        /// "User" when Namespace has been set to null: Namespace null and Name RowCount give
        /// "User::RowCount".
        /// </summary>
        private string _namespace = "User";
        private int _namespaceSetCount;
        /// <summary>
        /// Element text of the variable. It is held apart from VariableValue, which is an
        /// attribute, and each is parsed, copied, merged and compared on its own.
        /// </summary>
        private string _value;
        private int _valueSetCount;
        private bool _evaluateAsExpression;
        private int _evaluateAsExpressionSetCount;
        private bool _readOnly;
        private int _readOnlySetCount;
        private bool _raiseChangedEvent;
        private int _raiseChangedEventSetCount;
        /// <summary>
        /// Starts at IncludeInDebugDump.Default, the value the emitters are given as this
        /// attribute's default.
        /// </summary>
        private IncludeInDebugDump _includeInDebugDump = IncludeInDebugDump.Default;
        private int _includeInDebugDumpSetCount;
        private string _inheritFromPackageParentConfigurationString;
        private int _inheritFromPackageParentConfigurationStringSetCount;
        private Guid _id;
        private int _idSetCount;
        private bool _isSystemVariable;
        private int _isSystemVariableSetCount;
        private string _variableValue;
        private int _variableValueSetCount;

        public AstVariableNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Namespace", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Namespace
        {
            get { return _namespace; }
            set { SetValue(ref _namespace, value, "Namespace", ref _namespaceSetCount); }
        }

        /// <summary>
        /// Bound to the element itself rather than an attribute, so Value is the text content that
        /// ParseSelf reads and GetBimlText returns.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Value
        {
            get { return _value; }
            set { SetValue(ref _value, value, "Value", ref _valueSetCount); }
        }

        [AstXNameBinding("EvaluateAsExpression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool EvaluateAsExpression
        {
            get { return _evaluateAsExpression; }
            set { SetValue(ref _evaluateAsExpression, value, "EvaluateAsExpression", ref _evaluateAsExpressionSetCount); }
        }

        [AstXNameBinding("ReadOnly", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { SetValue(ref _readOnly, value, "ReadOnly", ref _readOnlySetCount); }
        }

        [AstXNameBinding("RaiseChangedEvent", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RaiseChangedEvent
        {
            get { return _raiseChangedEvent; }
            set { SetValue(ref _raiseChangedEvent, value, "RaiseChangedEvent", ref _raiseChangedEventSetCount); }
        }

        [AstXNameBinding("IncludeInDebugDump", PropertyRole.Definition, SchemaType.Attribute, false)]
        public IncludeInDebugDump IncludeInDebugDump
        {
            get { return _includeInDebugDump; }
            set { SetValue(ref _includeInDebugDump, value, "IncludeInDebugDump", ref _includeInDebugDumpSetCount); }
        }

        [AstXNameBinding("InheritFromPackageParentConfigurationString", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string InheritFromPackageParentConfigurationString
        {
            get { return _inheritFromPackageParentConfigurationString; }
            set { SetValue(ref _inheritFromPackageParentConfigurationString, value, "InheritFromPackageParentConfigurationString", ref _inheritFromPackageParentConfigurationStringSetCount); }
        }

        [AstXNameBinding("Id", PropertyRole.Definition, SchemaType.Attribute, false)]
        public Guid Id
        {
            get { return _id; }
            set { SetValue(ref _id, value, "Id", ref _idSetCount); }
        }

        [AstXNameBinding("IsSystemVariable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsSystemVariable
        {
            get { return _isSystemVariable; }
            set { SetValue(ref _isSystemVariable, value, "IsSystemVariable", ref _isSystemVariableSetCount); }
        }

        [AstXNameBinding("VariableValue", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string VariableValue
        {
            get { return _variableValue; }
            set { SetValue(ref _variableValue, value, "VariableValue", ref _variableValueSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstVariableNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Variable";
        }

        /// <summary>
        /// Ten attribute names are matched here, each as an unqualified XName and parsed to its
        /// property's type. Value is not among them because it comes from the element text, and any
        /// other attribute goes to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                // The attribute text is parsed into the TypeCode enum before it is assigned
                // through the DataType setter.
                ParseAttributeValue<TypeCode>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Namespace")
            {
                ParseAttributeValue<string>(attribute, "Namespace", value => Namespace = value);
                return;
            }

            if (attribute.Name == "EvaluateAsExpression")
            {
                ParseAttributeValue<bool>(attribute, "EvaluateAsExpression", value => EvaluateAsExpression = value);
                return;
            }

            if (attribute.Name == "ReadOnly")
            {
                ParseAttributeValue<bool>(attribute, "ReadOnly", value => ReadOnly = value);
                return;
            }

            if (attribute.Name == "RaiseChangedEvent")
            {
                ParseAttributeValue<bool>(attribute, "RaiseChangedEvent", value => RaiseChangedEvent = value);
                return;
            }

            if (attribute.Name == "IncludeInDebugDump")
            {
                ParseAttributeValue<IncludeInDebugDump>(attribute, "IncludeInDebugDump", value => IncludeInDebugDump = value);
                return;
            }

            if (attribute.Name == "InheritFromPackageParentConfigurationString")
            {
                ParseAttributeValue<string>(attribute, "InheritFromPackageParentConfigurationString", value => InheritFromPackageParentConfigurationString = value);
                return;
            }

            if (attribute.Name == "Id")
            {
                ParseAttributeValue<Guid>(attribute, "Id", value => Id = value);
                return;
            }

            if (attribute.Name == "IsSystemVariable")
            {
                ParseAttributeValue<bool>(attribute, "IsSystemVariable", value => IsSystemVariable = value);
                return;
            }

            if (attribute.Name == "VariableValue")
            {
                ParseAttributeValue<string>(attribute, "VariableValue", value => VariableValue = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Value is taken from the element text before the base class parses the element.
            Value = GetElementText(selfElement);
            // Two annotations tie the XElement back to this node and to the name of the property
            // its text fills; both are added before the base ParseSelf runs.
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
            base.ParseSelf(selfElement, context);
        }

        protected override string GetBimlText()
        {
            // Returns Value unchanged as the element text, the counterpart of the read in
            // ParseSelf.
            return Value;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-null Value counts as child content even when the base reports none, because
            // GetBimlText supplies it as element text, not as an attribute.
            return Value != null || base.HasAnyBimlChildNodes();
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Value is not among these attributes, since it goes out as element text. Each default
            // passed matches the field's starting value, or default(T) where the field has no
            // initializer.
            EmitAttribute(builder, "DataType", DataType, TypeCode.String);
            EmitAttribute(builder, "Namespace", Namespace, "User");
            EmitAttribute(builder, "EvaluateAsExpression", EvaluateAsExpression, default(bool));
            EmitAttribute(builder, "ReadOnly", ReadOnly, default(bool));
            EmitAttribute(builder, "RaiseChangedEvent", RaiseChangedEvent, default(bool));
            EmitAttribute(builder, "IncludeInDebugDump", IncludeInDebugDump, IncludeInDebugDump.Default);
            EmitAttribute(builder, "InheritFromPackageParentConfigurationString", InheritFromPackageParentConfigurationString, null);
            EmitAttribute(builder, "Id", Id, default(Guid));
            EmitAttribute(builder, "IsSystemVariable", IsSystemVariable, default(bool));
            EmitAttribute(builder, "VariableValue", VariableValue, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds a node of this type under the given parent that carries only the two
            // XmlMapping names; every property keeps its starting value until DuplicateInto copies
            // the real ones.
            return new AstVariableNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check comes after the base call, so a wrong target is rejected only once
            // the base copy has run.
            var result = targetItem as AstVariableNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copies all eleven properties through their setters, Value and VariableValue
            // included.
            result.DataType = DataType;
            result.Namespace = Namespace;
            result.Value = Value;
            result.EvaluateAsExpression = EvaluateAsExpression;
            result.ReadOnly = ReadOnly;
            result.RaiseChangedEvent = RaiseChangedEvent;
            result.IncludeInDebugDump = IncludeInDebugDump;
            result.InheritFromPackageParentConfigurationString = InheritFromPackageParentConfigurationString;
            result.Id = Id;
            result.IsSystemVariable = IsSystemVariable;
            result.VariableValue = VariableValue;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException after the base
            // merge has run.
            var node = (AstVariableNode)frameworkItem;
            // Assigns each source value, nulls and defaults included, so a source whose Namespace
            // is null passes that null on.
            DataType = node.DataType;
            Namespace = node.Namespace;
            Value = node.Value;
            EvaluateAsExpression = node.EvaluateAsExpression;
            ReadOnly = node.ReadOnly;
            RaiseChangedEvent = node.RaiseChangedEvent;
            IncludeInDebugDump = node.IncludeInDebugDump;
            InheritFromPackageParentConfigurationString = node.InheritFromPackageParentConfigurationString;
            Id = node.Id;
            IsSystemVariable = node.IsSystemVariable;
            VariableValue = node.VariableValue;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Namespace", Namespace);
            EmitAttributeXml(propertyName, "EvaluateAsExpression", EvaluateAsExpression);
            EmitAttributeXml(propertyName, "ReadOnly", ReadOnly);
            EmitAttributeXml(propertyName, "RaiseChangedEvent", RaiseChangedEvent);
            EmitAttributeXml(propertyName, "IncludeInDebugDump", IncludeInDebugDump);
            EmitAttributeXml(propertyName, "InheritFromPackageParentConfigurationString", InheritFromPackageParentConfigurationString);
            EmitAttributeXml(propertyName, "Id", Id);
            EmitAttributeXml(propertyName, "IsSystemVariable", IsSystemVariable);
            EmitAttributeXml(propertyName, "VariableValue", VariableValue);
            // Value goes out through EmitTextXml after the ten attributes, in line with its
            // binding to the element text.
            EmitTextXml(propertyName, "Value", Value);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Each of the eleven properties is reachable by its exact name, Value included.
            // Results come back boxed, so DataType arrives as a TypeCode inside an object, and
            // unknown names go to the base class.
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
                case "Namespace":
                    return Namespace;
                case "Value":
                    return Value;
                case "EvaluateAsExpression":
                    return EvaluateAsExpression;
                case "ReadOnly":
                    return ReadOnly;
                case "RaiseChangedEvent":
                    return RaiseChangedEvent;
                case "IncludeInDebugDump":
                    return IncludeInDebugDump;
                case "InheritFromPackageParentConfigurationString":
                    return InheritFromPackageParentConfigurationString;
                case "Id":
                    return Id;
                case "IsSystemVariable":
                    return IsSystemVariable;
                case "VariableValue":
                    return VariableValue;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The comma flag is passed by reference through all eleven calls, so the comma state
            // each call leaves passes to the next.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, TypeCode.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Namespace", Namespace, "User");
            // In JSON, Value is an ordinary named entry with null as its default, unlike the Biml
            // output, where it is the element text.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Value", Value, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EvaluateAsExpression", EvaluateAsExpression, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReadOnly", ReadOnly, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RaiseChangedEvent", RaiseChangedEvent, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeInDebugDump", IncludeInDebugDump, IncludeInDebugDump.Default);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InheritFromPackageParentConfigurationString", InheritFromPackageParentConfigurationString, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Id", Id, default(Guid));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsSystemVariable", IsSystemVariable, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VariableValue", VariableValue, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstVariableNode;
            // Returns false for null, for another node type, and when the base structure differs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // All eleven properties must match. Static object.Equals compares the boxed enums,
            // bools and Guid by value and compares strings ordinally with null equal to null, so
            // Namespace "User" and "user" differ.
            return Equals(DataType, node.DataType)
                && Equals(Namespace, node.Namespace)
                && Equals(Value, node.Value)
                && Equals(EvaluateAsExpression, node.EvaluateAsExpression)
                && Equals(ReadOnly, node.ReadOnly)
                && Equals(RaiseChangedEvent, node.RaiseChangedEvent)
                && Equals(IncludeInDebugDump, node.IncludeInDebugDump)
                && Equals(InheritFromPackageParentConfigurationString, node.InheritFromPackageParentConfigurationString)
                && Equals(Id, node.Id)
                && Equals(IsSystemVariable, node.IsSystemVariable)
                && Equals(VariableValue, node.VariableValue);
        }
    }
}
