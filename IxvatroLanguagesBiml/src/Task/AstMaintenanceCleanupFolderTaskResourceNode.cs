/*
 * Models one resource node holding three settings: a file extension, a folder, and a flag for
 * including first-level subfolders. ParseAttribute reads the values from markup.
 * GetBimlAttributeFragment, EmitXmlForProperty and GetJson write them back out as Biml attributes,
 * XML and JSON. DuplicateHusk builds a bare node that carries only the XML mapping, and
 * DuplicateInto then fills in the settings. MergeFrom overwrites them from another node of the
 * same type, and StructureEquals compares them.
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
    public partial class AstMaintenanceCleanupFolderTaskResourceNode : AstTaskResourceNode
    {
        /// <summary>
        /// Each backing field has an int counter beside it. Both are passed by ref to SetValue in
        /// the setter, while the getter returns the field directly without touching the counter.
        /// </summary>
        private string _fileExtension;
        private int _fileExtensionSetCount;
        private string _folder;
        private int _folderSetCount;
        private bool _includeFirstLevelSubfolders;
        private int _includeFirstLevelSubfoldersSetCount;

        /// <summary>
        /// Only the parent goes to the base constructor. Until something is assigned, FileExtension
        /// and Folder stay null and IncludeFirstLevelSubfolders stays false.
        /// </summary>
        public AstMaintenanceCleanupFolderTaskResourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("FileExtension", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileExtension
        {
            get { return _fileExtension; }
            set { SetValue(ref _fileExtension, value, "FileExtension", ref _fileExtensionSetCount); }
        }

        [AstXNameBinding("Folder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Folder
        {
            get { return _folder; }
            set { SetValue(ref _folder, value, "Folder", ref _folderSetCount); }
        }

        [AstXNameBinding("IncludeFirstLevelSubfolders", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IncludeFirstLevelSubfolders
        {
            get { return _includeFirstLevelSubfolders; }
            set { SetValue(ref _includeFirstLevelSubfolders, value, "IncludeFirstLevelSubfolders", ref _includeFirstLevelSubfoldersSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class's static member of the same name. The value is the
        /// class name, not the schema element name returned by GetSchemaLocalName.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstMaintenanceCleanupFolderTaskResourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "MaintenanceCleanupFolderTaskResource";
        }

        /// <summary>
        /// Names are checked one by one, and every match returns at once, so the base class never
        /// sees these three attributes. Any other attribute falls through to base.ParseAttribute.
        /// For example, IncludeFirstLevelSubfolders="true" goes through ParseAttributeValue as a
        /// bool before the property is set.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "FileExtension")
            {
                ParseAttributeValue<string>(attribute, "FileExtension", value => FileExtension = value);
                return;
            }

            if (attribute.Name == "Folder")
            {
                ParseAttributeValue<string>(attribute, "Folder", value => Folder = value);
                return;
            }

            if (attribute.Name == "IncludeFirstLevelSubfolders")
            {
                ParseAttributeValue<bool>(attribute, "IncludeFirstLevelSubfolders", value => IncludeFirstLevelSubfolders = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// The base attributes are written first, then these three in a fixed order. The last
        /// argument is the default handed to EmitAttribute: null for the two strings and false for
        /// the flag.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "FileExtension", FileExtension, null);
            EmitAttribute(builder, "Folder", Folder, null);
            EmitAttribute(builder, "IncludeFirstLevelSubfolders", IncludeFirstLevelSubfolders, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only PropertyName and XmlElementName are copied into the new node. All three
            // settings keep their constructor values until DuplicateInto runs on it.
            return new AstMaintenanceCleanupFolderTaskResourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so with a target of the wrong type the
            // base part has already been written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstMaintenanceCleanupFolderTaskResourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.FileExtension = FileExtension;
            result.Folder = Folder;
            result.IncludeFirstLevelSubfolders = IncludeFirstLevelSubfolders;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of any other type throws InvalidCastException rather than
            // the ArgumentException that DuplicateInto uses. All three values are then
            // overwritten, including with null.
            var node = (AstMaintenanceCleanupFolderTaskResourceNode)frameworkItem;
            FileExtension = node.FileExtension;
            Folder = node.Folder;
            IncludeFirstLevelSubfolders = node.IncludeFirstLevelSubfolders;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each EmitAttributeXml call receives the requested propertyName along with its own
            // name and value, after the base class has done its own.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "FileExtension", FileExtension);
            EmitAttributeXml(propertyName, "Folder", Folder);
            EmitAttributeXml(propertyName, "IncludeFirstLevelSubfolders", IncludeFirstLevelSubfolders);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Lookup is by property name. The bool comes back boxed, and any name not listed here
            // goes to the base class.
            switch (propertyName)
            {
                case "FileExtension":
                    return FileExtension;
                case "Folder":
                    return Folder;
                case "IncludeFirstLevelSubfolders":
                    return IncludeFirstLevelSubfolders;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base call and each append, so the
            // comma state left by one value carries over to the next. Strings use null as their
            // default and the flag uses false.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileExtension", FileExtension, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Folder", Folder, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeFirstLevelSubfolders", IncludeFirstLevelSubfolders, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            // A null or differently typed value returns false before any field is compared. The
            // static Equals then compares the strings by value and the bool by value.
            var node = value as AstMaintenanceCleanupFolderTaskResourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(FileExtension, node.FileExtension)
                && Equals(Folder, node.Folder)
                && Equals(IncludeFirstLevelSubfolders, node.IncludeFirstLevelSubfolders);
        }
    }
}
