/*
 * Represents a RawFileSource markup element as a tree node. The node holds a default output path,
 * a reference to a raw file format, one Source child and a Columns collection. Parsing runs in two
 * phases: ParseAttribute records RawFileFormatName as an unbound reference, and BindReference
 * later resolves it against a symbol table. Meanwhile ParseChild builds Source and Columns through
 * the two factory methods. Biml, XML and JSON output, duplication, merging, node enumeration and
 * structural comparison each handle the base class first and then these members, so a new member
 * has to be added to each of those methods.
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
    public partial class AstRawFileSourceNode : AstSourceTransformationNode
    {
        /// <summary>
        /// Created in the constructor with the name "Output", so a new node has an output path
        /// before any markup is parsed.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        /// <summary>
        /// Passed by reference to SetChild together with _outputPath; each other SetCount field is
        /// paired the same way with its own field, and nothing else in this class reads them.
        /// </summary>
        private int _outputPathSetCount;
        private AstRawFileFormatNode _rawFileFormat;
        private int _rawFileFormatSetCount;
        /// <summary>
        /// Holds whichever of the eighteen resource node types the parsed child element selected,
        /// typed as their common base AstTaskResourceNode.
        /// </summary>
        private AstTaskResourceNode _source;
        private int _sourceSetCount;
        /// <summary>
        /// Assigned only in the constructor and exposed without a setter, so callers change its
        /// contents rather than replace it; DefinedAstNodes still checks it for null.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstRawFileSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created before OutputPath is assigned; the name "Columns" is the same as the wrapper
            // element checked in ParseChild and the name passed to EmitCollection and
            // AppendJsonCollection.
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("RawFileFormatName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstRawFileFormatNode RawFileFormat
        {
            get { return _rawFileFormat; }
            set
            {
                // The change hook runs after SetReference on every assignment, including null from
                // ForceNull and the values set by BindReference, DuplicateInto and MergeFrom; if
                // no other part of the partial class implements it, the language removes the call.
                SetReference(ref _rawFileFormat, value, "RawFileFormat", ref _rawFileFormatSetCount);
                OnRawFileFormatChanged();
            }
        }

        partial void OnRawFileFormatChanged();

        /// <summary>
        /// Each binding pairs a child element name with the concrete node type it yields. The same
        /// eighteen names appear in ParseChild's condition and in CreateAstTaskResourceNodeItem's
        /// switch, and all three lists must stay in step. A name accepted by ParseChild but missing
        /// from the switch reaches its default branch and yields null.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode Source
        {
            get { return _source; }
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        /// <summary>
        /// Element names accepted inside the Columns wrapper;
        /// CreateAstDataflowColumnMappingNodeItem must list the same four names.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Static members are not virtual, so this value is only seen when accessed through
        /// AstRawFileSourceNode by name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstRawFileSourceNode"; }
        }

        /// <summary>
        /// Element name the node is recognised and written under, which differs from
        /// FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "RawFileSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The format name is only recorded here under the property name "RawFileFormat", not
            // looked up; BindReference later receives that same string and resolves it, so the two
            // must match.
            if (attribute.Name == "RawFileFormatName")
            {
                AddUnboundReference("RawFileFormat", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // These are the same names as the bindings on Source; a match hands the element to
            // ParseSingleton with CreateAstTaskResourceNodeItem as the factory, and the return
            // keeps it from reaching base.ParseChild.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Columns arrive wrapped in one Columns element; its children are built by
            // CreateAstDataflowColumnMappingNodeItem and parsed into the existing collection.
            if (IsElement(child, "Columns", context))
            {
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            // Any other element name is left to the base class.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new resource node parented to this node. Element and class
        /// names differ for several cases; for example "FileInput" yields an AstFileResourceNode
        /// and "DirectInput" an AstDirectResourceNode.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TableResource":
                    return new AstTableResourceNode(this);
                case "DirectInput":
                    return new AstDirectResourceNode(this);
                case "EnvironmentVariableResource":
                    return new AstEnvironmentVariableResourceNode(this);
                case "ExternalFileResource":
                    return new AstExternalFileResourceNode(this);
                case "FileNameFromVariableResource":
                    return new AstFileNameFromVariableResourceNode(this);
                case "FileInput":
                    return new AstFileResourceNode(this);
                case "FlatFileResource":
                    return new AstFlatFileResourceNode(this);
                case "HadoopScriptResource":
                    return new AstHadoopScriptResourceNode(this);
                case "IndirectFileResource":
                    return new AstIndirectFileResourceNode(this);
                case "IndirectSqlServerResource":
                    return new AstIndirectSqlServerResourceNode(this);
                case "MaintenanceCleanupFolderTaskResource":
                    return new AstMaintenanceCleanupFolderTaskResourceNode(this);
                case "PackageResource":
                    return new AstPackageResourceNode(this);
                case "PersistFileResource":
                    return new AstPersistFileResourceNode(this);
                case "StringVariableResource":
                    return new AstStringVariableResourceNode(this);
                case "TableFromVariableResource":
                    return new AstTableFromVariableResourceNode(this);
                case "UnmanagedTableResource":
                    return new AstUnmanagedTableResourceNode(this);
                case "VariableInput":
                    return new AstVariableResourceNode(this);
                case "VariablesResource":
                    return new AstVariablesResourceNode(this);
                default:
                    // Unlisted names yield null rather than an exception; ParseChild only calls
                    // this factory for listed names.
                    return null;
            }
        }

        /// <summary>
        /// Same factory pattern for column mappings: "Column" produces the base
        /// AstDataflowColumnMappingNode, and the other three names produce types assignable to it.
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
            // Handles only the reference recorded by ParseAttribute. If the lookup finds nothing,
            // control falls through to base.BindReference with the same arguments, so the base
            // class decides the result for an unresolved name.
            if (propertyName == "RawFileFormat")
            {
                AstRawFileFormatNode referenceValue = LookupReference<AstRawFileFormatNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigning through the property rather than the field runs SetReference and
                    // the change hook.
                    RawFileFormat = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears the format reference but still calls the base afterwards, so base handling
            // for the same property name also runs.
            if (propertyName == "RawFileFormat")
            {
                RawFileFormat = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so RawFileFormatName follows them in the element.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "RawFileFormatName", RawFileFormat);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits left of the || so it always runs; with the operands swapped,
            // short-circuiting would skip writing Source whenever the base had already produced
            // children. Children are written base first, then Source, then the Columns wrapper.
            hasChildren = EmitChild(builder, indentCount, Source) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True when Source is set or at least one column exists; a node with no Source and
            // zero columns returns whatever the base returns.
            return Source != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends to the base list, in this order, the Source node, each column mapping in
            // collection order, and the output path; RawFileFormat is a reference, not a
            // definition, and is not added.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Source != null)
            {
                list.Add(Source);
            }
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
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a node under the new parent and copies only the two XmlMapping names;
            // DuplicateInto then assigns the output path, format and Source and fills the empty
            // Columns.
            return new AstRawFileSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstRawFileSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Children go through DuplicateChild and the format through DuplicateReference, both
            // given the shared duplicateMapping; Columns are copied into the target's existing
            // collection.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.RawFileFormat = DuplicateReference(RawFileFormat, duplicateMapping);
            result.Source = DuplicateChild(Source, duplicateMapping);
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException, after the base
            // merge has already run.
            var node = (AstRawFileSourceNode)frameworkItem;
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            // The reference is taken over from the other node unchanged, while OutputPath, Source
            // and Columns go through the merge helpers.
            RawFileFormat = node.RawFileFormat;
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each helper gets the requested property name alongside the one it handles;
            // OutputPath and Columns are not passed to any helper here.
            EmitReferenceXml(propertyName, "RawFileFormat", "RawFileFormatName", RawFileFormat);
            EmitChildXml(propertyName, "Source", Source);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Properties are looked up by the same string names used in the bindings; an unknown
            // name goes to the base class.
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "RawFileFormat":
                    return RawFileFormat;
                case "Source":
                    return Source;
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
            // includeLeadingComma is passed by reference through each append, so the comma state
            // carries from the base output to RawFileFormat, then Source, then Columns; OutputPath
            // is not written here.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "RawFileFormat", RawFileFormat);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstRawFileSourceNode;
            // The type test comes first, so null or another type returns false without calling the
            // base comparison.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Members are compared in the same order as in DuplicateInto, stopping at the first
            // mismatch; the format is compared as a reference and the others as children or a
            // collection.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ReferenceStructureEquals(RawFileFormat, node.RawFileFormat)
                && ChildStructureEquals(Source, node.Source)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
