/*
 * Represents an unpivot dataflow step as a tree node that owns one output path and a collection of
 * unpivot column nodes. It also carries an AutoPassThrough flag and scalar settings for the pivot
 * key value column: name, data type, length, precision, scale, code page and a type override.
 * Parsing reads the scalars from attributes and the columns from a Columns wrapper element. The
 * writers, copying, merging, property lookup, JSON output and comparison then cover the same
 * members again, so a new setting must be added to each of them.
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
using SsisDataType = Ixvatro.Utility.DataType.SsisDataType;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstUnpivotNode : AstSingleInTransformationNode
    {
        private AstDataflowOutputPathNode _outputPath;
        /// <summary>
        /// Each field ending in SetCount pairs with the field above it and is passed by reference
        /// to SetChild or SetValue whenever that property is assigned.
        /// </summary>
        private int _outputPathSetCount;
        private bool _autoPassThrough;
        private int _autoPassThroughSetCount;
        /// <summary>
        /// Stays zero unless set. Zero is also the default that both writers receive for every int
        /// setting on this node.
        /// </summary>
        private int _pivotKeyValueColumnCodePage;
        private int _pivotKeyValueColumnCodePageSetCount;
        /// <summary>
        /// This is the only field with an initializer, so a new node reports DbType.String. The
        /// Biml and JSON writers also pass DbType.String as this attribute's default, so all three
        /// places must change together.
        /// </summary>
        private DbType _pivotKeyValueColumnDataType = DbType.String;
        private int _pivotKeyValueColumnDataTypeSetCount;
        private int _pivotKeyValueColumnLength;
        private int _pivotKeyValueColumnLengthSetCount;
        /// <summary>
        /// Null until assigned. Null is also the default this setting gets in both writers.
        /// </summary>
        private string _pivotKeyValueColumnName;
        private int _pivotKeyValueColumnNameSetCount;
        private int _pivotKeyValueColumnPrecision;
        private int _pivotKeyValueColumnPrecisionSetCount;
        private int _pivotKeyValueColumnScale;
        private int _pivotKeyValueColumnScaleSetCount;
        /// <summary>
        /// Starts at default(SsisDataType), which both writers also pass as its default.
        /// </summary>
        private SsisDataType _pivotKeyValueColumnSsisDataTypeOverride;
        private int _pivotKeyValueColumnSsisDataTypeOverrideSetCount;
        /// <summary>
        /// Created in the constructor and exposed by Columns without a setter, so callers edit its
        /// items rather than replacing it.
        /// </summary>
        private VulcanCollection<AstUnpivotColumnNode> _columns;

        public AstUnpivotNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Columns is created before OutputPath is assigned. The default Output path goes
            // through the property and therefore through SetChild. The scalar settings keep their
            // field defaults.
            _columns = CreateCollection<AstUnpivotColumnNode>("Columns");
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("AutoPassThrough", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AutoPassThrough
        {
            get { return _autoPassThrough; }
            set { SetValue(ref _autoPassThrough, value, "AutoPassThrough", ref _autoPassThroughSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int PivotKeyValueColumnCodePage
        {
            get { return _pivotKeyValueColumnCodePage; }
            set { SetValue(ref _pivotKeyValueColumnCodePage, value, "PivotKeyValueColumnCodePage", ref _pivotKeyValueColumnCodePageSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnDataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType PivotKeyValueColumnDataType
        {
            get { return _pivotKeyValueColumnDataType; }
            set { SetValue(ref _pivotKeyValueColumnDataType, value, "PivotKeyValueColumnDataType", ref _pivotKeyValueColumnDataTypeSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnLength", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int PivotKeyValueColumnLength
        {
            get { return _pivotKeyValueColumnLength; }
            set { SetValue(ref _pivotKeyValueColumnLength, value, "PivotKeyValueColumnLength", ref _pivotKeyValueColumnLengthSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PivotKeyValueColumnName
        {
            get { return _pivotKeyValueColumnName; }
            set { SetValue(ref _pivotKeyValueColumnName, value, "PivotKeyValueColumnName", ref _pivotKeyValueColumnNameSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnPrecision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int PivotKeyValueColumnPrecision
        {
            get { return _pivotKeyValueColumnPrecision; }
            set { SetValue(ref _pivotKeyValueColumnPrecision, value, "PivotKeyValueColumnPrecision", ref _pivotKeyValueColumnPrecisionSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnScale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int PivotKeyValueColumnScale
        {
            get { return _pivotKeyValueColumnScale; }
            set { SetValue(ref _pivotKeyValueColumnScale, value, "PivotKeyValueColumnScale", ref _pivotKeyValueColumnScaleSetCount); }
        }

        [AstXNameBinding("PivotKeyValueColumnSsisDataTypeOverride", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsisDataType PivotKeyValueColumnSsisDataTypeOverride
        {
            get { return _pivotKeyValueColumnSsisDataTypeOverride; }
            set { SetValue(ref _pivotKeyValueColumnSsisDataTypeOverride, value, "PivotKeyValueColumnSsisDataTypeOverride", ref _pivotKeyValueColumnSsisDataTypeOverrideSetCount); }
        }

        /// <summary>
        /// Bound under the name UnpivotColumn, which is the element name ParseChild expects for
        /// each item inside the Columns wrapper. GetPropertyValue and the JSON writer use the name
        /// Columns instead.
        /// </summary>
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstUnpivotColumnNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstUnpivotNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Unpivot";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each attribute is matched by its exact, case-sensitive name. The first match parses
            // the value as the property's type, stores it through the setter and returns, so a
            // matched attribute is never also handed to the base.
            if (attribute.Name == "AutoPassThrough")
            {
                ParseAttributeValue<bool>(attribute, "AutoPassThrough", value => AutoPassThrough = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnCodePage")
            {
                ParseAttributeValue<int>(attribute, "PivotKeyValueColumnCodePage", value => PivotKeyValueColumnCodePage = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnDataType")
            {
                // Parsed into the System.Data.DbType enumeration, which replaces the String value
                // set by the field initializer.
                ParseAttributeValue<DbType>(attribute, "PivotKeyValueColumnDataType", value => PivotKeyValueColumnDataType = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnLength")
            {
                ParseAttributeValue<int>(attribute, "PivotKeyValueColumnLength", value => PivotKeyValueColumnLength = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnName")
            {
                ParseAttributeValue<string>(attribute, "PivotKeyValueColumnName", value => PivotKeyValueColumnName = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnPrecision")
            {
                ParseAttributeValue<int>(attribute, "PivotKeyValueColumnPrecision", value => PivotKeyValueColumnPrecision = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnScale")
            {
                ParseAttributeValue<int>(attribute, "PivotKeyValueColumnScale", value => PivotKeyValueColumnScale = value);
                return;
            }

            if (attribute.Name == "PivotKeyValueColumnSsisDataTypeOverride")
            {
                ParseAttributeValue<SsisDataType>(attribute, "PivotKeyValueColumnSsisDataTypeOverride", value => PivotKeyValueColumnSsisDataTypeOverride = value);
                return;
            }

            // Any attribute not listed above, including those the base type understands, is passed
            // on to the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Inside the Columns wrapper, elements named UnpivotColumn become new column nodes
                // owned by this node, and any other element name gets null from the factory.
                ParseCollection<AstUnpivotColumnNode>(child, Columns, context, elementName => elementName == "UnpivotColumn" ? new AstUnpivotColumnNode(this) : null);
                return;
            }

            // Every child other than the Columns wrapper falls through to the base parser.
            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each setting is written after the base attributes, in the same order as GetJson,
            // with the value its field starts with passed as its default.
            EmitAttribute(builder, "AutoPassThrough", AutoPassThrough, default(bool));
            EmitAttribute(builder, "PivotKeyValueColumnCodePage", PivotKeyValueColumnCodePage, default(int));
            // The literal DbType.String matches the field initializer. default(DbType) would be
            // AnsiString, which is the enumeration's zero value.
            EmitAttribute(builder, "PivotKeyValueColumnDataType", PivotKeyValueColumnDataType, DbType.String);
            EmitAttribute(builder, "PivotKeyValueColumnLength", PivotKeyValueColumnLength, default(int));
            EmitAttribute(builder, "PivotKeyValueColumnName", PivotKeyValueColumnName, null);
            EmitAttribute(builder, "PivotKeyValueColumnPrecision", PivotKeyValueColumnPrecision, default(int));
            EmitAttribute(builder, "PivotKeyValueColumnScale", PivotKeyValueColumnScale, default(int));
            EmitAttribute(builder, "PivotKeyValueColumnSsisDataTypeOverride", PivotKeyValueColumnSsisDataTypeOverride, default(SsisDataType));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits before the || so it still runs when the base has already written
            // children. The result is true if either side produced output.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A single column is enough to return true without asking the base.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The list holds the base nodes first, then every column in collection order, then the
            // output path, skipping whichever is null.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstUnpivotColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the XML mapping names. The constructor still gives the new node an empty
            // Columns collection and a default Output path, which DuplicateInto then fills.
            return new AstUnpivotNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base data when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstUnpivotNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Replaces the husk's default Output path with a copy of this node's path. The int,
            // bool, DbType and string settings that follow are plain value copies.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.AutoPassThrough = AutoPassThrough;
            result.PivotKeyValueColumnCodePage = PivotKeyValueColumnCodePage;
            result.PivotKeyValueColumnDataType = PivotKeyValueColumnDataType;
            result.PivotKeyValueColumnLength = PivotKeyValueColumnLength;
            result.PivotKeyValueColumnName = PivotKeyValueColumnName;
            result.PivotKeyValueColumnPrecision = PivotKeyValueColumnPrecision;
            result.PivotKeyValueColumnScale = PivotKeyValueColumnScale;
            result.PivotKeyValueColumnSsisDataTypeOverride = PivotKeyValueColumnSsisDataTypeOverride;
            // Columns are copied last, into the husk's own collection, using the same
            // duplicateMapping as the output path.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a source of another type throws InvalidCastException after
            // the base merge has already run.
            var node = (AstUnpivotNode)frameworkItem;
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            // Every scalar is overwritten from the source unconditionally. For example, if this
            // node has PivotKeyValueColumnLength 50 and the source still has 0, the merge leaves
            // 0.
            AutoPassThrough = node.AutoPassThrough;
            PivotKeyValueColumnCodePage = node.PivotKeyValueColumnCodePage;
            PivotKeyValueColumnDataType = node.PivotKeyValueColumnDataType;
            PivotKeyValueColumnLength = node.PivotKeyValueColumnLength;
            PivotKeyValueColumnName = node.PivotKeyValueColumnName;
            PivotKeyValueColumnPrecision = node.PivotKeyValueColumnPrecision;
            PivotKeyValueColumnScale = node.PivotKeyValueColumnScale;
            PivotKeyValueColumnSsisDataTypeOverride = node.PivotKeyValueColumnSsisDataTypeOverride;
            // Columns are merged last, with the same unbound reference list and XObject flag used
            // for the output path.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The requested property name is forwarded together with each setting's own name and
            // current value. Neither OutputPath nor Columns is passed here.
            EmitAttributeXml(propertyName, "AutoPassThrough", AutoPassThrough);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnCodePage", PivotKeyValueColumnCodePage);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnDataType", PivotKeyValueColumnDataType);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnLength", PivotKeyValueColumnLength);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnName", PivotKeyValueColumnName);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnPrecision", PivotKeyValueColumnPrecision);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnScale", PivotKeyValueColumnScale);
            EmitAttributeXml(propertyName, "PivotKeyValueColumnSsisDataTypeOverride", PivotKeyValueColumnSsisDataTypeOverride);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Value-typed settings such as the bool, the ints and the DbType come back boxed as
            // object. Any unknown name goes to the base.
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "AutoPassThrough":
                    return AutoPassThrough;
                case "PivotKeyValueColumnCodePage":
                    return PivotKeyValueColumnCodePage;
                case "PivotKeyValueColumnDataType":
                    return PivotKeyValueColumnDataType;
                case "PivotKeyValueColumnLength":
                    return PivotKeyValueColumnLength;
                case "PivotKeyValueColumnName":
                    return PivotKeyValueColumnName;
                case "PivotKeyValueColumnPrecision":
                    return PivotKeyValueColumnPrecision;
                case "PivotKeyValueColumnScale":
                    return PivotKeyValueColumnScale;
                case "PivotKeyValueColumnSsisDataTypeOverride":
                    return PivotKeyValueColumnSsisDataTypeOverride;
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
            // Settings are appended in the same order, and with the same defaults, as the Biml
            // attribute writer. The Columns collection comes last, and the include flags are
            // forwarded unchanged.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AutoPassThrough", AutoPassThrough, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnCodePage", PivotKeyValueColumnCodePage, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnDataType", PivotKeyValueColumnDataType, DbType.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnLength", PivotKeyValueColumnLength, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnName", PivotKeyValueColumnName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnPrecision", PivotKeyValueColumnPrecision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnScale", PivotKeyValueColumnScale, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PivotKeyValueColumnSsisDataTypeOverride", PivotKeyValueColumnSsisDataTypeOverride, default(SsisDataType));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            // Null, or an object of another type, compares unequal before the base comparison is
            // called.
            var node = value as AstUnpivotNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // OutputPath and Columns are compared structurally, and each scalar is compared with
            // the static object.Equals, which compares boxed values by value and treats two null
            // names as equal. The && chain stops at the first difference.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && Equals(AutoPassThrough, node.AutoPassThrough)
                && Equals(PivotKeyValueColumnCodePage, node.PivotKeyValueColumnCodePage)
                && Equals(PivotKeyValueColumnDataType, node.PivotKeyValueColumnDataType)
                && Equals(PivotKeyValueColumnLength, node.PivotKeyValueColumnLength)
                && Equals(PivotKeyValueColumnName, node.PivotKeyValueColumnName)
                && Equals(PivotKeyValueColumnPrecision, node.PivotKeyValueColumnPrecision)
                && Equals(PivotKeyValueColumnScale, node.PivotKeyValueColumnScale)
                && Equals(PivotKeyValueColumnSsisDataTypeOverride, node.PivotKeyValueColumnSsisDataTypeOverride)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
