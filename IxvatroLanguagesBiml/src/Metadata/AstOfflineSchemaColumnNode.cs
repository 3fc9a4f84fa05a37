/*
 * Holds the metadata of one table column as an AST node: data type and raw type details, sizes,
 * key, nullability and identity flags, and ordinal. Each value lives in a field paired with a set
 * counter, and the property setters hand both to SetValue. Values arrive from markup through
 * ParseAttribute, which maps each XML attribute to its setter. They leave as Biml attribute text,
 * per-property XML, JSON and name-based lookup, with the Biml and JSON writers using matching
 * defaults. DuplicateHusk creates the empty copy that DuplicateInto then fills, MergeFrom
 * overwrites every value from another node, and StructureEquals compares all of them. Most
 * overrides defer to the base class: first when writing, copying and comparing, and last as the
 * fallback for unknown attribute or property names.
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
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using DbType = System.Data.DbType;

namespace Ixvatro.Languages.Biml.Metadata
{
    public partial class AstOfflineSchemaColumnNode : AstNamedNode
    {
        /// <summary>
        /// Each column value below is paired with an int counter named after it. In this class the
        /// counters are touched only by the property setters, which pass both the value field and
        /// its counter by reference to SetValue.
        /// </summary>
        private string _computed;
        private int _computedSetCount;
        private string _customType;
        private int _customTypeSetCount;
        /// <summary>
        /// The only field with a non-default initializer, so a new column reports Int32 until set.
        /// GetBimlAttributeFragment and GetJson pass DbType.Int32 as the default for this value, so
        /// changing this initializer without changing those two calls would make the three disagree
        /// on what counts as the default.
        /// </summary>
        private DbType _dataType = DbType.Int32;
        private int _dataTypeSetCount;
        private string _default;
        private int _defaultSetCount;
        /// <summary>
        /// The booleans from here through _isUnique start false, and the Biml and JSON writers
        /// compare them against default(bool), so false is the unset value for each.
        /// </summary>
        private bool _doNotEmitOutputColumn;
        private int _doNotEmitOutputColumnSetCount;
        private int _identityIncrement;
        private int _identityIncrementSetCount;
        private bool _isKey;
        private int _isKeySetCount;
        private bool _isLong;
        private int _isLongSetCount;
        private bool _isNullable;
        private int _isNullableSetCount;
        private bool _isReadOnly;
        private int _isReadOnlySetCount;
        private bool _isRowVersion;
        private int _isRowVersionSetCount;
        private bool _isUnique;
        private int _isUniqueSetCount;
        /// <summary>
        /// The int values start at zero and are written against default(int); for instance, a
        /// Length explicitly set to 0 reaches EmitAttribute with the same value and default as an
        /// unset Length.
        /// </summary>
        private int _length;
        private int _lengthSetCount;
        private int _ordinal;
        private int _ordinalSetCount;
        private int _precision;
        private int _precisionSetCount;
        private int _providerType;
        private int _providerTypeSetCount;
        /// <summary>
        /// The Raw* fields are stored independently of DataType, Length, Precision and Scale; no
        /// code here copies or derives one group from the other, so each must be set on its own.
        /// </summary>
        private string _rawDataType;
        private int _rawDataTypeSetCount;
        private int _rawDataTypeId;
        private int _rawDataTypeIdSetCount;
        private int _rawLength;
        private int _rawLengthSetCount;
        private int _rawPrecision;
        private int _rawPrecisionSetCount;
        private int _rawScale;
        private int _rawScaleSetCount;
        private int _scale;
        private int _scaleSetCount;
        private int _sizeInBytes;
        private int _sizeInBytesSetCount;

        /// <summary>
        /// Only hands the parent to the base; every value field keeps its C# default apart from
        /// _dataType, and no counter is touched here.
        /// </summary>
        public AstOfflineSchemaColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Every property in this class carries a binding whose name equals the property name and
        /// whose schema type is Attribute. That same literal is repeated in the setter,
        /// ParseAttribute, the emit methods, GetPropertyValue and GetJson, so renaming one means
        /// renaming all of them.
        /// </summary>
        [AstXNameBinding("Computed", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Computed
        {
            get { return _computed; }
            // The setter writes through SetValue rather than to the field, passing the property
            // name and the field's counter by reference; parsing, duplicating and merging all
            // reach the field through this same path.
            set { SetValue(ref _computed, value, "Computed", ref _computedSetCount); }
        }

        [AstXNameBinding("CustomType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CustomType
        {
            get { return _customType; }
            set { SetValue(ref _customType, value, "CustomType", ref _customTypeSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Default", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Default
        {
            get { return _default; }
            set { SetValue(ref _default, value, "Default", ref _defaultSetCount); }
        }

        [AstXNameBinding("DoNotEmitOutputColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DoNotEmitOutputColumn
        {
            get { return _doNotEmitOutputColumn; }
            set { SetValue(ref _doNotEmitOutputColumn, value, "DoNotEmitOutputColumn", ref _doNotEmitOutputColumnSetCount); }
        }

        [AstXNameBinding("IdentityIncrement", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int IdentityIncrement
        {
            get { return _identityIncrement; }
            set { SetValue(ref _identityIncrement, value, "IdentityIncrement", ref _identityIncrementSetCount); }
        }

        [AstXNameBinding("IsKey", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsKey
        {
            get { return _isKey; }
            set { SetValue(ref _isKey, value, "IsKey", ref _isKeySetCount); }
        }

        [AstXNameBinding("IsLong", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsLong
        {
            get { return _isLong; }
            set { SetValue(ref _isLong, value, "IsLong", ref _isLongSetCount); }
        }

        [AstXNameBinding("IsNullable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsNullable
        {
            get { return _isNullable; }
            set { SetValue(ref _isNullable, value, "IsNullable", ref _isNullableSetCount); }
        }

        [AstXNameBinding("IsReadOnly", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetValue(ref _isReadOnly, value, "IsReadOnly", ref _isReadOnlySetCount); }
        }

        [AstXNameBinding("IsRowVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsRowVersion
        {
            get { return _isRowVersion; }
            set { SetValue(ref _isRowVersion, value, "IsRowVersion", ref _isRowVersionSetCount); }
        }

        [AstXNameBinding("IsUnique", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsUnique
        {
            get { return _isUnique; }
            set { SetValue(ref _isUnique, value, "IsUnique", ref _isUniqueSetCount); }
        }

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
        }

        /// <summary>
        /// Ordinal is a plain stored int; nothing in this class orders columns by it or checks it
        /// against other columns.
        /// </summary>
        [AstXNameBinding("Ordinal", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Ordinal
        {
            get { return _ordinal; }
            set { SetValue(ref _ordinal, value, "Ordinal", ref _ordinalSetCount); }
        }

        [AstXNameBinding("Precision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Precision
        {
            get { return _precision; }
            set { SetValue(ref _precision, value, "Precision", ref _precisionSetCount); }
        }

        [AstXNameBinding("ProviderType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ProviderType
        {
            get { return _providerType; }
            set { SetValue(ref _providerType, value, "ProviderType", ref _providerTypeSetCount); }
        }

        /// <summary>
        /// RawDataType is a free string kept beside the DbType-typed DataType; it is parsed and
        /// emitted as text with null as its default.
        /// </summary>
        [AstXNameBinding("RawDataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RawDataType
        {
            get { return _rawDataType; }
            set { SetValue(ref _rawDataType, value, "RawDataType", ref _rawDataTypeSetCount); }
        }

        [AstXNameBinding("RawDataTypeId", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int RawDataTypeId
        {
            get { return _rawDataTypeId; }
            set { SetValue(ref _rawDataTypeId, value, "RawDataTypeId", ref _rawDataTypeIdSetCount); }
        }

        [AstXNameBinding("RawLength", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int RawLength
        {
            get { return _rawLength; }
            set { SetValue(ref _rawLength, value, "RawLength", ref _rawLengthSetCount); }
        }

        [AstXNameBinding("RawPrecision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int RawPrecision
        {
            get { return _rawPrecision; }
            set { SetValue(ref _rawPrecision, value, "RawPrecision", ref _rawPrecisionSetCount); }
        }

        [AstXNameBinding("RawScale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int RawScale
        {
            get { return _rawScale; }
            set { SetValue(ref _rawScale, value, "RawScale", ref _rawScaleSetCount); }
        }

        [AstXNameBinding("Scale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Scale
        {
            get { return _scale; }
            set { SetValue(ref _scale, value, "Scale", ref _scaleSetCount); }
        }

        [AstXNameBinding("SizeInBytes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SizeInBytes
        {
            get { return _sizeInBytes; }
            set { SetValue(ref _sizeInBytes, value, "SizeInBytes", ref _sizeInBytesSetCount); }
        }

        /// <summary>
        /// Declared static and marked new, so it hides rather than overrides the base member. Code
        /// that reaches it through the base type gets the base value, while code naming this class
        /// gets this literal.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOfflineSchemaColumnNode"; }
        }

        /// <summary>
        /// The markup element for this node is named Column rather than after the class, so parsing
        /// and emitting markup use a different name from FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        /// <summary>
        /// Matches the attribute name against each known column attribute in turn; the first match
        /// parses the text into the property's type, assigns it and returns, and any unmatched name
        /// goes to the base at the end. Comparing an XName to a string converts the string to an
        /// XName in no namespace, so a namespaced attribute with one of these local names does not
        /// match here and falls through to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "Computed")
            {
                // The lambda assigns through the property, so a parsed value takes the same
                // SetValue path, with its counter, as an assignment made in code.
                ParseAttributeValue<string>(attribute, "Computed", value => Computed = value);
                return;
            }

            if (attribute.Name == "CustomType")
            {
                ParseAttributeValue<string>(attribute, "CustomType", value => CustomType = value);
                return;
            }

            if (attribute.Name == "DataType")
            {
                // The type argument picks the conversion: here the attribute text is parsed as a
                // DbType, while the other branches use string, bool or int.
                ParseAttributeValue<DbType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Default")
            {
                ParseAttributeValue<string>(attribute, "Default", value => Default = value);
                return;
            }

            if (attribute.Name == "DoNotEmitOutputColumn")
            {
                ParseAttributeValue<bool>(attribute, "DoNotEmitOutputColumn", value => DoNotEmitOutputColumn = value);
                return;
            }

            if (attribute.Name == "IdentityIncrement")
            {
                ParseAttributeValue<int>(attribute, "IdentityIncrement", value => IdentityIncrement = value);
                return;
            }

            // For example, IsKey="true" reaches this branch, is parsed as a bool and ends in the
            // IsKey setter.
            if (attribute.Name == "IsKey")
            {
                ParseAttributeValue<bool>(attribute, "IsKey", value => IsKey = value);
                return;
            }

            if (attribute.Name == "IsLong")
            {
                ParseAttributeValue<bool>(attribute, "IsLong", value => IsLong = value);
                return;
            }

            if (attribute.Name == "IsNullable")
            {
                ParseAttributeValue<bool>(attribute, "IsNullable", value => IsNullable = value);
                return;
            }

            if (attribute.Name == "IsReadOnly")
            {
                ParseAttributeValue<bool>(attribute, "IsReadOnly", value => IsReadOnly = value);
                return;
            }

            if (attribute.Name == "IsRowVersion")
            {
                ParseAttributeValue<bool>(attribute, "IsRowVersion", value => IsRowVersion = value);
                return;
            }

            if (attribute.Name == "IsUnique")
            {
                ParseAttributeValue<bool>(attribute, "IsUnique", value => IsUnique = value);
                return;
            }

            if (attribute.Name == "Length")
            {
                ParseAttributeValue<int>(attribute, "Length", value => Length = value);
                return;
            }

            if (attribute.Name == "Ordinal")
            {
                ParseAttributeValue<int>(attribute, "Ordinal", value => Ordinal = value);
                return;
            }

            if (attribute.Name == "Precision")
            {
                ParseAttributeValue<int>(attribute, "Precision", value => Precision = value);
                return;
            }

            if (attribute.Name == "ProviderType")
            {
                ParseAttributeValue<int>(attribute, "ProviderType", value => ProviderType = value);
                return;
            }

            if (attribute.Name == "RawDataType")
            {
                ParseAttributeValue<string>(attribute, "RawDataType", value => RawDataType = value);
                return;
            }

            if (attribute.Name == "RawDataTypeId")
            {
                ParseAttributeValue<int>(attribute, "RawDataTypeId", value => RawDataTypeId = value);
                return;
            }

            if (attribute.Name == "RawLength")
            {
                ParseAttributeValue<int>(attribute, "RawLength", value => RawLength = value);
                return;
            }

            if (attribute.Name == "RawPrecision")
            {
                ParseAttributeValue<int>(attribute, "RawPrecision", value => RawPrecision = value);
                return;
            }

            if (attribute.Name == "RawScale")
            {
                ParseAttributeValue<int>(attribute, "RawScale", value => RawScale = value);
                return;
            }

            if (attribute.Name == "Scale")
            {
                ParseAttributeValue<int>(attribute, "Scale", value => Scale = value);
                return;
            }

            if (attribute.Name == "SizeInBytes")
            {
                ParseAttributeValue<int>(attribute, "SizeInBytes", value => SizeInBytes = value);
                return;
            }

            // Reached only when no branch above matched; the base decides what to do with any
            // other attribute.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Writes the base attributes first and then this node's values in a fixed order. The last
        /// argument is the value each one is compared against, and it equals the field's initial
        /// value: null for strings, DbType.Int32 for DataType, and default(bool) or default(int)
        /// for the rest.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "Computed", Computed, null);
            EmitAttribute(builder, "CustomType", CustomType, null);
            // Int32 mirrors the _dataType initializer, so a never-set column and one set
            // explicitly to Int32 both reach EmitAttribute with a value equal to this default.
            EmitAttribute(builder, "DataType", DataType, DbType.Int32);
            EmitAttribute(builder, "Default", Default, null);
            EmitAttribute(builder, "DoNotEmitOutputColumn", DoNotEmitOutputColumn, default(bool));
            EmitAttribute(builder, "IdentityIncrement", IdentityIncrement, default(int));
            EmitAttribute(builder, "IsKey", IsKey, default(bool));
            EmitAttribute(builder, "IsLong", IsLong, default(bool));
            EmitAttribute(builder, "IsNullable", IsNullable, default(bool));
            EmitAttribute(builder, "IsReadOnly", IsReadOnly, default(bool));
            EmitAttribute(builder, "IsRowVersion", IsRowVersion, default(bool));
            EmitAttribute(builder, "IsUnique", IsUnique, default(bool));
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Ordinal", Ordinal, default(int));
            EmitAttribute(builder, "Precision", Precision, default(int));
            EmitAttribute(builder, "ProviderType", ProviderType, default(int));
            EmitAttribute(builder, "RawDataType", RawDataType, null);
            EmitAttribute(builder, "RawDataTypeId", RawDataTypeId, default(int));
            EmitAttribute(builder, "RawLength", RawLength, default(int));
            EmitAttribute(builder, "RawPrecision", RawPrecision, default(int));
            EmitAttribute(builder, "RawScale", RawScale, default(int));
            EmitAttribute(builder, "Scale", Scale, default(int));
            EmitAttribute(builder, "SizeInBytes", SizeInBytes, default(int));
        }

        /// <summary>
        /// Builds an empty node of this type under the given parent and copies only the XmlMapping
        /// property and element names. The nested initializer sets those two on the new node's
        /// existing XmlMapping object instead of replacing it, and the column values are left for
        /// DuplicateInto to copy.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstOfflineSchemaColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The base copy runs before the type check, and duplicateMapping is used only by that base
        /// call; the target must be this node type, or an ArgumentException is thrown.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstOfflineSchemaColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each value is copied through the target's setters, so every copy goes through
            // SetValue on the target, and the source's counters are not assigned directly.
            result.Computed = Computed;
            result.CustomType = CustomType;
            result.DataType = DataType;
            result.Default = Default;
            result.DoNotEmitOutputColumn = DoNotEmitOutputColumn;
            result.IdentityIncrement = IdentityIncrement;
            result.IsKey = IsKey;
            result.IsLong = IsLong;
            result.IsNullable = IsNullable;
            result.IsReadOnly = IsReadOnly;
            result.IsRowVersion = IsRowVersion;
            result.IsUnique = IsUnique;
            result.Length = Length;
            result.Ordinal = Ordinal;
            result.Precision = Precision;
            result.ProviderType = ProviderType;
            result.RawDataType = RawDataType;
            result.RawDataTypeId = RawDataTypeId;
            result.RawLength = RawLength;
            result.RawPrecision = RawPrecision;
            result.RawScale = RawScale;
            result.Scale = Scale;
            result.SizeInBytes = SizeInBytes;
        }

        /// <summary>
        /// unboundReferences and mergeBoundXObjects are used only by the base call; this method
        /// adds a straight overwrite of every column value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Unlike DuplicateInto, this uses a direct cast, so a source of another type throws
            // InvalidCastException rather than ArgumentException.
            var node = (AstOfflineSchemaColumnNode)frameworkItem;
            // Values are overwritten unconditionally, defaults included: a source with IsKey false
            // replaces a target's true, and a null Computed replaces a non-null one.
            Computed = node.Computed;
            CustomType = node.CustomType;
            DataType = node.DataType;
            Default = node.Default;
            DoNotEmitOutputColumn = node.DoNotEmitOutputColumn;
            IdentityIncrement = node.IdentityIncrement;
            IsKey = node.IsKey;
            IsLong = node.IsLong;
            IsNullable = node.IsNullable;
            IsReadOnly = node.IsReadOnly;
            IsRowVersion = node.IsRowVersion;
            IsUnique = node.IsUnique;
            Length = node.Length;
            Ordinal = node.Ordinal;
            Precision = node.Precision;
            ProviderType = node.ProviderType;
            RawDataType = node.RawDataType;
            RawDataTypeId = node.RawDataTypeId;
            RawLength = node.RawLength;
            RawPrecision = node.RawPrecision;
            RawScale = node.RawScale;
            Scale = node.Scale;
            SizeInBytes = node.SizeInBytes;
        }

        /// <summary>
        /// Offers each column value to EmitAttributeXml along with the requested property name;
        /// index is passed only to the base call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Computed", Computed);
            EmitAttributeXml(propertyName, "CustomType", CustomType);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Default", Default);
            EmitAttributeXml(propertyName, "DoNotEmitOutputColumn", DoNotEmitOutputColumn);
            EmitAttributeXml(propertyName, "IdentityIncrement", IdentityIncrement);
            EmitAttributeXml(propertyName, "IsKey", IsKey);
            EmitAttributeXml(propertyName, "IsLong", IsLong);
            EmitAttributeXml(propertyName, "IsNullable", IsNullable);
            EmitAttributeXml(propertyName, "IsReadOnly", IsReadOnly);
            EmitAttributeXml(propertyName, "IsRowVersion", IsRowVersion);
            EmitAttributeXml(propertyName, "IsUnique", IsUnique);
            EmitAttributeXml(propertyName, "Length", Length);
            EmitAttributeXml(propertyName, "Ordinal", Ordinal);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "ProviderType", ProviderType);
            EmitAttributeXml(propertyName, "RawDataType", RawDataType);
            EmitAttributeXml(propertyName, "RawDataTypeId", RawDataTypeId);
            EmitAttributeXml(propertyName, "RawLength", RawLength);
            EmitAttributeXml(propertyName, "RawPrecision", RawPrecision);
            EmitAttributeXml(propertyName, "RawScale", RawScale);
            EmitAttributeXml(propertyName, "Scale", Scale);
            EmitAttributeXml(propertyName, "SizeInBytes", SizeInBytes);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // A string switch compares ordinally and case-sensitively, so "isKey" finds no case
            // here and goes to the base. Value-type results such as Ordinal or IsKey come back
            // boxed as object.
            switch (propertyName)
            {
                case "Computed":
                    return Computed;
                case "CustomType":
                    return CustomType;
                case "DataType":
                    return DataType;
                case "Default":
                    return Default;
                case "DoNotEmitOutputColumn":
                    return DoNotEmitOutputColumn;
                case "IdentityIncrement":
                    return IdentityIncrement;
                case "IsKey":
                    return IsKey;
                case "IsLong":
                    return IsLong;
                case "IsNullable":
                    return IsNullable;
                case "IsReadOnly":
                    return IsReadOnly;
                case "IsRowVersion":
                    return IsRowVersion;
                case "IsUnique":
                    return IsUnique;
                case "Length":
                    return Length;
                case "Ordinal":
                    return Ordinal;
                case "Precision":
                    return Precision;
                case "ProviderType":
                    return ProviderType;
                case "RawDataType":
                    return RawDataType;
                case "RawDataTypeId":
                    return RawDataTypeId;
                case "RawLength":
                    return RawLength;
                case "RawPrecision":
                    return RawPrecision;
                case "RawScale":
                    return RawScale;
                case "Scale":
                    return Scale;
                case "SizeInBytes":
                    return SizeInBytes;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Base JSON is written first. includeLeadingComma is passed by reference to each
        /// AppendJsonValue, so the separator state carries from one value to the next.
        /// overrideProperties, includeGuid, includeScopedName and includeObjectType are used only
        /// by the base call here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Computed", Computed, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CustomType", CustomType, null);
            // These are the same default pairs as in the Biml writer, including DbType.Int32 for
            // DataType, so changing a field's initial value means changing its default in both
            // methods.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.Int32);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Default", Default, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DoNotEmitOutputColumn", DoNotEmitOutputColumn, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IdentityIncrement", IdentityIncrement, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsKey", IsKey, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsLong", IsLong, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsNullable", IsNullable, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsReadOnly", IsReadOnly, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsRowVersion", IsRowVersion, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsUnique", IsUnique, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Length", Length, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Ordinal", Ordinal, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Precision", Precision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProviderType", ProviderType, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RawDataType", RawDataType, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RawDataTypeId", RawDataTypeId, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RawLength", RawLength, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RawPrecision", RawPrecision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RawScale", RawScale, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Scale", Scale, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SizeInBytes", SizeInBytes, default(int));
        }

        /// <summary>
        /// Returns false for null or any other type, because the as-cast yields null, and also when
        /// the base comparison fails; otherwise every column value must match.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstOfflineSchemaColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals boxes value types and compares them by value, treats two null
            // strings as equal and compares strings ordinally. The chain stops at the first
            // difference, so two columns that differ only in Ordinal, 1 versus 2, give false. The
            // set counters are not compared, so a value set explicitly to its default equals one
            // never set.
            return Equals(Computed, node.Computed)
                && Equals(CustomType, node.CustomType)
                && Equals(DataType, node.DataType)
                && Equals(Default, node.Default)
                && Equals(DoNotEmitOutputColumn, node.DoNotEmitOutputColumn)
                && Equals(IdentityIncrement, node.IdentityIncrement)
                && Equals(IsKey, node.IsKey)
                && Equals(IsLong, node.IsLong)
                && Equals(IsNullable, node.IsNullable)
                && Equals(IsReadOnly, node.IsReadOnly)
                && Equals(IsRowVersion, node.IsRowVersion)
                && Equals(IsUnique, node.IsUnique)
                && Equals(Length, node.Length)
                && Equals(Ordinal, node.Ordinal)
                && Equals(Precision, node.Precision)
                && Equals(ProviderType, node.ProviderType)
                && Equals(RawDataType, node.RawDataType)
                && Equals(RawDataTypeId, node.RawDataTypeId)
                && Equals(RawLength, node.RawLength)
                && Equals(RawPrecision, node.RawPrecision)
                && Equals(RawScale, node.RawScale)
                && Equals(Scale, node.Scale)
                && Equals(SizeInBytes, node.SizeInBytes);
        }
    }
}
