/*
 * Models a backup destination node holding a folder path, a backup file extension and a flag for
 * creating a subfolder, all plain attribute values with no references to other nodes. Parsing
 * converts each attribute to its property type and sets it through the property. Attribute
 * emission, duplication, merging, XML and JSON output, property lookup and structural equality
 * each handle the same three properties on top of the base class. Each setter hands its backing
 * field and a matching counter to SetValue, and attribute and JSON output pass null or false as
 * the defaults.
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
    public partial class AstAutomaticDatabaseBackupDestinationNode : AstNode
    {
        /// <summary>
        /// Backing fields, each paired with a counter its property setter passes by reference into
        /// SetValue; _createSubfolder starts as false like any bool field.
        /// </summary>
        private string _backupFileExtension;
        private int _backupFileExtensionSetCount;
        private bool _createSubfolder;
        private int _createSubfolderSetCount;
        private string _folder;
        private int _folderSetCount;

        public AstAutomaticDatabaseBackupDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("BackupFileExtension", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BackupFileExtension
        {
            get { return _backupFileExtension; }
            set { SetValue(ref _backupFileExtension, value, "BackupFileExtension", ref _backupFileExtensionSetCount); }
        }

        /// <summary>
        /// Unset, this reads false, which is also the default passed to EmitAttribute and
        /// AppendJsonValue.
        /// </summary>
        [AstXNameBinding("CreateSubfolder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CreateSubfolder
        {
            get { return _createSubfolder; }
            set { SetValue(ref _createSubfolder, value, "CreateSubfolder", ref _createSubfolderSetCount); }
        }

        [AstXNameBinding("Folder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Folder
        {
            get { return _folder; }
            set { SetValue(ref _folder, value, "Folder", ref _folderSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base static; it gives the class name, while
        /// GetSchemaLocalName gives the element name AutomaticDatabaseBackupDestination.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAutomaticDatabaseBackupDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AutomaticDatabaseBackupDestination";
        }

        /// <summary>
        /// Attribute names are tested in turn and each match returns at once; BackupFileExtension
        /// and Folder are parsed as strings, CreateSubfolder through
        /// ParseAttributeValue&lt;bool&gt;, which handles the text-to-bool conversion. Unmatched
        /// names go to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "BackupFileExtension")
            {
                ParseAttributeValue<string>(attribute, "BackupFileExtension", value => BackupFileExtension = value);
                return;
            }

            if (attribute.Name == "CreateSubfolder")
            {
                ParseAttributeValue<bool>(attribute, "CreateSubfolder", value => CreateSubfolder = value);
                return;
            }

            if (attribute.Name == "Folder")
            {
                ParseAttributeValue<string>(attribute, "Folder", value => Folder = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Base attributes come first; the strings pass null as their default and the bool passes
        /// default(bool), that is false, as the last argument of each EmitAttribute call.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BackupFileExtension", BackupFileExtension, null);
            EmitAttribute(builder, "CreateSubfolder", CreateSubfolder, default(bool));
            EmitAttribute(builder, "Folder", Folder, null);
        }

        /// <summary>
        /// Only the XML property and element names are copied into the new node under parentItem;
        /// the three values are copied by DuplicateInto afterwards.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAutomaticDatabaseBackupDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null or differently typed target fails the as-cast and throws after the base copy
            // has run; otherwise all three values are assigned through the target's setters, so
            // they pass through its SetValue calls.
            var result = targetItem as AstAutomaticDatabaseBackupDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.BackupFileExtension = BackupFileExtension;
            result.CreateSubfolder = CreateSubfolder;
            result.Folder = Folder;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast, so a non-matching item throws InvalidCastException. All three values
            // are assigned unconditionally, so a null string or false in the source reaches the
            // setter like any other value.
            var node = (AstAutomaticDatabaseBackupDestinationNode)frameworkItem;
            BackupFileExtension = node.BackupFileExtension;
            CreateSubfolder = node.CreateSubfolder;
            Folder = node.Folder;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each of the three emit calls gets the requested propertyName as well as its own
            // name; none passes a default value, unlike GetBimlAttributeFragment.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BackupFileExtension", BackupFileExtension);
            EmitAttributeXml(propertyName, "CreateSubfolder", CreateSubfolder);
            EmitAttributeXml(propertyName, "Folder", Folder);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Case-sensitive lookup; CreateSubfolder comes back boxed as a bool, and names other
            // than these three go to the base.
            switch (propertyName)
            {
                case "BackupFileExtension":
                    return BackupFileExtension;
                case "CreateSubfolder":
                    return CreateSubfolder;
                case "Folder":
                    return Folder;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The includeLeadingComma flag is passed by reference through the base and then the
            // three appends in this order: BackupFileExtension, CreateSubfolder, Folder.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BackupFileExtension", BackupFileExtension, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CreateSubfolder", CreateSubfolder, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Folder", Folder, null);
        }

        public override bool StructureEquals(object value)
        {
            // False for null or another type; otherwise the base must agree and all three values
            // must match, strings by ordinal equality and the bool by value. Example: Folder
            // values differing only in letter case make the nodes unequal.
            var node = value as AstAutomaticDatabaseBackupDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(BackupFileExtension, node.BackupFileExtension)
                && Equals(CreateSubfolder, node.CreateSubfolder)
                && Equals(Folder, node.Folder);
        }
    }
}
