/*
 * Models a database element in the Biml tree: an optional reference to a database connection plus
 * three owned child collections of file groups, partition functions and partition schemes. XML is
 * read through ParseAttribute and ParseChild. At parse time the connection attribute is only
 * recorded by name. It is resolved later, when BindReference receives the "Connection" property
 * name and finds a match in the symbol table. The same property names then key Biml and XML
 * output, JSON, property lookup, duplication, merging and structural comparison, and each of these
 * first delegates to the base class before handling this class's members.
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
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Table
{
    public partial class AstDatabaseNode : AstNamedNode
    {
        /// <summary>
        /// Resolved connection node; it stays null until BindReference finds the name queued at
        /// parse time, or until a caller assigns Connection directly.
        /// </summary>
        private AstDbConnectionNode _connection;
        /// <summary>
        /// Counter passed by ref to SetReference together with _connection on each Connection
        /// assignment; MergeFrom in this class does not copy it from the source node.
        /// </summary>
        private int _connectionSetCount;
        /// <summary>
        /// Owned child collections, created once in the constructor and exposed through getter-only
        /// properties, so callers change their contents rather than swap the instances.
        /// </summary>
        private VulcanCollection<AstDatabaseFileGroupNode> _fileGroups;
        private VulcanCollection<AstPartitionFunctionNode> _partitionFunctions;
        private VulcanCollection<AstPartitionSchemeNode> _partitionSchemes;

        public AstDatabaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each string given to CreateCollection is the same name that GetPropertyValue,
            // ParseChild and the emit methods use for that collection, so a rename has to be made
            // in all of them.
            _fileGroups = CreateCollection<AstDatabaseFileGroupNode>("FileGroups");
            _partitionFunctions = CreateCollection<AstPartitionFunctionNode>("PartitionFunctions");
            _partitionSchemes = CreateCollection<AstPartitionSchemeNode>("PartitionSchemes");
        }

        /// <summary>
        /// The XML attribute is ConnectionName while the property is Connection; ParseAttribute,
        /// EmitReferenceAttribute and EmitReferenceXml use the attribute name, while BindReference,
        /// ForceNull and GetPropertyValue use the property name.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstDbConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference receives the backing field and counter by ref along with the
                // property name; OnConnectionChanged then runs on every assignment, including the
                // null written by ForceNull and the values written by BindReference, DuplicateInto
                // and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Extension point for another part of this partial class; under C# partial-method rules
        /// the call in the setter has no effect when no part supplies a body.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("FileGroup", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDatabaseFileGroupNode> FileGroups
        {
            get { return _fileGroups; }
        }

        [AstXNameBinding("PartitionFunction", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPartitionFunctionNode> PartitionFunctions
        {
            get { return _partitionFunctions; }
        }

        [AstXNameBinding("PartitionScheme", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPartitionSchemeNode> PartitionSchemes
        {
            get { return _partitionSchemes; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDatabaseNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Database";
        }

        /// <summary>
        /// The ConnectionName text is not looked up here; it is queued under the property name
        /// "Connection" and the early return keeps the base parser from seeing it, while every
        /// other attribute falls through to the base.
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
            if (IsElement(child, "FileGroups", context))
            {
                // The factory makes a file group node, parented to this database, only for a child
                // named FileGroup, and returns null for any other name.
                ParseCollection<AstDatabaseFileGroupNode>(child, FileGroups, context, elementName => elementName == "FileGroup" ? new AstDatabaseFileGroupNode(this) : null);
                return;
            }

            if (IsElement(child, "PartitionFunctions", context))
            {
                ParseCollection<AstPartitionFunctionNode>(child, PartitionFunctions, context, elementName => elementName == "PartitionFunction" ? new AstPartitionFunctionNode(this) : null);
                return;
            }

            if (IsElement(child, "PartitionSchemes", context))
            {
                ParseCollection<AstPartitionSchemeNode>(child, PartitionSchemes, context, elementName => elementName == "PartitionScheme" ? new AstPartitionSchemeNode(this) : null);
                return;
            }

            // Children other than the three wrapper elements are left to the base class.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Second half of the reference cycle begun in ParseAttribute: it is called with the
        /// property name and the queued text, and returns true itself only when it performs the
        /// binding.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstDbConnectionNode referenceValue = LookupReference<AstDbConnectionNode>(symbolTable, value);
                // When the lookup finds nothing, the method does not return false here but falls
                // through to the base implementation with the same arguments, which then decides
                // the result.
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
            // The base ForceNull is called afterwards whether or not the name matched, so
            // base-class properties can be nulled by the same call.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Base attributes are written first, then ConnectionName from the bound Connection node.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it is called for every collection; with
            // hasChildren on the left, an earlier true would skip writing the rest. Example: the
            // base returns true and EmitCollection for FileGroups returns false; false || true
            // keeps hasChildren true, and the next collection is still emitted.
            hasChildren = EmitCollection(builder, indentCount, "FileGroups", FileGroups) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "PartitionFunctions", PartitionFunctions) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "PartitionSchemes", PartitionSchemes) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Only counts are read, so short-circuiting skips nothing that writes output; any
            // non-empty collection or base child makes the result true.
            return FileGroups.Count > 0 || PartitionFunctions.Count > 0 || PartitionSchemes.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base list and appends file groups, then partition functions, then
            // partition schemes, each in collection order; the null checks let the loop skip a
            // collection field that is unset.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_fileGroups != null)
            {
                foreach (AstDatabaseFileGroupNode item in _fileGroups)
                {
                    list.Add(item);
                }
            }
            if (_partitionFunctions != null)
            {
                foreach (AstPartitionFunctionNode item in _partitionFunctions)
                {
                    list.Add(item);
                }
            }
            if (_partitionSchemes != null)
            {
                foreach (AstPartitionSchemeNode item in _partitionSchemes)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the given parent that carries only the XML mapping's
            // property and element names; connection and collection contents are copied by
            // DuplicateInto.
            return new AstDatabaseNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so for a target of the wrong type the base
            // state is already copied when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDatabaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // DuplicateReference receives the source-to-copy mapping, and each collection is
            // copied into the target's own collections, which the target's constructor has already
            // created.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            DuplicateCollection(FileGroups, result.FileGroups, duplicateMapping);
            DuplicateCollection(PartitionFunctions, result.PartitionFunctions, duplicateMapping);
            DuplicateCollection(PartitionSchemes, result.PartitionSchemes, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast: a frameworkItem of another type throws InvalidCastException rather than
            // the ArgumentException used in DuplicateInto.
            var node = (AstDatabaseNode)frameworkItem;
            // Unlike DuplicateInto, the source's Connection object is assigned as it is rather
            // than passed through a mapping.
            Connection = node.Connection;
            MergeCollection(FileGroups, node.FileGroups, unboundReferences, mergeBoundXObjects);
            MergeCollection(PartitionFunctions, node.PartitionFunctions, unboundReferences, mergeBoundXObjects);
            MergeCollection(PartitionSchemes, node.PartitionSchemes, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The helper receives the requested property name together with "Connection" and
            // "ConnectionName", after the base call has handled the request.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
        }

        /// <summary>
        /// String-keyed read access to this node's four members; any other name, including one that
        /// differs only in case, goes to the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "FileGroups":
                    return FileGroups;
                case "PartitionFunctions":
                    return PartitionFunctions;
                case "PartitionSchemes":
                    return PartitionSchemes;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base call and each appender in
            // turn, so they share one running flag; the output order is base members, Connection,
            // FileGroups, PartitionFunctions, PartitionSchemes.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FileGroups", FileGroups);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PartitionFunctions", PartitionFunctions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PartitionSchemes", PartitionSchemes);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDatabaseNode;
            // Null or a value of another type fails the as cast and returns false before any
            // member is compared; base members are compared before this class's members.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Connection goes through ReferenceStructureEquals and each collection through
            // CollectionStructureEquals, and the && chain stops at the first mismatch.
            return ReferenceStructureEquals(Connection, node.Connection)
                && CollectionStructureEquals(FileGroups, node.FileGroups)
                && CollectionStructureEquals(PartitionFunctions, node.PartitionFunctions)
                && CollectionStructureEquals(PartitionSchemes, node.PartitionSchemes);
        }
    }
}
