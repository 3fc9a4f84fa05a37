/*
 * Models one database file as four optional text attributes: path, size, maximum size and growth.
 * The element name it reports, File, is the name that the file group's ParseChild turns into this
 * node type. Every value is kept as a raw string and nothing here parses or checks sizes, so a
 * value such as "10MB" or "abc" is stored and written back unchanged. Biml, XML and JSON output,
 * duplication, merging and comparison each handle the four attributes in the same fixed order
 * after the base class.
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
    public partial class AstDatabaseFileNode : AstNamedNode
    {
        /// <summary>
        /// All four fields start null, the same null passed as the default to the Biml and JSON
        /// writers, so an unset value and a default value are the same thing there.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Each set counter is passed by reference to SetValue alongside its field; this class
        /// never reads it.
        /// </summary>
        private int _filePathSetCount;
        private string _size;
        private int _sizeSetCount;
        private string _maximumSize;
        private int _maximumSizeSetCount;
        private string _fileGrowth;
        private int _fileGrowthSetCount;

        public AstDatabaseFileNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("FilePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FilePath
        {
            get { return _filePath; }
            set { SetValue(ref _filePath, value, "FilePath", ref _filePathSetCount); }
        }

        /// <summary>
        /// A string rather than a number, so units or any other text pass through without
        /// conversion.
        /// </summary>
        [AstXNameBinding("Size", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Size
        {
            get { return _size; }
            set { SetValue(ref _size, value, "Size", ref _sizeSetCount); }
        }

        [AstXNameBinding("MaximumSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MaximumSize
        {
            get { return _maximumSize; }
            set { SetValue(ref _maximumSize, value, "MaximumSize", ref _maximumSizeSetCount); }
        }

        [AstXNameBinding("FileGrowth", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileGrowth
        {
            get { return _fileGrowth; }
            set { SetValue(ref _fileGrowth, value, "FileGrowth", ref _fileGrowthSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDatabaseFileNode"; }
        }

        /// <summary>
        /// Matches the "File" element name that AstDatabaseFileGroupNode's ParseChild maps to this
        /// type.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "File";
        }

        /// <summary>
        /// Each recognised attribute is read as a string and stored through its setter, then the
        /// method returns so the base class skips it. Other names, compared case-sensitively, go to
        /// base.ParseAttribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "FilePath")
            {
                ParseAttributeValue<string>(attribute, "FilePath", value => FilePath = value);
                return;
            }

            if (attribute.Name == "Size")
            {
                ParseAttributeValue<string>(attribute, "Size", value => Size = value);
                return;
            }

            if (attribute.Name == "MaximumSize")
            {
                ParseAttributeValue<string>(attribute, "MaximumSize", value => MaximumSize = value);
                return;
            }

            if (attribute.Name == "FileGrowth")
            {
                ParseAttributeValue<string>(attribute, "FileGrowth", value => FileGrowth = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Base attributes are written first, then the four in fixed order, each with null as its
        /// default.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "FilePath", FilePath, null);
            EmitAttribute(builder, "Size", Size, null);
            EmitAttribute(builder, "MaximumSize", MaximumSize, null);
            EmitAttribute(builder, "FileGrowth", FileGrowth, null);
        }

        /// <summary>
        /// Copies only the XmlMapping names; all four values stay null until DuplicateInto runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstDatabaseFileNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The base copy runs before the type check, so a wrong-typed target is already partly
        /// filled when the ArgumentException is thrown; the four strings are then assigned
        /// directly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDatabaseFileNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.FilePath = FilePath;
            result.Size = Size;
            result.MaximumSize = MaximumSize;
            result.FileGrowth = FileGrowth;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for another node type; each of the four
        /// values is overwritten, nulls included.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstDatabaseFileNode)frameworkItem;
            FilePath = node.FilePath;
            Size = node.Size;
            MaximumSize = node.MaximumSize;
            FileGrowth = node.FileGrowth;
        }

        /// <summary>
        /// Passes the requested propertyName to one emit call per attribute, after the base class
        /// has handled its own.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "FilePath", FilePath);
            EmitAttributeXml(propertyName, "Size", Size);
            EmitAttributeXml(propertyName, "MaximumSize", MaximumSize);
            EmitAttributeXml(propertyName, "FileGrowth", FileGrowth);
        }

        /// <summary>
        /// Unmatched names are answered by the base class; each of the four results here is a
        /// string or null.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "FilePath":
                    return FilePath;
                case "Size":
                    return Size;
                case "MaximumSize":
                    return MaximumSize;
                case "FileGrowth":
                    return FileGrowth;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Every attribute uses null as its default, and includeLeadingComma is threaded by
        /// reference through each call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FilePath", FilePath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Size", Size, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaximumSize", MaximumSize, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileGrowth", FileGrowth, null);
        }

        /// <summary>
        /// The four strings are compared by ordinal value, so "10MB" and "10 MB" make two files
        /// unequal; null matches only null.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstDatabaseFileNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(FilePath, node.FilePath)
                && Equals(Size, node.Size)
                && Equals(MaximumSize, node.MaximumSize)
                && Equals(FileGrowth, node.FileGrowth);
        }
    }
}
