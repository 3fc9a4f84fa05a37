/*
 * Represents one database file entry of a transfer-database task as an AST node that holds three
 * optional strings. It carries those strings through each form the framework uses: Biml attribute
 * parsing, Biml output, per-property XML, JSON, lookup by property name, duplication, merging and
 * structural comparison. Each string has a backing field and a companion counter, and both go to
 * SetValue along with the property name, so every write passes through the public setter. The node
 * has no children and no references, so each override first delegates to the base class and then
 * handles File, Folder and NetworkShare in that fixed order.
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
    public partial class AstTransferDatabaseFileNode : AstNode
    {
        /// <summary>
        /// Backing field for File. The counter below it is passed by ref to SetValue on every
        /// assignment, and nothing in this class reads it directly.
        /// </summary>
        private string _file;
        private int _fileSetCount;
        private string _folder;
        private int _folderSetCount;
        private string _networkShare;
        private int _networkShareSetCount;

        public AstTransferDatabaseFileNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The XML attribute name is the same as the property name, so ParseAttribute, the emitters
        /// and GetPropertyValue all use the one string "File".
        /// </summary>
        [AstXNameBinding("File", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string File
        {
            get { return _file; }
            set { SetValue(ref _file, value, "File", ref _fileSetCount); }
        }

        [AstXNameBinding("Folder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Folder
        {
            get { return _folder; }
            set { SetValue(ref _folder, value, "Folder", ref _folderSetCount); }
        }

        [AstXNameBinding("NetworkShare", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string NetworkShare
        {
            get { return _networkShare; }
            set { SetValue(ref _networkShare, value, "NetworkShare", ref _networkShareSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTransferDatabaseFileNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "TransferDatabaseFile";
        }

        /// <summary>
        /// Attribute names are matched exactly, and each match returns early. An attribute matching
        /// none of the three names falls through to base.ParseAttribute, so this node never
        /// consumes it.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "File")
            {
                // The parsed value goes through the File setter rather than straight into the
                // field, so it reaches SetValue the same way as any other assignment.
                ParseAttributeValue<string>(attribute, "File", value => File = value);
                return;
            }

            if (attribute.Name == "Folder")
            {
                ParseAttributeValue<string>(attribute, "Folder", value => Folder = value);
                return;
            }

            if (attribute.Name == "NetworkShare")
            {
                ParseAttributeValue<string>(attribute, "NetworkShare", value => NetworkShare = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Base attributes are written first, then the three strings. Null is passed as each
        /// default value, which matches the null that the backing fields start with.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "File", File, null);
            EmitAttribute(builder, "Folder", Folder, null);
            EmitAttribute(builder, "NetworkShare", NetworkShare, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a bare node under the given parent that keeps only the XML mapping's
            // property name and element name. The three values are not copied here; DuplicateInto
            // is the method that fills them.
            return new AstTransferDatabaseFileNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check. Because `as` yields null both for a null
            // target and for any other node type, either case ends in the ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTransferDatabaseFileNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.File = File;
            result.Folder = Folder;
            result.NetworkShare = NetworkShare;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so a node of another type raises InvalidCastException here
            // rather than the ArgumentException that DuplicateInto throws. Each value from the
            // source then overwrites this node's value through the setters.
            var node = (AstTransferDatabaseFileNode)frameworkItem;
            File = node.File;
            Folder = node.Folder;
            NetworkShare = node.NetworkShare;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "File", File);
            EmitAttributeXml(propertyName, "Folder", Folder);
            EmitAttributeXml(propertyName, "NetworkShare", NetworkShare);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "File":
                    return File;
                case "Folder":
                    return Folder;
                case "NetworkShare":
                    return NetworkShare;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Each string is appended with null as its default value. includeLeadingComma is
            // passed by ref through the base call and every append in turn.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "File", File, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Folder", Folder, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "NetworkShare", NetworkShare, null);
        }

        public override bool StructureEquals(object value)
        {
            // For a null argument or a node of another type, `as` gives null and the method
            // returns false before any comparison. Otherwise the base must agree first, and then
            // File, Folder and NetworkShare must each be equal, checked left to right until the
            // first mismatch.
            var node = value as AstTransferDatabaseFileNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(File, node.File)
                && Equals(Folder, node.Folder)
                && Equals(NetworkShare, node.NetworkShare);
        }
    }
}
