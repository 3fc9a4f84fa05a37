/*
 * Models an Execute SQL task node holding a connection reference, a single SQL command source and
 * a list of parameters. The command can be any of eighteen resource node types, chosen by its XML
 * element name. The binding attributes on SqlCommand, the name test in ParseChild and the switch
 * in CreateAstTaskResourceNodeItem list the same eighteen names, so a new source type needs all
 * three. The connection is parsed as an unbound name and resolved in BindReference. The command
 * and parameters are owned children handled by DefinedAstNodes, duplication, merging and the Biml
 * and JSON writers.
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
    public partial class AstExecuteSqlTaskNode : AstTaskNode
    {
        /// <summary>
        /// Connection is a reference filled by BindReference, not parsed as a node; Validate
        /// reports it while it is still null.
        /// </summary>
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        /// <summary>
        /// The one command source, set through SetChild unlike the connection; the DirectInput
        /// property reads it and replaces it with an AstDirectResourceNode or null.
        /// </summary>
        private AstTaskResourceNode _sqlCommand;
        private int _sqlCommandSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter, so the collection object
        /// stays the same for the node's lifetime and duplication and merging work into it in
        /// place.
        /// </summary>
        private VulcanCollection<AstExecuteSqlParameterNode> _parameters;

        public AstExecuteSqlTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _parameters = CreateCollection<AstExecuteSqlParameterNode>("Parameters");
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        /// <summary>
        /// Each binding pairs one XML element name with the concrete resource type used when that
        /// element appears; some names differ from the type, for example FileInput maps to
        /// AstFileResourceNode and VariableInput to AstVariableResourceNode.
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
        public AstTaskResourceNode SqlCommand
        {
            get { return _sqlCommand; }
            set { SetChild(ref _sqlCommand, value, "SqlCommand", ref _sqlCommandSetCount); }
        }

        /// <summary>
        /// Parameter elements are read from inside a Parameters wrapper element, as ParseChild
        /// shows, not as direct children of the task.
        /// </summary>
        [AstXNameBinding("Parameter", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstExecuteSqlParameterNode> Parameters
        {
            get { return _parameters; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstExecuteSqlTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ExecuteSQL";
        }

        /// <summary>
        /// Only ConnectionName is handled locally, queued as an unbound reference under
        /// "Connection" for BindReference; every other attribute goes to the base class.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any of the eighteen command element names routes to the same single SqlCommand slot;
            // the element name then decides the node type inside CreateAstTaskResourceNodeItem.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // ParseSingleton gets the factory method as a delegate, and its result is assigned
                // through the property so SetChild runs.
                SqlCommand = ParseSingleton<AstTaskResourceNode>(child, "SqlCommand", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Parameters", context))
            {
                // The factory builds a parameter only for elements named Parameter and returns
                // null for any other name inside the wrapper.
                ParseCollection<AstExecuteSqlParameterNode>(child, Parameters, context, elementName => elementName == "Parameter" ? new AstExecuteSqlParameterNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new resource node whose parent is this task; for example
        /// "DirectInput" yields an AstDirectResourceNode, and an unlisted name yields null.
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

        /// <summary>
        /// A name that resolves to an AstConnectionBaseNode is assigned and reported as bound by
        /// returning true; a failed lookup falls through to the base class, as does any other
        /// property name.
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

        /// <summary>
        /// Nulls Connection for that property name only; the base call that follows always runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
        }

        /// <summary>
        /// Each emit call sits on the left of || so it always runs; written the other way round, a
        /// true from base would short-circuit and skip writing SqlCommand and Parameters. The
        /// result is true when base or either emit reports output.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, SqlCommand) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Parameters", Parameters) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// True when a command is set or at least one parameter exists, checked before asking the
        /// base class; with no command and an empty collection the answer comes from base.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return SqlCommand != null || Parameters.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds this node's owned children to the base list: the command first if set, then each
        /// parameter in collection order; Connection is not added.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (SqlCommand != null)
            {
                list.Add(SqlCommand);
            }
            if (_parameters != null)
            {
                foreach (AstExecuteSqlParameterNode item in _parameters)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Runs base validation, then reports Connection and SqlCommand separately when null, so a
        /// node missing both gets two reports; an empty Parameters collection is not reported.
        /// Setting DirectInput to null clears SqlCommand and leads to the second report.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
            if (SqlCommand == null)
            {
                ReportRequired(validationReporter, "SqlCommand");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // An empty node of this type under the new parent, carrying only the XmlMapping names;
            // its constructor gives it a fresh empty Parameters collection for DuplicateInto to
            // fill.
            return new AstExecuteSqlTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base copy first, then a type check that throws ArgumentException for a target of
            // another type.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstExecuteSqlTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The three members are copied by kind: the connection reference through
            // DuplicateReference, the owned command through DuplicateChild, and the parameters
            // into the target's existing collection through DuplicateCollection, each with the
            // same mapping.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.SqlCommand = DuplicateChild(SqlCommand, duplicateMapping);
            DuplicateCollection(Parameters, result.Parameters, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A frameworkItem of another type throws InvalidCastException at this cast.
            var node = (AstExecuteSqlTaskNode)frameworkItem;
            // The connection is taken over as it is. The command goes through MergeChild with both
            // the current and the incoming command, and its result is assigned back. Parameters
            // merge into this node's own collection.
            Connection = node.Connection;
            SqlCommand = MergeChild(SqlCommand, node.SqlCommand, unboundReferences, mergeBoundXObjects);
            MergeCollection(Parameters, node.Parameters, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Connection is emitted under its XML attribute name ConnectionName and the command as
            // a child.
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitChildXml(propertyName, "SqlCommand", SqlCommand);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Parameters returns the same collection object the node holds, so changes made
            // through the returned value affect this node.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "SqlCommand":
                    return SqlCommand;
                case "Parameters":
                    return Parameters;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma threads by ref through the base and each append; the command is
            // written as a nested child and Parameters as a collection, with
            // includeEmptyCollections passed to the collection append.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "SqlCommand", SqlCommand);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Parameters", Parameters);
        }

        public override bool StructureEquals(object value)
        {
            // Fails fast on null, another type or a differing base. It then compares the
            // connection by reference structure, the command as a child and the parameters as a
            // collection, stopping at the first mismatch.
            var node = value as AstExecuteSqlTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ReferenceStructureEquals(Connection, node.Connection)
                && ChildStructureEquals(SqlCommand, node.SqlCommand)
                && CollectionStructureEquals(Parameters, node.Parameters);
        }
    }
}
