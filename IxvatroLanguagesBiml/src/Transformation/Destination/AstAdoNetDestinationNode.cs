/*
 * Models an ADO.NET destination component in the Biml dataflow. It holds a connection reference,
 * the table resource written to, batch size, timeout and fast-load settings, column mappings and
 * an error output path. The connection is parsed as a name, kept as an unbound reference and
 * resolved later by BindReference against a symbol table; every assignment to it runs the
 * OnConnectionChanged hook. Parsing routes attributes and child elements into properties, and the
 * Biml, XML and JSON writers read them back, passing each setting's starting value as its default.
 * DuplicateHusk and DuplicateInto copy a node in two steps, MergeFrom overwrites this node from
 * another, and Validate requires a connection.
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
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstAdoNetDestinationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Stays null until BindReference finds the named connection or a caller assigns one. While
        /// it is null, Validate reports it as required.
        /// </summary>
        private AstAdoNetConnectionNode _connection;
        /// <summary>
        /// Like the other SetCount fields, passed by reference with its backing field to the Set
        /// call in the property setter and not read elsewhere in this class.
        /// </summary>
        private int _connectionSetCount;
        private AstTaskResourceNode _destination;
        private int _destinationSetCount;
        /// <summary>
        /// Starts at 0, the same default(int) that the Biml and JSON writers are given for it.
        /// </summary>
        private int _batchSize;
        private int _batchSizeSetCount;
        /// <summary>
        /// Starts at 30. The literal 30 passed to EmitAttribute and AppendJsonValue must stay equal
        /// to this.
        /// </summary>
        private int _timeout = 30;
        private int _timeoutSetCount;
        /// <summary>
        /// Starts true, matching the true default passed to both writers.
        /// </summary>
        private bool _useFastLoadIfAvailable = true;
        private int _useFastLoadIfAvailableSetCount;
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;
        /// <summary>
        /// The constructor sets this to an output path named Error, so a new node has an error path
        /// before any parsing happens.
        /// </summary>
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;

        public AstAdoNetDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            // Every new node, a husk from DuplicateHusk included, gets this Error path.
            // DuplicateInto later replaces it and MergeFrom merges into it.
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAdoNetConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // Stores the reference, then runs the hook. BindReference, ForceNull,
                // DuplicateInto and MergeFrom all assign through this setter, so each of them
                // triggers OnConnectionChanged.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Hook called after every assignment to Connection.
        /// </summary>
        partial void OnConnectionChanged();

        /// <summary>
        /// Only TableResource and UnmanagedTableResource elements can become the destination.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        public AstTaskResourceNode Destination
        {
            get { return _destination; }
            set { SetChild(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        [AstXNameBinding("Timeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Timeout
        {
            get { return _timeout; }
            set { SetValue(ref _timeout, value, "Timeout", ref _timeoutSetCount); }
        }

        [AstXNameBinding("UseFastLoadIfAvailable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseFastLoadIfAvailable
        {
            get { return _useFastLoadIfAvailable; }
            set { SetValue(ref _useFastLoadIfAvailable, value, "UseFastLoadIfAvailable", ref _useFastLoadIfAvailableSetCount); }
        }

        /// <summary>
        /// Four element names map to column mapping subtypes;
        /// CreateAstDataflowColumnMappingNodeItem lists the same four.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdoNetDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AdoNetDestination";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // The name is not looked up here. It is recorded as an unbound reference under the
                // property name Connection, and BindReference resolves it later.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "BatchSize")
            {
                // Each setting is parsed with its target type and assigned through its property
                // setter, so it goes through SetValue.
                ParseAttributeValue<int>(attribute, "BatchSize", value => BatchSize = value);
                return;
            }

            if (attribute.Name == "Timeout")
            {
                ParseAttributeValue<int>(attribute, "Timeout", value => Timeout = value);
                return;
            }

            if (attribute.Name == "UseFastLoadIfAvailable")
            {
                ParseAttributeValue<bool>(attribute, "UseFastLoadIfAvailable", value => UseFastLoadIfAvailable = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each of the two resource element names parses with its own subtype. If both appear,
            // the one later in the document replaces the earlier as Destination.
            if (IsElement(child, "TableResource", context))
            {
                Destination = ParseSingleton<AstTableResourceNode>(child, "Destination", context, elementName => new AstTableResourceNode(this));
                return;
            }

            if (IsElement(child, "UnmanagedTableResource", context))
            {
                Destination = ParseSingleton<AstUnmanagedTableResourceNode>(child, "Destination", context, elementName => new AstUnmanagedTableResourceNode(this));
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                // Each element inside Columns gets its subtype from the factory below, chosen by
                // element name.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Creates a new, empty column mapping node of the subtype that matches the element name,
        /// parented to this node; any other name returns null.
        /// </summary>
        private AstDataflowColumnMappingNode CreateAstDataflowColumnMappingNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Column":
                    return new AstDataflowColumnMappingNode(this);
                case "FuzzyGroupingColumnMapping":
                    return new AstFuzzyGroupingColumnMappingNode(this);
                case "FuzzyLookupColumnMapping":
                    return new AstFuzzyLookupColumnMappingNode(this);
                case "UnpivotColumn":
                    return new AstUnpivotColumnNode(this);
                default:
                    return null;
            }
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // Resolves the name recorded by ParseAttribute. If LookupReference finds no
            // connection, the request falls through to the base instead of returning false here.
            if (propertyName == "Connection")
            {
                AstAdoNetConnectionNode referenceValue = LookupReference<AstAdoNetConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigned through the setter, so OnConnectionChanged runs when the reference
                    // binds.
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears the connection through the setter, then passes the request to the base for
            // every property name, Connection included.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written as a ConnectionName attribute, the same name ParseAttribute reads.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            // The defaults 30 and true are the fields' starting values.
            EmitAttribute(builder, "Timeout", Timeout, 30);
            EmitAttribute(builder, "UseFastLoadIfAvailable", UseFastLoadIfAvailable, true);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The call comes before hasChildren in each OR so it always runs; reversing the
            // operands would skip later children once one had been written.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Destination) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Counts Destination, Columns and the base's children, the same ones
            // GetBimlChildFragment writes. The ErrorPath set by the constructor is not counted
            // here.
            return Destination != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base's list and adds Destination, each column and the error path,
            // leaving out nulls; unlike the Biml writer, this includes the error path.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Destination != null)
            {
                list.Add(Destination);
            }
            // The constructor body assigns _columns only after the base constructor returns, so a
            // call made during base construction would see null here.
            if (_columns != null)
            {
                foreach (AstDataflowColumnMappingNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_errorPath != null)
            {
                list.Add(_errorPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Connection is the only property this override requires.
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of the same type with only the XML mapping names copied;
            // DuplicateInto copies the rest.
            return new AstAdoNetDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copies its properties first, so a wrong target type throws only after the
            // base has already written to it.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdoNetDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The connection goes through DuplicateReference with the shared mapping and children
            // through DuplicateChild. Both assign through the setters, so the connection hook runs
            // here too.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Destination = DuplicateChild(Destination, duplicateMapping);
            result.BatchSize = BatchSize;
            result.Timeout = Timeout;
            result.UseFastLoadIfAvailable = UseFastLoadIfAvailable;
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            // Replaces the Error path that the husk's constructor created with a duplicate of this
            // node's error path.
            result.ErrorPath = DuplicateChild(ErrorPath, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException after the base
            // merge has run.
            var node = (AstAdoNetDestinationNode)frameworkItem;
            // The connection reference is taken over as it is, not merged, and so are the three
            // scalar settings. Destination and ErrorPath go through MergeChild and the columns
            // through MergeCollection.
            Connection = node.Connection;
            Destination = MergeChild(Destination, node.Destination, unboundReferences, mergeBoundXObjects);
            BatchSize = node.BatchSize;
            Timeout = node.Timeout;
            UseFastLoadIfAvailable = node.UseFastLoadIfAvailable;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The connection is emitted as a reference under the XML attribute name
            // ConnectionName.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "BatchSize", BatchSize);
            EmitAttributeXml(propertyName, "Timeout", Timeout);
            EmitAttributeXml(propertyName, "UseFastLoadIfAvailable", UseFastLoadIfAvailable);
            EmitChildXml(propertyName, "Destination", Destination);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Covers all seven properties this class declares, Columns and ErrorPath included;
            // other names go to the base.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "Destination":
                    return Destination;
                case "BatchSize":
                    return BatchSize;
                case "Timeout":
                    return Timeout;
                case "UseFastLoadIfAvailable":
                    return UseFastLoadIfAvailable;
                case "Columns":
                    return Columns;
                case "ErrorPath":
                    return ErrorPath;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Writes the connection as a reference. The defaults 0, 30 and true below match the
            // fields' starting values.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Destination", Destination);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BatchSize", BatchSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Timeout", Timeout, 30);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseFastLoadIfAvailable", UseFastLoadIfAvailable, true);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdoNetDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // All seven properties must match: the connection through ReferenceStructureEquals,
            // the children and columns structurally, and the scalars by Equals.
            return ReferenceStructureEquals(Connection, node.Connection)
                && ChildStructureEquals(Destination, node.Destination)
                && Equals(BatchSize, node.BatchSize)
                && Equals(Timeout, node.Timeout)
                && Equals(UseFastLoadIfAvailable, node.UseFastLoadIfAvailable)
                && CollectionStructureEquals(Columns, node.Columns)
                && ChildStructureEquals(ErrorPath, node.ErrorPath);
        }
    }
}
