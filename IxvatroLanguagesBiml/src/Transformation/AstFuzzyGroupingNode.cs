/*
 * Models a fuzzy grouping transformation with a single input as a node in the Biml syntax tree.
 * The node holds an owned output path, a connection reference, tuning attributes and a collection
 * of column mappings. Markup enters through ParseAttribute and ParseChild. The connection name is
 * only recorded there as an unbound reference, which BindReference later resolves against a symbol
 * table. The same property set is written back out as Biml text, per-property XML and JSON, copied
 * by DuplicateHusk followed by DuplicateInto, overlaid by MergeFrom and compared by
 * StructureEquals. The defaults of the column-name and delimiter attributes are repeated in the
 * field initializers, the Biml emitter and the JSON emitter, so all three must change together.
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
    public partial class AstFuzzyGroupingNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Owned child output path; the constructor creates one named "Output", so it is non-null
        /// until something assigns another value through the setter.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        /// <summary>
        /// Each backing field of a settable property is paired with a counter like this one, which
        /// is passed by reference to the setter helper together with the value.
        /// </summary>
        private int _outputPathSetCount;
        /// <summary>
        /// A reference rather than an owned child: BindReference fills it after parsing, ForceNull
        /// clears it, and DefinedAstNodes leaves it out.
        /// </summary>
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private string _exhaustive;
        private int _exhaustiveSetCount;
        /// <summary>
        /// The default "_key_in" is repeated as the default argument in GetBimlAttributeFragment
        /// and GetJson, so keep the three in step when changing it.
        /// </summary>
        private string _inputKeyColumnName = "_key_in";
        private int _inputKeyColumnNameSetCount;
        /// <summary>
        /// Zero is both the initial value and the default passed to the Biml and JSON emitters.
        /// </summary>
        private int _maxMemoryUsage;
        private int _maxMemoryUsageSetCount;
        /// <summary>
        /// Kept as a string and never converted to a number in this class, so markup text is stored
        /// exactly as written.
        /// </summary>
        private string _minSimilarity;
        private int _minSimilaritySetCount;
        private string _outputKeyColumnName = "_key_out";
        private int _outputKeyColumnNameSetCount;
        private string _similarityScoreColumnName = "_score";
        private int _similarityScoreColumnNameSetCount;
        /// <summary>
        /// Created once in the constructor and exposed only through a getter, so callers add and
        /// remove mappings on this instance and cannot replace it.
        /// </summary>
        private VulcanCollection<AstFuzzyGroupingColumnMappingNode> _columns;
        /// <summary>
        /// The default is shared with AstFuzzyLookupNode, and the same constant is passed as the
        /// default to both emitters below.
        /// </summary>
        private string _delimiters = AstFuzzyLookupNode.DefaultDelimiters;
        private int _delimitersSetCount;

        /// <summary>
        /// Builds the collection and then the output path, so every new node, including husks made
        /// by DuplicateHusk, starts with an empty Columns list and an output path named "Output".
        /// </summary>
        public AstFuzzyGroupingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstFuzzyGroupingColumnMappingNode>("Columns");
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                // OnConnectionChanged is a partial hook that compiles away when no part implements
                // it. When a part does implement it, it runs after every assignment, including the
                // null set by ForceNull and each rebinding.
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("Exhaustive", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Exhaustive
        {
            get { return _exhaustive; }
            set { SetValue(ref _exhaustive, value, "Exhaustive", ref _exhaustiveSetCount); }
        }

        [AstXNameBinding("InputKeyColumnName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string InputKeyColumnName
        {
            get { return _inputKeyColumnName; }
            set { SetValue(ref _inputKeyColumnName, value, "InputKeyColumnName", ref _inputKeyColumnNameSetCount); }
        }

        [AstXNameBinding("MaxMemoryUsage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaxMemoryUsage
        {
            get { return _maxMemoryUsage; }
            set { SetValue(ref _maxMemoryUsage, value, "MaxMemoryUsage", ref _maxMemoryUsageSetCount); }
        }

        [AstXNameBinding("MinSimilarity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MinSimilarity
        {
            get { return _minSimilarity; }
            set { SetValue(ref _minSimilarity, value, "MinSimilarity", ref _minSimilaritySetCount); }
        }

        [AstXNameBinding("OutputKeyColumnName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string OutputKeyColumnName
        {
            get { return _outputKeyColumnName; }
            set { SetValue(ref _outputKeyColumnName, value, "OutputKeyColumnName", ref _outputKeyColumnNameSetCount); }
        }

        [AstXNameBinding("SimilarityScoreColumnName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SimilarityScoreColumnName
        {
            get { return _similarityScoreColumnName; }
            set { SetValue(ref _similarityScoreColumnName, value, "SimilarityScoreColumnName", ref _similarityScoreColumnNameSetCount); }
        }

        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstFuzzyGroupingColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("Delimiters", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Delimiters
        {
            get { return _delimiters; }
            set { SetValue(ref _delimiters, value, "Delimiters", ref _delimitersSetCount); }
        }

        /// <summary>
        /// Declared with new, so it hides the base static member; code that reads it through a base
        /// type name gets the base value instead.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFuzzyGroupingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Element name used for this node in Biml markup, which differs from the class name
            // that FriendlyTypeNameStatic returns.
            return "FuzzyGrouping";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The markup attribute is ConnectionName but the property is Connection; only the raw
            // name is recorded here, and the property stays unset until BindReference runs with a
            // symbol table.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            // Each remaining attribute is converted to its property's type and assigned through
            // the setter, so set counters advance during parsing; any name not matched here falls
            // through to the base parser.
            if (attribute.Name == "Exhaustive")
            {
                ParseAttributeValue<string>(attribute, "Exhaustive", value => Exhaustive = value);
                return;
            }

            if (attribute.Name == "InputKeyColumnName")
            {
                ParseAttributeValue<string>(attribute, "InputKeyColumnName", value => InputKeyColumnName = value);
                return;
            }

            if (attribute.Name == "MaxMemoryUsage")
            {
                // MaxMemoryUsage is the only attribute of this node that is parsed as an int; all
                // the others stay strings.
                ParseAttributeValue<int>(attribute, "MaxMemoryUsage", value => MaxMemoryUsage = value);
                return;
            }

            if (attribute.Name == "MinSimilarity")
            {
                ParseAttributeValue<string>(attribute, "MinSimilarity", value => MinSimilarity = value);
                return;
            }

            if (attribute.Name == "OutputKeyColumnName")
            {
                ParseAttributeValue<string>(attribute, "OutputKeyColumnName", value => OutputKeyColumnName = value);
                return;
            }

            if (attribute.Name == "SimilarityScoreColumnName")
            {
                ParseAttributeValue<string>(attribute, "SimilarityScoreColumnName", value => SimilarityScoreColumnName = value);
                return;
            }

            if (attribute.Name == "Delimiters")
            {
                ParseAttributeValue<string>(attribute, "Delimiters", value => Delimiters = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Only child elements named FuzzyGroupingColumnMapping get a node, created with
                // this node as its parent; the factory returns null for every other name.
                ParseCollection<AstFuzzyGroupingColumnMappingNode>(child, Columns, context, elementName => elementName == "FuzzyGroupingColumnMapping" ? new AstFuzzyGroupingColumnMappingNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // If the name does not resolve, Connection keeps its current value and the request
                // falls through to the base class instead of being settled here.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            // The base is called for every property name, Connection included, so base-level
            // handling still runs after the local clear.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, and this node's attributes follow them in the
            // order listed here.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "Exhaustive", Exhaustive, null);
            EmitAttribute(builder, "InputKeyColumnName", InputKeyColumnName, "_key_in");
            EmitAttribute(builder, "MaxMemoryUsage", MaxMemoryUsage, default(int));
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
            EmitAttribute(builder, "OutputKeyColumnName", OutputKeyColumnName, "_key_out");
            EmitAttribute(builder, "SimilarityScoreColumnName", SimilarityScoreColumnName, "_score");
            EmitAttribute(builder, "Delimiters", Delimiters, AstFuzzyLookupNode.DefaultDelimiters);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits to the left of || so that it always runs; with the operands
            // swapped, a true result from the base would short-circuit the call and the columns
            // would not be written.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Must agree with GetBimlChildFragment, whose override writes only Columns locally, so
            // the column count together with the base answer decides the result.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Lists owned definitions only, each column mapping first and then the output path;
            // Connection is a reference and is not added. The null checks cover fields that hold
            // no value.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstFuzzyGroupingColumnMappingNode item in _columns)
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
            // Creates an empty shell that carries only the XML mapping names; DuplicateInto later
            // overwrites its fresh output path and fills its empty Columns.
            return new AstFuzzyGroupingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type throws only
            // after base state has been copied into it.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFuzzyGroupingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // OutputPath is duplicated as an owned child and Connection is handled as a reference;
            // both helpers receive duplicateMapping.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Exhaustive = Exhaustive;
            result.InputKeyColumnName = InputKeyColumnName;
            result.MaxMemoryUsage = MaxMemoryUsage;
            result.MinSimilarity = MinSimilarity;
            result.OutputKeyColumnName = OutputKeyColumnName;
            result.SimilarityScoreColumnName = SimilarityScoreColumnName;
            // Copies the columns into the husk's existing collection instead of replacing it, as
            // the getter-only Columns property requires.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            result.Delimiters = Delimiters;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException instead of
            // the ArgumentException that DuplicateInto throws.
            var node = (AstFuzzyGroupingNode)frameworkItem;
            // OutputPath is merged as a child, while Connection on the next line is taken as the
            // same referenced object from the source.
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            Connection = node.Connection;
            Exhaustive = node.Exhaustive;
            InputKeyColumnName = node.InputKeyColumnName;
            MaxMemoryUsage = node.MaxMemoryUsage;
            MinSimilarity = node.MinSimilarity;
            OutputKeyColumnName = node.OutputKeyColumnName;
            SimilarityScoreColumnName = node.SimilarityScoreColumnName;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            Delimiters = node.Delimiters;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each helper gets both the requested propertyName and its own property name; the
            // connection is written under its markup name ConnectionName.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "Exhaustive", Exhaustive);
            EmitAttributeXml(propertyName, "InputKeyColumnName", InputKeyColumnName);
            EmitAttributeXml(propertyName, "MaxMemoryUsage", MaxMemoryUsage);
            EmitAttributeXml(propertyName, "MinSimilarity", MinSimilarity);
            EmitAttributeXml(propertyName, "OutputKeyColumnName", OutputKeyColumnName);
            EmitAttributeXml(propertyName, "SimilarityScoreColumnName", SimilarityScoreColumnName);
            EmitAttributeXml(propertyName, "Delimiters", Delimiters);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Maps property names to their current values; any name not listed here, misspellings
            // included, is passed on to the base class.
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "Connection":
                    return Connection;
                case "Exhaustive":
                    return Exhaustive;
                case "InputKeyColumnName":
                    return InputKeyColumnName;
                case "MaxMemoryUsage":
                    return MaxMemoryUsage;
                case "MinSimilarity":
                    return MinSimilarity;
                case "OutputKeyColumnName":
                    return OutputKeyColumnName;
                case "SimilarityScoreColumnName":
                    return SimilarityScoreColumnName;
                case "Columns":
                    return Columns;
                case "Delimiters":
                    return Delimiters;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The default arguments below repeat the field initializers and the defaults used in
            // GetBimlAttributeFragment, so keep all three in step.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Exhaustive", Exhaustive, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InputKeyColumnName", InputKeyColumnName, "_key_in");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaxMemoryUsage", MaxMemoryUsage, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MinSimilarity", MinSimilarity, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OutputKeyColumnName", OutputKeyColumnName, "_key_out");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SimilarityScoreColumnName", SimilarityScoreColumnName, "_score");
            // Columns sits between SimilarityScoreColumnName and Delimiters, the same position it
            // has in DuplicateInto and MergeFrom.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Delimiters", Delimiters, AstFuzzyLookupNode.DefaultDelimiters);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyGroupingNode;
            // The type and base checks come first, so a null or differently typed value returns
            // false without reading any field below.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares in declaration order and stops at the first mismatch. Children and
            // collections use structural comparison, the connection uses the reference-aware
            // check, and scalars use object.Equals, so MaxMemoryUsage is boxed and compared by
            // value.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(Exhaustive, node.Exhaustive)
                && Equals(InputKeyColumnName, node.InputKeyColumnName)
                && Equals(MaxMemoryUsage, node.MaxMemoryUsage)
                && Equals(MinSimilarity, node.MinSimilarity)
                && Equals(OutputKeyColumnName, node.OutputKeyColumnName)
                && Equals(SimilarityScoreColumnName, node.SimilarityScoreColumnName)
                && CollectionStructureEquals(Columns, node.Columns)
                && Equals(Delimiters, node.Delimiters);
        }
    }
}
