/*
 * Models one dataflow property element in the Biml tree. It holds eleven scalar settings, each
 * kept in a backing field with a paired counter and bound to an XML attribute of the same name.
 * The same eleven names appear in one fixed order in parsing, Biml text output, duplication,
 * merging, XML emission, lookup by name, JSON output and structural comparison. Each of these
 * methods either calls the base class first or falls back to it for names it does not handle.
 * Adding or renaming a setting means changing every one of those lists together; otherwise one of
 * these paths will drop or miss it.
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
using DbType = System.Data.DbType;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDataflowPropertyNode : AstNamedNode
    {
        /// <summary>
        /// Each setting has a backing field followed by an int counter. Its setter passes both
        /// fields to SetValue by reference, together with the property name as a string.
        /// </summary>
        private bool _containsId;
        private int _containsIdSetCount;
        /// <summary>
        /// Starts at DbType.Int32, which is also the default passed to EmitAttribute and
        /// AppendJsonValue below. If one of these changes without the others, the node's starting
        /// value no longer matches the default those writers are given.
        /// </summary>
        private DbType _dataType = DbType.Int32;
        private int _dataTypeSetCount;
        private string _description;
        private int _descriptionSetCount;
        private bool _isArray;
        private int _isArraySetCount;
        private string _lineageIdListSeparator;
        private int _lineageIdListSeparatorSetCount;
        private bool _supportsExpression;
        private int _supportsExpressionSetCount;
        private bool _translateValueToLineageId;
        private int _translateValueToLineageIdSetCount;
        private string _typeConverter;
        private int _typeConverterSetCount;
        private string _uITypeEditor;
        private int _uITypeEditorSetCount;
        private string _value;
        private int _valueSetCount;
        /// <summary>
        /// Holds a setting of its own, separate from the XmlMapping.PropertyName value that
        /// DuplicateHusk copies.
        /// </summary>
        private string _propertyName;
        private int _propertyNameSetCount;

        /// <summary>
        /// Passes the parent straight to the base constructor. Every setting starts at its field
        /// initializer: DataType is Int32, the booleans are false and the strings are null.
        /// </summary>
        public AstDataflowPropertyNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Maps this property to an attribute named ContainsId in the Definition role. All eleven
        /// settings follow the same pattern, each attribute named after its property.
        /// </summary>
        [AstXNameBinding("ContainsId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ContainsId
        {
            get { return _containsId; }
            set { SetValue(ref _containsId, value, "ContainsId", ref _containsIdSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Description", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Description
        {
            get { return _description; }
            set { SetValue(ref _description, value, "Description", ref _descriptionSetCount); }
        }

        [AstXNameBinding("IsArray", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsArray
        {
            get { return _isArray; }
            set { SetValue(ref _isArray, value, "IsArray", ref _isArraySetCount); }
        }

        [AstXNameBinding("LineageIdListSeparator", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string LineageIdListSeparator
        {
            get { return _lineageIdListSeparator; }
            set { SetValue(ref _lineageIdListSeparator, value, "LineageIdListSeparator", ref _lineageIdListSeparatorSetCount); }
        }

        [AstXNameBinding("SupportsExpression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SupportsExpression
        {
            get { return _supportsExpression; }
            set { SetValue(ref _supportsExpression, value, "SupportsExpression", ref _supportsExpressionSetCount); }
        }

        [AstXNameBinding("TranslateValueToLineageId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TranslateValueToLineageId
        {
            get { return _translateValueToLineageId; }
            set { SetValue(ref _translateValueToLineageId, value, "TranslateValueToLineageId", ref _translateValueToLineageIdSetCount); }
        }

        [AstXNameBinding("TypeConverter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TypeConverter
        {
            get { return _typeConverter; }
            set { SetValue(ref _typeConverter, value, "TypeConverter", ref _typeConverterSetCount); }
        }

        [AstXNameBinding("UITypeEditor", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string UITypeEditor
        {
            get { return _uITypeEditor; }
            set { SetValue(ref _uITypeEditor, value, "UITypeEditor", ref _uITypeEditorSetCount); }
        }

        [AstXNameBinding("Value", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Value
        {
            get { return _value; }
            set { SetValue(ref _value, value, "Value", ref _valueSetCount); }
        }

        [AstXNameBinding("PropertyName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PropertyName
        {
            get { return _propertyName; }
            set { SetValue(ref _propertyName, value, "PropertyName", ref _propertyNameSetCount); }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base static of the same name.
        /// It returns the class name, while GetSchemaLocalName gives the element a different name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowPropertyNode"; }
        }

        /// <summary>
        /// The XML element for this node is named DataflowProperty, not after the class.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "DataflowProperty";
        }

        /// <summary>
        /// Compares the attribute name against each known setting in turn. On a match, the text is
        /// parsed into that property's type (bool, DbType or string) and assigned through the
        /// setter, and the method returns so the base never sees the attribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ContainsId")
            {
                ParseAttributeValue<bool>(attribute, "ContainsId", value => ContainsId = value);
                return;
            }

            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<DbType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Description")
            {
                ParseAttributeValue<string>(attribute, "Description", value => Description = value);
                return;
            }

            if (attribute.Name == "IsArray")
            {
                ParseAttributeValue<bool>(attribute, "IsArray", value => IsArray = value);
                return;
            }

            if (attribute.Name == "LineageIdListSeparator")
            {
                ParseAttributeValue<string>(attribute, "LineageIdListSeparator", value => LineageIdListSeparator = value);
                return;
            }

            if (attribute.Name == "SupportsExpression")
            {
                ParseAttributeValue<bool>(attribute, "SupportsExpression", value => SupportsExpression = value);
                return;
            }

            if (attribute.Name == "TranslateValueToLineageId")
            {
                ParseAttributeValue<bool>(attribute, "TranslateValueToLineageId", value => TranslateValueToLineageId = value);
                return;
            }

            if (attribute.Name == "TypeConverter")
            {
                ParseAttributeValue<string>(attribute, "TypeConverter", value => TypeConverter = value);
                return;
            }

            if (attribute.Name == "UITypeEditor")
            {
                ParseAttributeValue<string>(attribute, "UITypeEditor", value => UITypeEditor = value);
                return;
            }

            if (attribute.Name == "Value")
            {
                ParseAttributeValue<string>(attribute, "Value", value => Value = value);
                return;
            }

            if (attribute.Name == "PropertyName")
            {
                ParseAttributeValue<string>(attribute, "PropertyName", value => PropertyName = value);
                return;
            }

            // Reached only when no check above returned. The comparisons are exact, so a name in
            // another XML namespace or with different letter case also ends up here.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Writes the base attributes first, then makes one call per setting. Each call passes the
        /// field's starting value as the default: false for booleans, null for strings and
        /// DbType.Int32 for DataType.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ContainsId", ContainsId, default(bool));
            EmitAttribute(builder, "DataType", DataType, DbType.Int32);
            EmitAttribute(builder, "Description", Description, null);
            EmitAttribute(builder, "IsArray", IsArray, default(bool));
            EmitAttribute(builder, "LineageIdListSeparator", LineageIdListSeparator, null);
            EmitAttribute(builder, "SupportsExpression", SupportsExpression, default(bool));
            EmitAttribute(builder, "TranslateValueToLineageId", TranslateValueToLineageId, default(bool));
            EmitAttribute(builder, "TypeConverter", TypeConverter, null);
            EmitAttribute(builder, "UITypeEditor", UITypeEditor, null);
            EmitAttribute(builder, "Value", Value, null);
            EmitAttribute(builder, "PropertyName", PropertyName, null);
        }

        /// <summary>
        /// Creates an empty node of the same type under the given parent and copies only the two
        /// XmlMapping values. None of the eleven settings are set here; DuplicateInto copies them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstDataflowPropertyNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// Copies every setting onto the target after the base copy. The type check runs after
        /// base.DuplicateInto, so for a target of another type the base call has already run when
        /// the ArgumentException is thrown. duplicateMapping is only passed on to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowPropertyNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each value is assigned through the target's public setter, so the target's SetValue
            // runs for every one.
            result.ContainsId = ContainsId;
            result.DataType = DataType;
            result.Description = Description;
            result.IsArray = IsArray;
            result.LineageIdListSeparator = LineageIdListSeparator;
            result.SupportsExpression = SupportsExpression;
            result.TranslateValueToLineageId = TranslateValueToLineageId;
            result.TypeConverter = TypeConverter;
            result.UITypeEditor = UITypeEditor;
            result.Value = Value;
            result.PropertyName = PropertyName;
        }

        /// <summary>
        /// Takes every setting from the other node, including null strings and false flags.
        /// Existing values here are overwritten, not combined.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a plain cast, so an item of another type throws InvalidCastException, but
            // only after base.MergeFrom has already run.
            var node = (AstDataflowPropertyNode)frameworkItem;
            ContainsId = node.ContainsId;
            DataType = node.DataType;
            Description = node.Description;
            IsArray = node.IsArray;
            LineageIdListSeparator = node.LineageIdListSeparator;
            SupportsExpression = node.SupportsExpression;
            TranslateValueToLineageId = node.TranslateValueToLineageId;
            TypeConverter = node.TypeConverter;
            UITypeEditor = node.UITypeEditor;
            Value = node.Value;
            PropertyName = node.PropertyName;
        }

        /// <summary>
        /// Emits the base XML first, then one attribute per setting in the same order as the other
        /// lists. propertyName is passed to every call; index is used only by the base call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ContainsId", ContainsId);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Description", Description);
            EmitAttributeXml(propertyName, "IsArray", IsArray);
            EmitAttributeXml(propertyName, "LineageIdListSeparator", LineageIdListSeparator);
            EmitAttributeXml(propertyName, "SupportsExpression", SupportsExpression);
            EmitAttributeXml(propertyName, "TranslateValueToLineageId", TranslateValueToLineageId);
            EmitAttributeXml(propertyName, "TypeConverter", TypeConverter);
            EmitAttributeXml(propertyName, "UITypeEditor", UITypeEditor);
            EmitAttributeXml(propertyName, "Value", Value);
            EmitAttributeXml(propertyName, "PropertyName", PropertyName);
        }

        /// <summary>
        /// Looks up a setting by its exact, case-sensitive name. bool and DbType values come back
        /// boxed and strings may be null. Any name not listed, including a misspelled one, goes to
        /// the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ContainsId":
                    return ContainsId;
                case "DataType":
                    return DataType;
                case "Description":
                    return Description;
                case "IsArray":
                    return IsArray;
                case "LineageIdListSeparator":
                    return LineageIdListSeparator;
                case "SupportsExpression":
                    return SupportsExpression;
                case "TranslateValueToLineageId":
                    return TranslateValueToLineageId;
                case "TypeConverter":
                    return TypeConverter;
                case "UITypeEditor":
                    return UITypeEditor;
                case "Value":
                    return Value;
                case "PropertyName":
                    return PropertyName;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Appends the settings after the base members. includeLeadingComma is passed by reference
        /// through every call, so each call sees whether anything was written before it. Each
        /// setting's default matches the one used for its Biml attribute.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ContainsId", ContainsId, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.Int32);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Description", Description, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsArray", IsArray, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LineageIdListSeparator", LineageIdListSeparator, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SupportsExpression", SupportsExpression, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TranslateValueToLineageId", TranslateValueToLineageId, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TypeConverter", TypeConverter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UITypeEditor", UITypeEditor, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Value", Value, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PropertyName", PropertyName, null);
        }

        /// <summary>
        /// Returns false at once for null, for anything that is not an AstDataflowPropertyNode, or
        /// when the base comparison fails. Otherwise it compares all eleven settings with the
        /// static object.Equals, which gives value equality for the strings, booleans and DbType.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstDataflowPropertyNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Two nodes that match everywhere except that Value is null on one and an empty string
            // on the other compare as different, because null and "" are not equal.
            return Equals(ContainsId, node.ContainsId)
                && Equals(DataType, node.DataType)
                && Equals(Description, node.Description)
                && Equals(IsArray, node.IsArray)
                && Equals(LineageIdListSeparator, node.LineageIdListSeparator)
                && Equals(SupportsExpression, node.SupportsExpression)
                && Equals(TranslateValueToLineageId, node.TranslateValueToLineageId)
                && Equals(TypeConverter, node.TypeConverter)
                && Equals(UITypeEditor, node.UITypeEditor)
                && Equals(Value, node.Value)
                && Equals(PropertyName, node.PropertyName);
        }
    }
}
