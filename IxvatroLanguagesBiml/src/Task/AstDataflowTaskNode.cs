/*
 * Models a data flow task: seven scalar settings for buffers, threads, optimized mode and
 * temporary storage paths, plus an ordered collection of transformation nodes read from the
 * Transformations child element. ParseAttribute handles the scalars. ParseChild hands the
 * Transformations element to ParseCollection, which uses CreateAstTransformationNodeItem to turn
 * each child element name into a node parented to this task. The same defaults appear in the field
 * initializers and in the Biml and JSON emitters. Every member that handles properties calls its
 * base first, then this class's properties in one fixed order, ending with the collection.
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
    public partial class AstDataflowTaskNode : AstTaskNode
    {
        /// <summary>
        /// Defaults are set here and repeated as literals in GetBimlAttributeFragment and GetJson:
        /// DefaultBufferMaxRows 10000, DefaultBufferSize 10485760, EngineThreads 10,
        /// AutoAdjustBufferSize false, RunInOptimizedMode true, and both paths null. Changing a
        /// default means changing all three places.
        /// </summary>
        private int _defaultBufferMaxRows = 10000;
        private int _defaultBufferMaxRowsSetCount;
        private int _defaultBufferSize = 10485760;
        private int _defaultBufferSizeSetCount;
        private int _engineThreads = 10;
        private int _engineThreadsSetCount;
        /// <summary>
        /// With no initializer this starts false, which matches the default(bool) passed when it is
        /// emitted.
        /// </summary>
        private bool _autoAdjustBufferSize;
        private int _autoAdjustBufferSizeSetCount;
        /// <summary>
        /// This is the only bool here that starts true, and its emit default is true as well.
        /// </summary>
        private bool _runInOptimizedMode = true;
        private int _runInOptimizedModeSetCount;
        private string _blobTempStoragePath;
        private int _blobTempStoragePathSetCount;
        private string _bufferTempStoragePath;
        private int _bufferTempStoragePathSetCount;
        /// <summary>
        /// Created in the constructor and exposed through a property with no setter, so parsing,
        /// duplication and merging in this class all work on that one collection instance.
        /// </summary>
        private VulcanCollection<AstTransformationNode> _transformations;

        public AstDataflowTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection is named Transformations, the same name used for the child element,
            // the property lookup and the JSON key.
            _transformations = CreateCollection<AstTransformationNode>("Transformations");
        }

        /// <summary>
        /// The int attributes are parsed with ParseAttributeValue&lt;int&gt;. This class checks no
        /// range, so zero or negative values are passed on to SetValue unchanged.
        /// </summary>
        [AstXNameBinding("DefaultBufferMaxRows", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultBufferMaxRows
        {
            get { return _defaultBufferMaxRows; }
            set { SetValue(ref _defaultBufferMaxRows, value, "DefaultBufferMaxRows", ref _defaultBufferMaxRowsSetCount); }
        }

        [AstXNameBinding("DefaultBufferSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultBufferSize
        {
            get { return _defaultBufferSize; }
            set { SetValue(ref _defaultBufferSize, value, "DefaultBufferSize", ref _defaultBufferSizeSetCount); }
        }

        [AstXNameBinding("EngineThreads", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int EngineThreads
        {
            get { return _engineThreads; }
            set { SetValue(ref _engineThreads, value, "EngineThreads", ref _engineThreadsSetCount); }
        }

        [AstXNameBinding("AutoAdjustBufferSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AutoAdjustBufferSize
        {
            get { return _autoAdjustBufferSize; }
            set { SetValue(ref _autoAdjustBufferSize, value, "AutoAdjustBufferSize", ref _autoAdjustBufferSizeSetCount); }
        }

        [AstXNameBinding("RunInOptimizedMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RunInOptimizedMode
        {
            get { return _runInOptimizedMode; }
            set { SetValue(ref _runInOptimizedMode, value, "RunInOptimizedMode", ref _runInOptimizedModeSetCount); }
        }

        /// <summary>
        /// Both path strings default to null and are not checked here for format or existence.
        /// </summary>
        [AstXNameBinding("BlobTempStoragePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobTempStoragePath
        {
            get { return _blobTempStoragePath; }
            set { SetValue(ref _blobTempStoragePath, value, "BlobTempStoragePath", ref _blobTempStoragePathSetCount); }
        }

        [AstXNameBinding("BufferTempStoragePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BufferTempStoragePath
        {
            get { return _bufferTempStoragePath; }
            set { SetValue(ref _bufferTempStoragePath, value, "BufferTempStoragePath", ref _bufferTempStoragePathSetCount); }
        }

        /// <summary>
        /// Each attribute maps one child element name inside Transformations to a concrete node
        /// type. This list names the same 34 element names as the switch in
        /// CreateAstTransformationNodeItem, which builds the nodes during parsing, so a new
        /// transformation kind needs an entry in both places.
        /// </summary>
        [AstXNameBinding("OleDbSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOleDbSourceNode))]
        [AstXNameBinding("CharacterMap", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCharacterMapNode))]
        [AstXNameBinding("UnionAll", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnionAllNode))]
        [AstXNameBinding("FlatFileDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileDestinationNode))]
        [AstXNameBinding("AdoNetDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdoNetDestinationNode))]
        [AstXNameBinding("AzureBlobDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAzureBlobDestinationNode))]
        [AstXNameBinding("BalancedDataDistributor", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstBalancedDataDistributorNode))]
        [AstXNameBinding("CacheTransform", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCacheTransformNode))]
        [AstXNameBinding("CustomComponent", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCustomComponentNode))]
        [AstXNameBinding("CustomComponentSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCustomComponentSourceNode))]
        [AstXNameBinding("DqsCleansing", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDqsCleansingNode))]
        [AstXNameBinding("ExcelDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExcelDestinationNode))]
        [AstXNameBinding("ExcelSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExcelSourceNode))]
        [AstXNameBinding("FlexibleFileDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlexibleFileDestinationNode))]
        [AstXNameBinding("FuzzyGrouping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingNode))]
        [AstXNameBinding("FuzzyLookup", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupNode))]
        [AstXNameBinding("OdbcDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOdbcDestinationNode))]
        [AstXNameBinding("OdbcSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOdbcSourceNode))]
        [AstXNameBinding("RawFileDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstRawFileDestinationNode))]
        [AstXNameBinding("RawFileSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstRawFileSourceNode))]
        [AstXNameBinding("TeradataDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTeradataDestinationNode))]
        [AstXNameBinding("TeradataSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTeradataSourceNode))]
        [AstXNameBinding("Unpivot", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotNode))]
        [AstXNameBinding("XmlSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstXmlSourceNode))]
        [AstXNameBinding("Aggregate", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAggregateNode))]
        [AstXNameBinding("OleDbDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOleDbDestinationNode))]
        [AstXNameBinding("RowCount", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstRowCountNode))]
        [AstXNameBinding("Lookup", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstLookupNode))]
        [AstXNameBinding("SlowlyChangingDimension", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstSlowlyChangingDimensionNode))]
        [AstXNameBinding("ScriptComponentSource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstScriptComponentSourceNode))]
        [AstXNameBinding("ScriptComponentTransformation", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstScriptComponentTransformationNode))]
        [AstXNameBinding("DerivedColumns", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDerivedColumnsNode))]
        [AstXNameBinding("ConditionalSplit", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstConditionalSplitNode))]
        [AstXNameBinding("ScriptComponentDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstScriptComponentDestinationNode))]
        public VulcanCollection<AstTransformationNode> Transformations
        {
            get { return _transformations; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Dataflow";
        }

        /// <summary>
        /// Checks the seven attribute names in order and returns on the first match, so each
        /// attribute is handled once; any other attribute goes to the base. Example:
        /// EngineThreads="4" is parsed as the int 4 and assigned through the EngineThreads setter,
        /// while RunInOptimizedMode="false" is parsed as a bool.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DefaultBufferMaxRows")
            {
                ParseAttributeValue<int>(attribute, "DefaultBufferMaxRows", value => DefaultBufferMaxRows = value);
                return;
            }

            if (attribute.Name == "DefaultBufferSize")
            {
                ParseAttributeValue<int>(attribute, "DefaultBufferSize", value => DefaultBufferSize = value);
                return;
            }

            if (attribute.Name == "EngineThreads")
            {
                ParseAttributeValue<int>(attribute, "EngineThreads", value => EngineThreads = value);
                return;
            }

            if (attribute.Name == "AutoAdjustBufferSize")
            {
                ParseAttributeValue<bool>(attribute, "AutoAdjustBufferSize", value => AutoAdjustBufferSize = value);
                return;
            }

            if (attribute.Name == "RunInOptimizedMode")
            {
                ParseAttributeValue<bool>(attribute, "RunInOptimizedMode", value => RunInOptimizedMode = value);
                return;
            }

            if (attribute.Name == "BlobTempStoragePath")
            {
                ParseAttributeValue<string>(attribute, "BlobTempStoragePath", value => BlobTempStoragePath = value);
                return;
            }

            if (attribute.Name == "BufferTempStoragePath")
            {
                ParseAttributeValue<string>(attribute, "BufferTempStoragePath", value => BufferTempStoragePath = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Only the Transformations wrapper element is handled here. Its element is passed to
        /// ParseCollection together with the Transformations collection and the factory below, and
        /// any other child goes to the base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Transformations", context))
            {
                ParseCollection<AstTransformationNode>(child, Transformations, context, CreateAstTransformationNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Factory used by ParseCollection: it maps a child element name to a new node whose parent
        /// is this task. String switch matching is exact and case-sensitive, so "DerivedColumns"
        /// yields an AstDerivedColumnsNode but "derivedcolumns" matches nothing. An unlisted name
        /// returns null, and ParseCollection decides what happens to that element.
        /// </summary>
        private AstTransformationNode CreateAstTransformationNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "OleDbSource":
                    return new AstOleDbSourceNode(this);
                case "DerivedColumns":
                    return new AstDerivedColumnsNode(this);
                case "ConditionalSplit":
                    return new AstConditionalSplitNode(this);
                case "CharacterMap":
                    return new AstCharacterMapNode(this);
                case "UnionAll":
                    return new AstUnionAllNode(this);
                case "FlatFileDestination":
                    return new AstFlatFileDestinationNode(this);
                case "AdoNetDestination":
                    return new AstAdoNetDestinationNode(this);
                case "AzureBlobDestination":
                    return new AstAzureBlobDestinationNode(this);
                case "BalancedDataDistributor":
                    return new AstBalancedDataDistributorNode(this);
                case "CacheTransform":
                    return new AstCacheTransformNode(this);
                case "CustomComponent":
                    return new AstCustomComponentNode(this);
                case "CustomComponentSource":
                    return new AstCustomComponentSourceNode(this);
                case "DqsCleansing":
                    return new AstDqsCleansingNode(this);
                case "ExcelDestination":
                    return new AstExcelDestinationNode(this);
                case "ExcelSource":
                    return new AstExcelSourceNode(this);
                case "FlexibleFileDestination":
                    return new AstFlexibleFileDestinationNode(this);
                case "FuzzyGrouping":
                    return new AstFuzzyGroupingNode(this);
                case "FuzzyLookup":
                    return new AstFuzzyLookupNode(this);
                case "OdbcDestination":
                    return new AstOdbcDestinationNode(this);
                case "OdbcSource":
                    return new AstOdbcSourceNode(this);
                case "RawFileDestination":
                    return new AstRawFileDestinationNode(this);
                case "RawFileSource":
                    return new AstRawFileSourceNode(this);
                case "TeradataDestination":
                    return new AstTeradataDestinationNode(this);
                case "TeradataSource":
                    return new AstTeradataSourceNode(this);
                case "Unpivot":
                    return new AstUnpivotNode(this);
                case "XmlSource":
                    return new AstXmlSourceNode(this);
                case "Aggregate":
                    return new AstAggregateNode(this);
                case "OleDbDestination":
                    return new AstOleDbDestinationNode(this);
                case "RowCount":
                    return new AstRowCountNode(this);
                case "Lookup":
                    return new AstLookupNode(this);
                case "SlowlyChangingDimension":
                    return new AstSlowlyChangingDimensionNode(this);
                case "ScriptComponentSource":
                    return new AstScriptComponentSourceNode(this);
                case "ScriptComponentTransformation":
                    return new AstScriptComponentTransformationNode(this);
                case "ScriptComponentDestination":
                    return new AstScriptComponentDestinationNode(this);
                default:
                    return null;
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The third argument is each attribute's default and repeats the field initializers,
            // so the two must change together.
            EmitAttribute(builder, "DefaultBufferMaxRows", DefaultBufferMaxRows, 10000);
            EmitAttribute(builder, "DefaultBufferSize", DefaultBufferSize, 10485760);
            EmitAttribute(builder, "EngineThreads", EngineThreads, 10);
            EmitAttribute(builder, "AutoAdjustBufferSize", AutoAdjustBufferSize, default(bool));
            EmitAttribute(builder, "RunInOptimizedMode", RunInOptimizedMode, true);
            EmitAttribute(builder, "BlobTempStoragePath", BlobTempStoragePath, null);
            EmitAttribute(builder, "BufferTempStoragePath", BufferTempStoragePath, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits to the left of || so that it always runs. With hasChildren on
            // the left, a true result from the base would short-circuit the expression and the
            // transformations would never be written.
            hasChildren = EmitCollection(builder, indentCount, "Transformations", Transformations) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true as soon as one transformation exists, without asking the base;
            // otherwise the base decides.
            return Transformations.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The base's list comes first, and the transformations are appended after it in
            // collection order. Only the direct members of this collection are added here, not any
            // nodes they contain.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_transformations != null)
            {
                foreach (AstTransformationNode item in _transformations)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under parentItem with the same XmlMapping names;
            // the settings and transformations are not copied here.
            return new AstDataflowTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The type check comes after the base copy, and a target of another type throws
            // ArgumentException.
            var result = targetItem as AstDataflowTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.DefaultBufferMaxRows = DefaultBufferMaxRows;
            result.DefaultBufferSize = DefaultBufferSize;
            result.EngineThreads = EngineThreads;
            result.AutoAdjustBufferSize = AutoAdjustBufferSize;
            result.RunInOptimizedMode = RunInOptimizedMode;
            result.BlobTempStoragePath = BlobTempStoragePath;
            result.BufferTempStoragePath = BufferTempStoragePath;
            // The scalars are assigned directly, while the transformations go through
            // DuplicateCollection with duplicateMapping into the target's own collection, which
            // its constructor created.
            DuplicateCollection(Transformations, result.Transformations, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException. Every scalar is overwritten by the incoming value, defaults
            // and nulls included; only the collection is merged, through MergeCollection with
            // unboundReferences and mergeBoundXObjects.
            var node = (AstDataflowTaskNode)frameworkItem;
            DefaultBufferMaxRows = node.DefaultBufferMaxRows;
            DefaultBufferSize = node.DefaultBufferSize;
            EngineThreads = node.EngineThreads;
            AutoAdjustBufferSize = node.AutoAdjustBufferSize;
            RunInOptimizedMode = node.RunInOptimizedMode;
            BlobTempStoragePath = node.BlobTempStoragePath;
            BufferTempStoragePath = node.BufferTempStoragePath;
            MergeCollection(Transformations, node.Transformations, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call passes the requested propertyName along with a fixed attribute name.
            // Transformations has no call here; only the seven attributes are handled.
            EmitAttributeXml(propertyName, "DefaultBufferMaxRows", DefaultBufferMaxRows);
            EmitAttributeXml(propertyName, "DefaultBufferSize", DefaultBufferSize);
            EmitAttributeXml(propertyName, "EngineThreads", EngineThreads);
            EmitAttributeXml(propertyName, "AutoAdjustBufferSize", AutoAdjustBufferSize);
            EmitAttributeXml(propertyName, "RunInOptimizedMode", RunInOptimizedMode);
            EmitAttributeXml(propertyName, "BlobTempStoragePath", BlobTempStoragePath);
            EmitAttributeXml(propertyName, "BufferTempStoragePath", BufferTempStoragePath);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Ints and bools come back boxed as object. Transformations returns the same
            // collection instance the node holds, not a copy.
            switch (propertyName)
            {
                case "DefaultBufferMaxRows":
                    return DefaultBufferMaxRows;
                case "DefaultBufferSize":
                    return DefaultBufferSize;
                case "EngineThreads":
                    return EngineThreads;
                case "AutoAdjustBufferSize":
                    return AutoAdjustBufferSize;
                case "RunInOptimizedMode":
                    return RunInOptimizedMode;
                case "BlobTempStoragePath":
                    return BlobTempStoragePath;
                case "BufferTempStoragePath":
                    return BufferTempStoragePath;
                case "Transformations":
                    return Transformations;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The last argument is the default and repeats the field initializers;
            // includeDefaultValues and includeNullValues are passed through to AppendJsonValue
            // alongside it.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultBufferMaxRows", DefaultBufferMaxRows, 10000);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultBufferSize", DefaultBufferSize, 10485760);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EngineThreads", EngineThreads, 10);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AutoAdjustBufferSize", AutoAdjustBufferSize, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RunInOptimizedMode", RunInOptimizedMode, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobTempStoragePath", BlobTempStoragePath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BufferTempStoragePath", BufferTempStoragePath, null);
            // The collection is appended last, after all seven scalars. It receives the full set
            // of flags, including includeEmptyCollections, which the scalar appends do not take.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Transformations", Transformations);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before running the base comparison. The
            // scalars are compared with static Equals, which boxes the ints and bools and compares
            // their values, and the paths compare as ordinal strings. The collection is compared
            // last with CollectionStructureEquals, so it is reached only when every scalar
            // matches.
            var node = value as AstDataflowTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(DefaultBufferMaxRows, node.DefaultBufferMaxRows)
                && Equals(DefaultBufferSize, node.DefaultBufferSize)
                && Equals(EngineThreads, node.EngineThreads)
                && Equals(AutoAdjustBufferSize, node.AutoAdjustBufferSize)
                && Equals(RunInOptimizedMode, node.RunInOptimizedMode)
                && Equals(BlobTempStoragePath, node.BlobTempStoragePath)
                && Equals(BufferTempStoragePath, node.BufferTempStoragePath)
                && CollectionStructureEquals(Transformations, node.Transformations);
        }
    }
}
