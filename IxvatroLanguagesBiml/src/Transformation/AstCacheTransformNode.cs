/*
 * Models a cache transformation in a dataflow with one input and one output path, which the
 * constructor creates with the name "Output". It also holds a reference to a cache connection, a
 * flag for treating duplicate keys as errors, and a Columns collection that accepts four
 * column-mapping element kinds. While parsing, the ConnectionName attribute is only recorded as an
 * unbound reference. BindReference later resolves that name through the symbol table into an
 * AstCacheConnectionNode, and Validate reports the connection as required if it is still null. The
 * remaining overrides each call the base class first and then copy, merge, write or compare this
 * node's own members.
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
    public partial class AstCacheTransformNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// This is an owned child assigned through SetChild, unlike the connection below, which is
        /// set as a reference.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        /// <summary>
        /// This points to a connection that this node does not own; it starts null and is filled by
        /// BindReference or by an assignment.
        /// </summary>
        private AstCacheConnectionNode _connection;
        private int _connectionSetCount;
        private bool _treatDuplicateKeysAsError;
        private int _treatDuplicateKeysAsErrorSetCount;
        /// <summary>
        /// Column mappings may be of the base type or one of three subtypes, as listed in the
        /// attributes on the Columns property.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstCacheTransformNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            // Every new node gets an output path named "Output" that is parented to this node. It
            // is assigned through the property, so SetChild runs for it.
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstCacheConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // OnConnectionChanged is called after every assignment, including assigning null
                // and assigning the same connection again.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// A partial method with no implementation in another part of the class is removed by the
        /// compiler, along with every call to it, so the hook costs nothing unless it is
        /// implemented.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("TreatDuplicateKeysAsError", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TreatDuplicateKeysAsError
        {
            get { return _treatDuplicateKeysAsError; }
            set { SetValue(ref _treatDuplicateKeysAsError, value, "TreatDuplicateKeysAsError", ref _treatDuplicateKeysAsErrorSetCount); }
        }

        /// <summary>
        /// The four element names here are the same four that
        /// CreateAstDataflowColumnMappingNodeItem recognises, and each maps to the subtype given in
        /// SubtypeOverride.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCacheTransformNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "CacheTransform";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // The connection name is not resolved here. It is stored as an unbound reference
                // under the property name "Connection", which is the name BindReference checks for
                // later.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "TreatDuplicateKeysAsError")
            {
                // The flag is parsed as bool and set through its property setter.
                ParseAttributeValue<bool>(attribute, "TreatDuplicateKeysAsError", value => TreatDuplicateKeysAsError = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Each element inside "Columns" is turned into a node by the factory method below,
                // based on the element's name.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        private AstDataflowColumnMappingNode CreateAstDataflowColumnMappingNodeItem(string elementName)
        {
            // For example, a <FuzzyLookupColumnMapping> element produces an
            // AstFuzzyLookupColumnMappingNode, which is stored in Columns as its base type. Any
            // name outside the four returns null.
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
            // A lookup that finds nothing does not return false here; the call falls through to
            // the base class, just as it does for every other property name.
            if (propertyName == "Connection")
            {
                // The name is looked up as an AstCacheConnectionNode, and the result is assigned
                // through the setter so that OnConnectionChanged runs.
                AstCacheConnectionNode referenceValue = LookupReference<AstCacheConnectionNode>(symbolTable, value);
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
            // Clearing the connection goes through the setter, so OnConnectionChanged also runs.
            // The base ForceNull is then called for every property name, including "Connection".
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The reference is written under the attribute name "ConnectionName", the same name
            // ParseAttribute reads.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "TreatDuplicateKeysAsError", TreatDuplicateKeysAsError, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection comes first in the || so it always runs, whatever the base call
            // returned.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The column mappings are added, followed by the output path. The connection is not
            // added, because it is a reference and not a node defined by this one.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstDataflowColumnMappingNode item in _columns)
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
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Connection starts null and no constructor sets it, so any node whose connection was
            // never assigned or bound is reported as missing the required Connection.
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a node with the same XML property and element names. Its constructor still
            // builds a default "Output" path, which DuplicateInto then replaces with a copy of the
            // source's path.
            return new AstCacheTransformNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCacheTransformNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The child, the reference and the collection all receive the same duplicateMapping
            // that the base call filled, through DuplicateChild, DuplicateReference and
            // DuplicateCollection respectively.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.TreatDuplicateKeysAsError = TreatDuplicateKeysAsError;
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstCacheTransformNode)frameworkItem;
            // The value returned by MergeChild is assigned back through the setter, while the
            // connection is copied directly from the source without using unboundReferences.
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            Connection = node.Connection;
            TreatDuplicateKeysAsError = node.TreatDuplicateKeysAsError;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // EmitReferenceXml is given both names: the property name "Connection" and the XML
            // attribute name "ConnectionName".
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "TreatDuplicateKeysAsError", TreatDuplicateKeysAsError);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "Connection":
                    return Connection;
                case "TreatDuplicateKeysAsError":
                    return TreatDuplicateKeysAsError;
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
            // The connection is written as a reference and is governed by includeNullValues only;
            // the flag and the columns follow it in that order.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TreatDuplicateKeysAsError", TreatDuplicateKeysAsError, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstCacheTransformNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The owned output path is compared as a child and the connection as a reference, and
            // the chain stops at the first member that differs.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(TreatDuplicateKeysAsError, node.TreatDuplicateKeysAsError)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
