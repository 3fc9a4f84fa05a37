/*
 * Models a flat-file connection as a file path, a reference to a flat file format and a
 * multiple-files flag. Attribute parsing stores the path and flag directly but only records the
 * format's name, and BindReference later resolves that name through a symbol table. The node is
 * written back as Biml, XML and JSON, copied by DuplicateHusk followed by DuplicateInto, merged
 * and compared, and each of these runs the base class's version first. Validate requires a path
 * and a bound format.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstFlatFileConnectionNode : AstConnectionBaseNode
    {
        /// <summary>
        /// Each backing field is paired with a count that its setter hands to SetValue; Validate
        /// reads _filePathSetCount to decide whether FilePath was ever assigned.
        /// </summary>
        private string _filePath;
        private int _filePathSetCount;
        private AstFlatFileFormatNode _fileFormat;
        private int _fileFormatSetCount;
        /// <summary>
        /// An unset flag reads as false, which is also the default given when the flag is emitted
        /// as Biml or JSON.
        /// </summary>
        private bool _hasMultipleFiles;
        private int _hasMultipleFilesSetCount;

        public AstFlatFileConnectionNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The last argument is true here and on FileFormatName, and these are the two properties
        /// Validate reports as required.
        /// </summary>
        [AstXNameBinding("FilePath", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string FilePath
        {
            get { return _filePath; }
            set { SetValue(ref _filePath, value, "FilePath", ref _filePathSetCount); }
        }

        [AstXNameBinding("FileFormatName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstFlatFileFormatNode FileFormat
        {
            get { return _fileFormat; }
            set
            {
                // SetReference runs before the hook, so OnFileFormatChanged already sees the new
                // format in place.
                SetReference(ref _fileFormat, value, "FileFormat", ref _fileFormatSetCount);
                OnFileFormatChanged();
            }
        }

        /// <summary>
        /// Partial method hook; if no other declaration of the class implements it, the call in the
        /// setter does nothing.
        /// </summary>
        partial void OnFileFormatChanged();

        [AstXNameBinding("HasMultipleFiles", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool HasMultipleFiles
        {
            get { return _hasMultipleFiles; }
            set { SetValue(ref _hasMultipleFiles, value, "HasMultipleFiles", ref _hasMultipleFilesSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFlatFileConnectionNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FlatFileConnection";
        }

        /// <summary>
        /// Each recognized attribute is handled and returns at once; any other name falls through
        /// to the base parser, so these checks must stay ahead of the base call.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "FilePath")
            {
                ParseAttributeValue<string>(attribute, "FilePath", value => FilePath = value);
                return;
            }

            if (attribute.Name == "FileFormatName")
            {
                // Only the name is recorded here, as an unbound reference under the property name
                // FileFormat; BindReference is what later turns it into a format node.
                AddUnboundReference("FileFormat", attribute, context);
                return;
            }

            if (attribute.Name == "HasMultipleFiles")
            {
                ParseAttributeValue<bool>(attribute, "HasMultipleFiles", value => HasMultipleFiles = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// For FileFormat, looks the name up as a flat file format in the symbol table and assigns
        /// it through the setter, returning true when found.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "FileFormat")
            {
                AstFlatFileFormatNode referenceValue = LookupReference<AstFlatFileFormatNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    FileFormat = referenceValue;
                    return true;
                }
            }

            // When the lookup finds nothing, or for any other property name, the base class
            // receives the same arguments and decides the result.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Goes through the setter rather than the field, so SetReference and
            // OnFileFormatChanged still run; the base call follows for every property name.
            if (propertyName == "FileFormat")
            {
                FileFormat = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Writes the base attributes first, then FilePath, FileFormatName and HasMultipleFiles in
        /// that order; the last argument of each EmitAttribute is that attribute's default, null or
        /// false.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "FilePath", FilePath, null);
            // Written under FileFormatName, the same name ParseAttribute reads, so the emitted
            // Biml parses back into an unbound reference.
            EmitReferenceAttribute(builder, "FileFormatName", FileFormat);
            EmitAttribute(builder, "HasMultipleFiles", HasMultipleFiles, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // FilePath is judged by its set count rather than its value, whereas FileFormat is
            // judged only by being null.
            if (_filePathSetCount < 1)
            {
                ReportRequired(validationReporter, "FilePath");
            }
            if (FileFormat == null)
            {
                ReportRequired(validationReporter, "FileFormat");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Returns an empty node under the given parent carrying just the XML mapping names;
            // DuplicateInto is what fills in the properties.
            return new AstFlatFileConnectionNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFlatFileConnectionNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.FilePath = FilePath;
            // The format goes through DuplicateReference with the mapping of originals to
            // duplicates, while the path and flag are copied as they are.
            result.FileFormat = DuplicateReference(FileFormat, duplicateMapping);
            result.HasMultipleFiles = HasMultipleFiles;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstFlatFileConnectionNode)frameworkItem;
            FilePath = node.FilePath;
            // Replaces the count that the setter call just above passed to SetValue with the
            // source's own count, so Validate treats the merged path as assigned only if the
            // source's was.
            _filePathSetCount = node._filePathSetCount;
            // Takes the source's format object as is, unlike DuplicateInto, which maps it.
            FileFormat = node.FileFormat;
            HasMultipleFiles = node.HasMultipleFiles;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "FilePath", FilePath);
            EmitReferenceXml(propertyName, "FileFormat", "FileFormatName", FileFormat);
            EmitAttributeXml(propertyName, "HasMultipleFiles", HasMultipleFiles);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Looks a property up by name; unlisted names go to the base, so "FilePath" returns
            // the path string and an unknown name returns whatever the base returns.
            switch (propertyName)
            {
                case "FilePath":
                    return FilePath;
                case "FileFormat":
                    return FileFormat;
                case "HasMultipleFiles":
                    return HasMultipleFiles;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FilePath", FilePath, null);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "FileFormat", FileFormat);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "HasMultipleFiles", HasMultipleFiles, default(bool));
        }

        /// <summary>
        /// Gives false for null or another type before comparing; the path and flag use Equals, the
        /// format uses ReferenceStructureEquals, and the chain stops at the first difference.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstFlatFileConnectionNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(FilePath, node.FilePath)
                && ReferenceStructureEquals(FileFormat, node.FileFormat)
                && Equals(HasMultipleFiles, node.HasMultipleFiles);
        }
    }
}
