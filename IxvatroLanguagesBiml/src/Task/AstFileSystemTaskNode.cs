/*
 * Models a file-system task with an Operation value and two owned child resources, Source and
 * Destination, each of which may be any of eighteen resource subtypes. Parsing reads Operation
 * from an attribute and fills the children from child elements, given either inside a Source or
 * Destination wrapper or bare; CreateAstTaskResourceNodeItem is the factory that ParseSingleton
 * gets for building a resource node parented to this task. The children are owned rather than
 * referenced, so they are written as nested markup, listed by DefinedAstNodes, duplicated with
 * DuplicateChild and merged with MergeChild. Output, copy, merge and comparison overrides handle
 * the base first, then Operation, Source and Destination in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    public partial class AstFileSystemTaskNode : AstTaskNode
    {
        /// <summary>
        /// Until set this holds the enum's zero value, the same default(FileSystemTaskOperation)
        /// passed when emitting Biml and JSON.
        /// </summary>
        private FileSystemTaskOperation _operation;
        /// <summary>
        /// Counter handed by reference to SetValue with each write of Operation.
        /// </summary>
        private int _operationSetCount;
        /// <summary>
        /// An owned child, not a reference: the setter uses SetChild, and duplication, merging and
        /// equality use the child helpers.
        /// </summary>
        private AstTaskResourceNode _source;
        /// <summary>
        /// Counter handed by reference to SetChild with each write of Source.
        /// </summary>
        private int _sourceSetCount;
        /// <summary>
        /// Owned in the same way as Source and handled by the same helpers.
        /// </summary>
        private AstTaskResourceNode _destination;
        /// <summary>
        /// Counter handed by reference to SetChild with each write of Destination.
        /// </summary>
        private int _destinationSetCount;

        public AstFileSystemTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Operation is read and written as the attribute of the same name, typed as the enum.
        /// </summary>
        [AstXNameBinding("Operation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FileSystemTaskOperation Operation
        {
            get { return _operation; }
            set { SetValue(ref _operation, value, "Operation", ref _operationSetCount); }
        }

        /// <summary>
        /// Eighteen element names, each tied to one concrete subtype; this list, the identical one
        /// on Destination, the name tests in ParseChild and the switch in
        /// CreateAstTaskResourceNodeItem all have to be changed together.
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
        /// The same eighteen bindings as Source, so an element name alone does not tell which
        /// property a resource belongs to; ParseChild settles that by position and wrapper.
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
        public AstTaskResourceNode Destination
        {
            get { return _destination; }
            set { SetChild(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        /// <summary>
        /// Hides the base class's static of the same name, so the result depends on the static type
        /// used to reach it.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFileSystemTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // FileSystemTask is the markup element name, which differs from the class name.
            return "FileSystemTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Operation is parsed as FileSystemTaskOperation through ParseAttributeValue and
            // written through the setter; any other attribute goes to the base.
            if (attribute.Name == "Operation")
            {
                ParseAttributeValue<FileSystemTaskOperation>(attribute, "Operation", value => Operation = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// The tests run in order and the first match returns: the Destination wrapper, the Source
        /// wrapper, then a bare resource element, and last the base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Source and Destination share their element names, so each is also read from a wrapper
            // element named after the property, as the XML task reads its resources.
            if (IsElement(child, "Destination", context))
            {
                // Only the wrapper's first child element is parsed, and any further ones are
                // ignored; a wrapper with no child elements makes First throw
                // InvalidOperationException.
                Destination = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Source", context))
            {
                // Handled like the Destination wrapper: the first inner element becomes Source.
                Source = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // A bare resource element, without a wrapper, is parsed as Source; here the element
            // itself goes to ParseSingleton, not its first child as with the wrappers.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Destination = ParseSingleton<AstTaskResourceNode>(child, "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Anything none of the tests above claim, including names this class does not list, is
            // left to the base parser.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Turns an element name into a new resource node whose parent is this task; ParseSingleton
        /// is given it as the factory for both children. For example, "FileInput" yields an
        /// AstFileResourceNode, whose GetSchemaLocalName is also FileInput. A name not listed
        /// returns null rather than throwing.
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
                    return null;
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The enum's zero value is passed as the fourth argument alongside Operation, the same
            // value the field starts with.
            EmitAttribute(builder, "Operation", Operation, default(FileSystemTaskOperation));
        }

        /// <summary>
        /// Base children come first, then Source, then Destination. Each EmitChild call sits left
        /// of || so it runs even when hasChildren is already true; with the operands swapped,
        /// short-circuiting would skip the later children once anything had been written. The
        /// result is true if any step wrote a child.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Source) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, Destination) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Stops at the first non-null child, so the base is asked only when both Source and
            // Destination are null.
            return Source != null || Destination != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Extends the base list with whichever children are set, Source before Destination; a
            // null child is left out, so the list grows by zero, one or two entries.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Source != null)
            {
                list.Add(Source);
            }
            if (Destination != null)
            {
                list.Add(Destination);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the two XML mapping names; Operation and both children are filled in by
            // DuplicateInto.
            return new AstFileSystemTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Inherited state is copied before the type check, and a target of another type raises
            // ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFileSystemTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Operation is copied as a plain value, while each child goes through DuplicateChild
            // with the shared mapping instead of being assigned directly.
            result.Operation = Operation;
            result.Source = DuplicateChild(Source, duplicateMapping);
            result.Destination = DuplicateChild(Destination, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The cast throws InvalidCastException for another node type. Operation is overwritten
            // outright, while each child is passed with its current and incoming value to
            // MergeChild, whose result becomes the new child.
            var node = (AstFileSystemTaskNode)frameworkItem;
            Operation = node.Operation;
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
            Destination = MergeChild(Destination, node.Destination, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The requested propertyName is passed to each helper together with that helper's own
            // property name, so all three run whatever property was asked for.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Operation", Operation);
            EmitChildXml(propertyName, "Source", Source);
            EmitChildXml(propertyName, "Destination", Destination);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names not listed fall through to the base; Operation comes back boxed as the enum
            // because the return type is object.
            switch (propertyName)
            {
                case "Operation":
                    return Operation;
                case "Source":
                    return Source;
                case "Destination":
                    return Destination;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Entries are appended in the order base, Operation, Source, Destination, with
            // includeLeadingComma passed by reference through each call so the comma state carries
            // from one entry to the next. The children receive every flag, while Operation gets
            // only the value flags and the enum's default.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Operation", Operation, default(FileSystemTaskOperation));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Destination", Destination);
        }

        public override bool StructureEquals(object value)
        {
            // Null, another type or differing base parts give false at once.
            var node = value as AstFileSystemTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Operation uses object.Equals and each child uses ChildStructureEquals; && stops at
            // the first difference, so Destination is compared only when Operation and Source
            // already match.
            return Equals(Operation, node.Operation)
                && ChildStructureEquals(Source, node.Source)
                && ChildStructureEquals(Destination, node.Destination);
        }
    }
}
