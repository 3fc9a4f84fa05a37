/*
 * Models a flexible-file destination in a data flow: a reference to a connection of any type
 * derived from AstConnectionBaseNode, File and FolderPath strings, a FileFormat child node and a
 * collection of column mappings. ParseAttribute stores ConnectionName as an unbound reference that
 * BindReference later resolves through the symbol table. File and FolderPath are set directly, and
 * the FileFormat and Columns elements are parsed as children. Each output and copy path first
 * calls the base class and then handles these properties, treating the connection as a shared
 * reference and the file format as a node that this one holds as a child.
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
    public partial class AstFlexibleFileDestinationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Declared as the base connection type, so a lookup can bind any connection node derived
        /// from it; the field stays null until binding succeeds.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Each property has a companion set-count field, passed by reference to the base setter
        /// along with the new value.
        /// </summary>
        private int _connectionSetCount;
        private string _file;
        private int _fileSetCount;
        /// <summary>
        /// Set through SetChild rather than SetReference, and copied with DuplicateChild and
        /// MergeChild, unlike the connection, which is only referenced.
        /// </summary>
        private AstDataflowCloudComponentFileFormatNode _fileFormat;
        private int _fileFormatSetCount;
        private string _folderPath;
        private int _folderPathSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter, so parsing, duplication
        /// and merging all work on this same collection.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstFlexibleFileDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                // The partial hook follows every assignment, whether from binding, ForceNull,
                // merge or duplication; it compiles away when no part of the class implements it.
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("File", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string File
        {
            get { return _file; }
            set { SetValue(ref _file, value, "File", ref _fileSetCount); }
        }

        [AstXNameBinding("FileFormat", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowCloudComponentFileFormatNode FileFormat
        {
            get { return _fileFormat; }
            set { SetChild(ref _fileFormat, value, "FileFormat", ref _fileFormatSetCount); }
        }

        [AstXNameBinding("FolderPath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FolderPath
        {
            get { return _folderPath; }
            set { SetValue(ref _folderPath, value, "FolderPath", ref _folderPathSetCount); }
        }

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
            get { return "AstFlexibleFileDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FlexibleFileDestination";
        }

        /// <summary>
        /// Names are compared as XName values with no namespace; unrecognized attributes go to the
        /// base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // Only the attribute is recorded at this stage; the name is resolved to a
                // connection node later, in BindReference.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "File")
            {
                // The lambda routes the parsed string through the File setter, so the set-count
                // bookkeeping is the same as for a direct assignment.
                ParseAttributeValue<string>(attribute, "File", value => File = value);
                return;
            }

            if (attribute.Name == "FolderPath")
            {
                ParseAttributeValue<string>(attribute, "FolderPath", value => FolderPath = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "FileFormat", context))
            {
                // The factory ignores the element name and always creates an
                // AstDataflowCloudComponentFileFormatNode parented to this node; the parsed result
                // replaces any earlier FileFormat.
                FileFormat = ParseSingleton<AstDataflowCloudComponentFileFormatNode>(child, "FileFormat", context, elementName => new AstDataflowCloudComponentFileFormatNode(this));
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                // Each child of the Columns element is built by
                // CreateAstDataflowColumnMappingNodeItem and added to the existing collection.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Chooses the column mapping subtype from the child element's name, for example
        /// FuzzyLookupColumnMapping gives an AstFuzzyLookupColumnMappingNode. Any other name yields
        /// null, and ParseCollection decides how that is handled.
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

        /// <summary>
        /// Resolves only Connection. A match of any AstConnectionBaseNode type is assigned and
        /// returns true; a null lookup or another property name falls through to the base binder.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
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
            // Connection is cleared, and the base method still runs for every name afterwards.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first; File and FolderPath use null as the default
            // passed to EmitAttribute.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "File", File, null);
            EmitAttribute(builder, "FolderPath", FolderPath, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each Emit call sits on the left of || so it runs regardless of earlier results;
            // FileFormat is written before the Columns element.
            hasChildren = EmitChild(builder, indentCount, FileFormat) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Reports child content when a FileFormat exists or Columns holds an item, and only
            // asks the base when neither is true.
            return FileFormat != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The file format, if present, is appended after the base entries, followed by every
            // column mapping.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (FileFormat != null)
            {
                list.Add(FileFormat);
            }
            if (_columns != null)
            {
                foreach (AstDataflowColumnMappingNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type carrying the XML mapping names; the property
            // values are copied later by DuplicateInto.
            return new AstFlexibleFileDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The target must be an AstFlexibleFileDestinationNode; any other type raises
            // ArgumentException.
            var result = targetItem as AstFlexibleFileDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The connection goes through DuplicateReference, while FileFormat goes through
            // DuplicateChild, so the copy gets its own file format node; the strings are assigned
            // directly.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.File = File;
            result.FileFormat = DuplicateChild(FileFormat, duplicateMapping);
            result.FolderPath = FolderPath;
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a node of another type throws InvalidCastException.
            var node = (AstFlexibleFileDestinationNode)frameworkItem;
            // The connection and strings are taken from the other node as they are, so null values
            // there overwrite values set here.
            Connection = node.Connection;
            File = node.File;
            // MergeChild receives both file formats, and its result becomes the new FileFormat.
            FileFormat = MergeChild(FileFormat, node.FileFormat, unboundReferences, mergeBoundXObjects);
            FolderPath = node.FolderPath;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The base sees the property name first, then each helper receives it together with
            // its own name; FileFormat is handled as a child after the attributes.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "File", File);
            EmitAttributeXml(propertyName, "FolderPath", FolderPath);
            EmitChildXml(propertyName, "FileFormat", FileFormat);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matches exact, case-sensitive names and passes anything else to the base.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "File":
                    return File;
                case "FileFormat":
                    return FileFormat;
                case "FolderPath":
                    return FolderPath;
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
            // includeLeadingComma is shared by reference across the base call and every Append
            // helper, so the comma state carries from one property to the next.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "File", File, null);
            // FileFormat is appended as a nested child with the same JSON options as Columns, not
            // as a reference.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FileFormat", FileFormat);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FolderPath", FolderPath, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for another type or a failed base comparison. Otherwise it compares
            // connection, File, FileFormat, FolderPath and Columns in that order, stopping at the
            // first mismatch.
            var node = value as AstFlexibleFileDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(File, node.File)
                && ChildStructureEquals(FileFormat, node.FileFormat)
                && Equals(FolderPath, node.FolderPath)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
