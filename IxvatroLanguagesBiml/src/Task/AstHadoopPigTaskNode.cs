/*
 * Models a Pig task node in the Biml tree, with a connection reference, an integer timeout and one
 * resource child held as Source. Attributes are parsed first, and the connection is only recorded
 * by name. Child elements pass through a name-to-type factory into Source, and BindReference later
 * turns the recorded name into a connection node using a symbol table. Output to Biml, XML and
 * JSON, duplication via DuplicateHusk followed by DuplicateInto, merging, validation and
 * structural equality each cover exactly these three properties. Any new property needs the same
 * treatment in all of them.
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
    public partial class AstHadoopPigTaskNode : AstTaskNode
    {
        /// <summary>
        /// Holds a connection that is defined elsewhere. It is set by binding, by the setter or by
        /// merge, and never directly by the parser.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Each set-count field is passed by ref to the matching base Set helper. This class does
        /// not read them.
        /// </summary>
        private int _connectionSetCount;
        private int _timeoutInMinutes;
        private int _timeoutInMinutesSetCount;
        /// <summary>
        /// The single resource child. Which of the 18 element names was parsed decides its concrete
        /// type.
        /// </summary>
        private AstTaskResourceNode _source;
        private int _sourceSetCount;

        public AstHadoopPigTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Marked as a reference, so the attribute value names a connection instead of defining
        /// one. DefinedAstNodes therefore leaves it out.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // The base bookkeeping completes before the partial hook runs, so the hook reads
                // the new value.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Partial hook with no body in this part. Without an implementation, the compiler drops
        /// the call above.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("TimeoutInMinutes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TimeoutInMinutes
        {
            get { return _timeoutInMinutes; }
            // No range check is made, so zero and negative values are stored as they are.
            set { SetValue(ref _timeoutInMinutes, value, "TimeoutInMinutes", ref _timeoutInMinutesSetCount); }
        }

        /// <summary>
        /// One binding for each accepted child element, naming the concrete type for that element.
        /// It must list the same names as ParseChild and the factory.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode Source
        {
            get { return _source; }
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        /// <summary>
        /// Declared with `new`, so code holding the base type reaches the base static instead.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstHadoopPigTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name used in the XML. It is not the same as the friendly type name.
            return "HadoopPigTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // The name is stored for later resolution, and Connection remains null until
                // BindReference succeeds.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "TimeoutInMinutes")
            {
                // The parsed int goes through the setter, so set tracking behaves as it does for a
                // value assigned in code.
                ParseAttributeValue<int>(attribute, "TimeoutInMinutes", value => TimeoutInMinutes = value);
                return;
            }

            // Attributes this class does not handle, such as the shared task attributes, are
            // passed to the base class.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The 18 accepted names all feed one property, so a second resource element replaces
            // the first. Adding a name here also requires a case in the factory, which otherwise
            // returns null.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // The factory delegate lets the matched element name choose which node type to
                // create.
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Creates an empty resource node, parented to this task, for the given element name. The
        /// names "DirectInput", "FileInput" and "VariableInput" map to AstDirectResourceNode,
        /// AstFileResourceNode and AstVariableResourceNode.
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
                    // Returns null for unknown names. Since ParseChild filters names first,
                    // reaching this case means the two lists no longer match.
                    return null;
            }
        }

        /// <summary>
        /// Resolves references recorded during parsing. It returns true only when the Connection
        /// property was bound here.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                // A name that is not found is not reported here. The call drops through to the
                // base implementation instead.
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
                // The base class is still called after this, so it can also clear any property of
                // the same name.
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base attributes come first, which keeps attribute order in the generated Biml.
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            // The helper receives 0, the value of default(int), as the default to compare
            // TimeoutInMinutes with.
            EmitAttribute(builder, "TimeoutInMinutes", TimeoutInMinutes, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Operand order matters here: putting EmitChild before `||` guarantees that Source is
            // written. With the operands reversed, a true result from the base class would skip
            // it.
            hasChildren = EmitChild(builder, indentCount, Source) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Checks Source first and asks the base class only when Source is null.
            return Source != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Lists the nodes this task defines. Source counts as one of them. Connection does not,
        /// because it only points to a node defined elsewhere.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Source != null)
            {
                list.Add(Source);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Source == null)
            {
                // Source is the only property required here. No check is made on Connection or
                // TimeoutInMinutes.
                ReportRequired(validationReporter, "Source");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Returns a shell holding only the XML mapping names. DuplicateInto fills in its
            // content afterwards, once the caller has mapped the shell.
            return new AstHadoopPigTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first, before the target's type is checked.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstHadoopPigTaskNode;
            if (result == null)
            {
                // Raised when the target is not a Pig task node. By then the base class has
                // already copied its part.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through the duplicate mapping, the timeout is copied as a value,
            // and Source is duplicated into a new child.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.TimeoutInMinutes = TimeoutInMinutes;
            result.Source = DuplicateChild(Source, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A cast instead of `as`, so a node of the wrong type throws InvalidCastException.
            var node = (AstHadoopPigTaskNode)frameworkItem;
            // The incoming Connection and timeout replace the current values unconditionally,
            // including null or 0. Source alone is combined through MergeChild.
            Connection = node.Connection;
            TimeoutInMinutes = node.TimeoutInMinutes;
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each of the three helpers decides from propertyName whether the request concerns its
            // own property.
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "TimeoutInMinutes", TimeoutInMinutes);
            EmitChildXml(propertyName, "Source", Source);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "TimeoutInMinutes":
                    // Returned as a boxed int. Any other name is resolved by the base class.
                    return TimeoutInMinutes;
                case "Source":
                    return Source;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The ref comma flag carries from the base fields through the three appends, so
            // separators come out right. Only the base call receives overrideProperties.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TimeoutInMinutes", TimeoutInMinutes, default(int));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or a value of another type compares as unequal.
            var node = value as AstHadoopPigTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The checks stop at the first mismatch: connection by reference structure, then
            // timeout by value equality of the boxed ints, then Source by structure.
            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(TimeoutInMinutes, node.TimeoutInMinutes)
                && ChildStructureEquals(Source, node.Source);
        }
    }
}
