/*
 * Models an XML source component in the Biml tree. It holds the resource that supplies the XML
 * data, an optional schema resource that Biml wraps in its own element, an integer mapping setting
 * and a collection of output paths. Parsing routes each XML attribute and child element into these
 * properties, and the Biml, XML and JSON writers read them back out in a fixed order: data source,
 * then schema, then output paths. Copying takes two steps: DuplicateHusk makes an empty node of
 * the same type and DuplicateInto fills it in. MergeFrom overwrites this node's values from
 * another node. The schema resource held here is what LoadXmlSchemaDefinitions reads when it is a
 * file resource.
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
    public partial class AstXmlSourceNode : AstSourceTransformationNode
    {
        /// <summary>
        /// Backing field for the XML data resource. Because the field has the base resource type,
        /// any of the eighteen subtypes bound on XmlDataSource can be stored here, and it stays
        /// null until parsing or a caller sets it.
        /// </summary>
        private AstTaskResourceNode _xmlDataSource;
        /// <summary>
        /// Each SetCount field is passed by reference, together with its backing field, to SetChild
        /// or SetValue in the matching setter. Nothing else in this class reads it.
        /// </summary>
        private int _xmlDataSourceSetCount;
        /// <summary>
        /// Has no initializer, so it starts at default(XmlSourceIntegerMapping). That same value is
        /// passed as the default to EmitAttribute and AppendJsonValue, so all three have to agree.
        /// </summary>
        private XmlSourceIntegerMapping _xmlIntegerMapping;
        private int _xmlIntegerMappingSetCount;
        /// <summary>
        /// LoadXmlSchemaDefinitions reads a schema only when this holds an AstFileResourceNode,
        /// which the factory creates for a FileInput element inside the XmlSchemaDefinition
        /// wrapper.
        /// </summary>
        private AstTaskResourceNode _xmlSchemaDefinition;
        private int _xmlSchemaDefinitionSetCount;
        /// <summary>
        /// Assigned once in the constructor and never replaced, since OutputPaths has only a
        /// getter. Parsing, duplication and merging all add into this same collection.
        /// </summary>
        private VulcanCollection<AstDataflowOutputPathNode> _outputPaths;

        public AstXmlSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Named OutputPaths, the same name ParseChild matches and GetBimlChildFragment writes
            // as the wrapping element.
            _outputPaths = CreateCollection<AstDataflowOutputPathNode>("OutputPaths");
        }

        /// <summary>
        /// These bindings map each resource element name to the subtype it produces. The same
        /// eighteen names appear in the name test in ParseChild and in the switch in
        /// CreateAstTaskResourceNodeItem, so adding a resource type means changing all three. Three
        /// names differ from their types: DirectInput, FileInput and VariableInput give
        /// AstDirectResourceNode, AstFileResourceNode and AstVariableResourceNode.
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
        public AstTaskResourceNode XmlDataSource
        {
            get { return _xmlDataSource; }
            set { SetChild(ref _xmlDataSource, value, "XmlDataSource", ref _xmlDataSourceSetCount); }
        }

        [AstXNameBinding("XmlIntegerMapping", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlSourceIntegerMapping XmlIntegerMapping
        {
            get { return _xmlIntegerMapping; }
            set { SetValue(ref _xmlIntegerMapping, value, "XmlIntegerMapping", ref _xmlIntegerMappingSetCount); }
        }

        /// <summary>
        /// Bound with no subtype override because in Biml the schema resource sits inside an
        /// XmlSchemaDefinition wrapper element instead of appearing as a bare resource element.
        /// </summary>
        [AstXNameBinding("XmlSchemaDefinition", PropertyRole.Definition, SchemaType.Child, false)]
        public AstTaskResourceNode XmlSchemaDefinition
        {
            get { return _xmlSchemaDefinition; }
            set { SetChild(ref _xmlSchemaDefinition, value, "XmlSchemaDefinition", ref _xmlSchemaDefinitionSetCount); }
        }

        /// <summary>
        /// The component's outputs, one per table of the schema definition, named after the table
        /// (an error output after the table plus "Error").
        /// </summary>
        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowOutputPathNode> OutputPaths
        {
            get { return _outputPaths; }
        }

        /// <summary>
        /// Declared new to hide the base class's static member. Statics cannot be overridden, so
        /// the string returned depends on the type named in the call.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstXmlSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "XmlSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only XmlIntegerMapping is handled here; every other attribute falls through to the
            // base parser.
            if (attribute.Name == "XmlIntegerMapping")
            {
                // ParseAttributeValue is given XmlSourceIntegerMapping as the target type and
                // assigns through the setter lambda, so the value passes through SetValue like any
                // other assignment.
                ParseAttributeValue<XmlSourceIntegerMapping>(attribute, "XmlIntegerMapping", value => XmlIntegerMapping = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // A bare resource element directly under this node is always taken as the data source.
            // ParseSingleton builds it with the factory, which picks the subtype from the element
            // name, and a second such element replaces the first.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                XmlDataSource = ParseSingleton<AstTaskResourceNode>(child, "XmlDataSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // The schema takes the same resource elements as the data source, so it is wrapped in
            // an XmlSchemaDefinition element.
            if (IsElement(child, "XmlSchemaDefinition", context))
            {
                // Every element inside the wrapper is parsed and assigned in turn. With two
                // resources the last one is kept, and an empty wrapper leaves the schema as it
                // was.
                foreach (XElement resource in child.Elements())
                {
                    // Uses the same factory as the data source, so the schema accepts the same
                    // eighteen resource types. Only an AstFileResourceNode, such as FileInput
                    // yields, gives LoadXmlSchemaDefinitions a file path to read.
                    XmlSchemaDefinition = ParseSingleton<AstTaskResourceNode>(resource, "XmlSchemaDefinition", context, CreateAstTaskResourceNodeItem);
                }

                return;
            }

            if (IsElement(child, "OutputPaths", context))
            {
                // Inside OutputPaths only elements named OutputPath get a new node, parented to
                // this node; for any other name the factory returns null.
                ParseCollection<AstDataflowOutputPathNode>(child, OutputPaths, context, elementName => elementName == "OutputPath" ? new AstDataflowOutputPathNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Turns an element name into a new, empty resource node parented to this node, so the
        /// caller can fill it from the element. Names outside the eighteen return null.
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
            // The third argument is the default value to compare against. It equals the field's
            // starting value, since the field has no initializer.
            EmitAttribute(builder, "XmlIntegerMapping", XmlIntegerMapping, default(XmlSourceIntegerMapping));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Each step puts the call before hasChildren in the OR, so the call always runs and
            // writes its output. With the operands reversed, once hasChildren was true the short
            // circuit would skip every later child.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, XmlDataSource) || hasChildren;
            // The schema is written inside an XmlSchemaDefinition wrapper, with the resource one
            // indent deeper, which is the shape ParseChild reads back. The wrapper alone means
            // children exist, so EmitChild's result is not needed.
            if (XmlSchemaDefinition != null)
            {
                builder.AppendLine(indentCount, "<XmlSchemaDefinition>");
                EmitChild(builder, indentCount + 1, XmlSchemaDefinition);
                builder.AppendLine(indentCount, "</XmlSchemaDefinition>");
                hasChildren = true;
            }

            hasChildren = EmitCollection(builder, indentCount, "OutputPaths", OutputPaths) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Tests the same three properties that GetBimlChildFragment writes, plus the base's
            // own; keep the two in step when adding a child.
            return XmlDataSource != null || XmlSchemaDefinition != null || OutputPaths.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base's list and appends the data source, the schema and each output
            // path in that order, leaving out nulls.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (XmlDataSource != null)
            {
                list.Add(XmlDataSource);
            }
            if (XmlSchemaDefinition != null)
            {
                list.Add(XmlSchemaDefinition);
            }
            // The constructor body assigns _outputPaths only after the base constructor returns,
            // so a call made during base construction would see null here.
            if (_outputPaths != null)
            {
                foreach (AstDataflowOutputPathNode item in _outputPaths)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of the same type under the given parent, copying only the XML
            // mapping's property and element names. DuplicateInto copies the remaining properties.
            return new AstXmlSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copies its properties first. Only then is the target's type checked, so an
            // ArgumentException comes after the base has already written to the target.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstXmlSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Child nodes are copied through DuplicateChild with the shared mapping, while the
            // enum value is copied as it is.
            result.XmlDataSource = DuplicateChild(XmlDataSource, duplicateMapping);
            result.XmlIntegerMapping = XmlIntegerMapping;
            result.XmlSchemaDefinition = DuplicateChild(XmlSchemaDefinition, duplicateMapping);
            // Output paths are duplicated into the target's own collection, which its constructor
            // created.
            DuplicateCollection(OutputPaths, result.OutputPaths, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a node of another type throws InvalidCastException here, not the
            // ArgumentException of DuplicateInto. By then the base merge has already run.
            var node = (AstXmlSourceNode)frameworkItem;
            XmlDataSource = MergeChild(XmlDataSource, node.XmlDataSource, unboundReferences, mergeBoundXObjects);
            // The enum is simply overwritten with the other node's value, while the two children
            // go through MergeChild and the output paths through MergeCollection.
            XmlIntegerMapping = node.XmlIntegerMapping;
            XmlSchemaDefinition = MergeChild(XmlSchemaDefinition, node.XmlSchemaDefinition, unboundReferences, mergeBoundXObjects);
            MergeCollection(OutputPaths, node.OutputPaths, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "XmlIntegerMapping", XmlIntegerMapping);
            EmitChildXml(propertyName, "XmlDataSource", XmlDataSource);
            // The schema uses the wrapped form so the emitted XML keeps the XmlSchemaDefinition
            // wrapper, as GetBimlChildFragment does.
            EmitWrappedChildXml(propertyName, "XmlSchemaDefinition", XmlSchemaDefinition);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Answers for this class's three single-valued properties by name. Any other name,
            // OutputPaths included, is passed to the base.
            switch (propertyName)
            {
                case "XmlDataSource":
                    return XmlDataSource;
                case "XmlIntegerMapping":
                    return XmlIntegerMapping;
                case "XmlSchemaDefinition":
                    return XmlSchemaDefinition;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "XmlDataSource", XmlDataSource);
            // The default given here matches the field's starting value, as in
            // GetBimlAttributeFragment.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "XmlIntegerMapping", XmlIntegerMapping, default(XmlSourceIntegerMapping));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "XmlSchemaDefinition", XmlSchemaDefinition);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstXmlSourceNode;
            // The type test comes first, so null or another type returns false before the base
            // comparison runs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Both children are compared structurally and the enum by Equals; all three must
            // match.
            return ChildStructureEquals(XmlDataSource, node.XmlDataSource)
                && Equals(XmlIntegerMapping, node.XmlIntegerMapping)
                && ChildStructureEquals(XmlSchemaDefinition, node.XmlSchemaDefinition);
        }
    }
}
