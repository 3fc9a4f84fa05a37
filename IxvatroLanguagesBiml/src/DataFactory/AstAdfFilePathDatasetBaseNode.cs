/*
 * Abstract base for datasets addressed by a folder path and a file name. It adds two optional
 * string attributes on top of the format and compression children inherited from
 * AstAdfFormatCompressionDatasetBaseNode. Each override runs the base version first and then
 * handles FolderPath and File. Parsing, Biml and JSON output, copying, merging and comparison
 * therefore cover inherited state before this type's. No Validate override is made here, and both
 * bindings mark the attributes as not required. Concrete types such as AstAdfFileShareDatasetNode
 * supply the element name and the DuplicateHusk factory.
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
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public abstract partial class AstAdfFilePathDatasetBaseNode : AstAdfFormatCompressionDatasetBaseNode
    {
        /// <summary>
        /// Value of FolderPath; its counter is passed by reference to SetValue with it.
        /// </summary>
        private string _folderPath;
        private int _folderPathSetCount;
        /// <summary>
        /// Value of File, paired with its own counter in the same way.
        /// </summary>
        private string _file;
        private int _fileSetCount;

        protected AstAdfFilePathDatasetBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("FolderPath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FolderPath
        {
            get { return _folderPath; }
            set { SetValue(ref _folderPath, value, "FolderPath", ref _folderPathSetCount); }
        }

        /// <summary>
        /// Reports null as the default for FolderPath, the same value the backing field holds
        /// before any set.
        /// </summary>
        public static string FolderPathDefaultValue
        {
            get { return null; }
        }

        [AstXNameBinding("File", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string File
        {
            get { return _file; }
            set { SetValue(ref _file, value, "File", ref _fileSetCount); }
        }

        /// <summary>
        /// Reports null as the default for File.
        /// </summary>
        public static string FileDefaultValue
        {
            get { return null; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfFilePathDatasetBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only unqualified attributes named exactly FolderPath or File are handled here, and
            // each stops further handling once parsed. Every other attribute goes to
            // base.ParseAttribute.
            if (attribute.Name == "FolderPath")
            {
                ParseAttributeValue<string>(attribute, "FolderPath", value => FolderPath = value);
                return;
            }

            if (attribute.Name == "File")
            {
                ParseAttributeValue<string>(attribute, "File", value => File = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Inherited attributes are written first, then FolderPath and then File.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "FolderPath", FolderPath, null);
            EmitAttribute(builder, "File", File, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Any subclass passes the check; other target types raise ArgumentException after the
            // base has copied its part. Both strings are then assigned through their setters.
            var result = targetItem as AstAdfFilePathDatasetBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.FolderPath = FolderPath;
            result.File = File;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException for an item of another type. After the
            // base merge, both values are taken from the source through the setters.
            var node = (AstAdfFilePathDatasetBaseNode)frameworkItem;
            FolderPath = node.FolderPath;
            File = node.File;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The base emits its properties first, and then each attribute call gets the requested
            // name with its own name and value.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "FolderPath", FolderPath);
            EmitAttributeXml(propertyName, "File", File);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Ordinal, case-sensitive name match; unlisted names go to the base.
                case "FolderPath":
                    return FolderPath;
                case "File":
                    return File;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The comma flag is shared by reference, so the two appends follow on correctly after
            // whatever the base wrote.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FolderPath", FolderPath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "File", File, null);
        }

        public override bool StructureEquals(object value)
        {
            // False for null, another type, or a failed base comparison.
            var node = value as AstAdfFilePathDatasetBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Paths are compared as plain ordinal strings with no normalising. For example,
            // FolderPath values in and in/ count as different.
            return Equals(FolderPath, node.FolderPath)
                && Equals(File, node.File);
        }
    }
}
