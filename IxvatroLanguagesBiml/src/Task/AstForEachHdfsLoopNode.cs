/*
 * Represents a for-each loop node configured by a connection reference plus a file name pattern, a
 * folder path and two boolean options, each mapped to an attribute on a ForEachHdfsLoop element.
 * The connection's attribute is ConnectionName; the other four use their property names. During
 * parsing, the ConnectionName text is stored as an unbound reference and resolved later by
 * BindReference through the symbol table, while the four plain values are converted and assigned
 * through their setters at once. Every other member handles the same five properties in the same
 * order after its base step: Biml attributes, XML, JSON, duplication, merging, property lookup and
 * structural comparison. Adding a property means extending each of these members.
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
    public partial class AstForEachHdfsLoopNode : AstForEachLoopNode
    {
        /// <summary>
        /// Backing field for Connection. It stays null until BindReference resolves ConnectionName
        /// or the setter is called.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Each backing field has a matching counter, which is passed by reference to SetReference
        /// or SetValue whenever its property is set.
        /// </summary>
        private int _connectionSetCount;
        private string _fileNamePattern;
        private int _fileNamePatternSetCount;
        private string _folderPath;
        private int _folderPathSetCount;
        /// <summary>
        /// Both booleans start false, which is also the default passed for them to EmitAttribute
        /// and AppendJsonValue.
        /// </summary>
        private bool _searchRecursively;
        private int _searchRecursivelySetCount;
        private bool _useFullyQualifiedFileName;
        private int _useFullyQualifiedFileNameSetCount;

        public AstForEachHdfsLoopNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The binding marks ConnectionName as a reference-role attribute. The target type is
        /// AstConnectionBaseNode, so any node derived from it can be bound.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // The reference goes through SetReference, while the four plain values below go
                // through SetValue. The change hook runs after the call returns.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Called after every Connection assignment, including binding, duplication, merging and
        /// ForceNull. It does nothing when no implementing declaration exists.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("FileNamePattern", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileNamePattern
        {
            get { return _fileNamePattern; }
            // A null assignment is accepted here. Null is also the default argument given when
            // this value is written to Biml and JSON.
            set { SetValue(ref _fileNamePattern, value, "FileNamePattern", ref _fileNamePatternSetCount); }
        }

        [AstXNameBinding("FolderPath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FolderPath
        {
            get { return _folderPath; }
            set { SetValue(ref _folderPath, value, "FolderPath", ref _folderPathSetCount); }
        }

        [AstXNameBinding("SearchRecursively", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SearchRecursively
        {
            get { return _searchRecursively; }
            set { SetValue(ref _searchRecursively, value, "SearchRecursively", ref _searchRecursivelySetCount); }
        }

        [AstXNameBinding("UseFullyQualifiedFileName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseFullyQualifiedFileName
        {
            get { return _useFullyQualifiedFileName; }
            set { SetValue(ref _useFullyQualifiedFileName, value, "UseFullyQualifiedFileName", ref _useFullyQualifiedFileNameSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachHdfsLoopNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ForEachHdfsLoop";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // ConnectionName is deferred as an unbound reference under "Connection", and
            // BindReference later resolves the connection it names.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            // Each branch returns after handling its attribute, so base.ParseAttribute only sees
            // names not matched here.
            if (attribute.Name == "FileNamePattern")
            {
                ParseAttributeValue<string>(attribute, "FileNamePattern", value => FileNamePattern = value);
                return;
            }

            if (attribute.Name == "FolderPath")
            {
                ParseAttributeValue<string>(attribute, "FolderPath", value => FolderPath = value);
                return;
            }

            if (attribute.Name == "SearchRecursively")
            {
                // The type argument gives the target type for the attribute text: bool here and
                // for UseFullyQualifiedFileName, string for the two path values.
                ParseAttributeValue<bool>(attribute, "SearchRecursively", value => SearchRecursively = value);
                return;
            }

            if (attribute.Name == "UseFullyQualifiedFileName")
            {
                ParseAttributeValue<bool>(attribute, "UseFullyQualifiedFileName", value => UseFullyQualifiedFileName = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // When no AstConnectionBaseNode is found, the call falls through to the base class
                // with unchanged arguments instead of returning false here.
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
            // Only Connection can be forced to null in this class. The four plain-value names go
            // straight to the base call, which runs in every case.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Attributes follow the base ones in a fixed order: ConnectionName, FileNamePattern,
            // FolderPath, SearchRecursively, UseFullyQualifiedFileName. The last argument is each
            // value's default, null for the strings and false for the booleans.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "FileNamePattern", FileNamePattern, null);
            EmitAttribute(builder, "FolderPath", FolderPath, null);
            EmitAttribute(builder, "SearchRecursively", SearchRecursively, default(bool));
            EmitAttribute(builder, "UseFullyQualifiedFileName", UseFullyQualifiedFileName, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a new empty node whose XmlMapping receives this node's PropertyName and
            // XmlElementName through a nested initializer. All five properties stay unset for
            // DuplicateInto to fill.
            return new AstForEachHdfsLoopNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong-type target already holds the
            // base data when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstForEachHdfsLoopNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Only the connection goes through DuplicateReference with the duplicate map. The
            // strings and booleans are assigned as they are, which is enough because strings are
            // immutable and booleans are values.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.FileNamePattern = FileNamePattern;
            result.FolderPath = FolderPath;
            result.SearchRecursively = SearchRecursively;
            result.UseFullyQualifiedFileName = UseFullyQualifiedFileName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A frameworkItem of any other type makes this cast throw InvalidCastException after
            // base.MergeFrom has run.
            var node = (AstForEachHdfsLoopNode)frameworkItem;
            // Unlike DuplicateInto, the connection is taken as the same object, so both nodes then
            // share one connection node.
            Connection = node.Connection;
            FileNamePattern = node.FileNamePattern;
            FolderPath = node.FolderPath;
            SearchRecursively = node.SearchRecursively;
            UseFullyQualifiedFileName = node.UseFullyQualifiedFileName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each call, after the base call, receives the incoming propertyName along with the
            // name of the property it covers.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "FileNamePattern", FileNamePattern);
            EmitAttributeXml(propertyName, "FolderPath", FolderPath);
            EmitAttributeXml(propertyName, "SearchRecursively", SearchRecursively);
            EmitAttributeXml(propertyName, "UseFullyQualifiedFileName", UseFullyQualifiedFileName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The case labels use property names, which match the attribute names except for
            // Connection, whose attribute is ConnectionName.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "FileNamePattern":
                    return FileNamePattern;
                case "FolderPath":
                    return FolderPath;
                case "SearchRecursively":
                    // Boolean values are returned boxed as object.
                    return SearchRecursively;
                case "UseFullyQualifiedFileName":
                    return UseFullyQualifiedFileName;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The reference goes through AppendJsonReference, which gets includeNullValues but not
            // includeDefaultValues. The four values go through AppendJsonValue with the same
            // defaults used in GetBimlAttributeFragment.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileNamePattern", FileNamePattern, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FolderPath", FolderPath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SearchRecursively", SearchRecursively, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseFullyQualifiedFileName", UseFullyQualifiedFileName, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null, for a different type, or for unequal base data, before any
            // of the five properties is compared.
            var node = value as AstForEachHdfsLoopNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The connection is compared with ReferenceStructureEquals and the four values with
            // two-argument Equals. The && chain stops at the first property that differs.
            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(FileNamePattern, node.FileNamePattern)
                && Equals(FolderPath, node.FolderPath)
                && Equals(SearchRecursively, node.SearchRecursively)
                && Equals(UseFullyQualifiedFileName, node.UseFullyQualifiedFileName);
        }
    }
}
