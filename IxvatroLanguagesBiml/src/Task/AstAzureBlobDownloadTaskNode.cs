/*
 * Models a blob download task node with container, directory, file filter and local directory
 * strings, start and end time range values, and a Connection reference to a connection node.
 * String and DateTime attributes are converted during parsing, while ConnectionName is only
 * recorded as an unbound reference and later resolved by BindReference into an
 * AstConnectionBaseNode. Emission, duplication, merging, XML and JSON output, property lookup and
 * equality each handle the seven properties in the same alphabetical order on top of the base
 * class. Duplication maps Connection through the shared dictionary, while merging copies the
 * source's connection object directly.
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
    public partial class AstAzureBlobDownloadTaskNode : AstTaskNode
    {
        /// <summary>
        /// Backing fields in alphabetical order, each followed by the counter its property setter
        /// passes by reference to SetValue or SetReference.
        /// </summary>
        private string _blobContainer;
        private int _blobContainerSetCount;
        private string _blobDirectory;
        private int _blobDirectorySetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        /// <summary>
        /// DateTime fields start at default(DateTime), which is DateTime.MinValue, and that same
        /// value is the default given to EmitAttribute and AppendJsonValue for both time range
        /// properties.
        /// </summary>
        private DateTime _endTimeRange;
        private int _endTimeRangeSetCount;
        private string _fileFilter;
        private int _fileFilterSetCount;
        private string _localDirectory;
        private int _localDirectorySetCount;
        private DateTime _startTimeRange;
        private int _startTimeRangeSetCount;

        public AstAzureBlobDownloadTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// BlobContainer, BlobDirectory, FileFilter and LocalDirectory are plain strings that stay
        /// null until set, and null is the default they are emitted against.
        /// </summary>
        [AstXNameBinding("BlobContainer", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobContainer
        {
            get { return _blobContainer; }
            set { SetValue(ref _blobContainer, value, "BlobContainer", ref _blobContainerSetCount); }
        }

        [AstXNameBinding("BlobDirectory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobDirectory
        {
            get { return _blobDirectory; }
            set { SetValue(ref _blobDirectory, value, "BlobDirectory", ref _blobDirectorySetCount); }
        }

        /// <summary>
        /// Typed as AstConnectionBaseNode, so any node of that base type can be assigned; the XML
        /// attribute is ConnectionName, while every internal key uses Connection.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // OnConnectionChanged follows every assignment, including null from ForceNull, the
                // node found by BindReference and the values set by DuplicateInto and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("EndTimeRange", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DateTime EndTimeRange
        {
            get { return _endTimeRange; }
            set { SetValue(ref _endTimeRange, value, "EndTimeRange", ref _endTimeRangeSetCount); }
        }

        [AstXNameBinding("FileFilter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileFilter
        {
            get { return _fileFilter; }
            set { SetValue(ref _fileFilter, value, "FileFilter", ref _fileFilterSetCount); }
        }

        [AstXNameBinding("LocalDirectory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string LocalDirectory
        {
            get { return _localDirectory; }
            set { SetValue(ref _localDirectory, value, "LocalDirectory", ref _localDirectorySetCount); }
        }

        /// <summary>
        /// Set only through SetValue; when the StartTimeRange attribute never appears,
        /// ParseAttribute never assigns it and DateTime.MinValue stays in place, and the same holds
        /// for EndTimeRange.
        /// </summary>
        [AstXNameBinding("StartTimeRange", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DateTime StartTimeRange
        {
            get { return _startTimeRange; }
            set { SetValue(ref _startTimeRange, value, "StartTimeRange", ref _startTimeRangeSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base static; it gives the class name, while
        /// GetSchemaLocalName gives the element name AzureBlobDownloadTask.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureBlobDownloadTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AzureBlobDownloadTask";
        }

        /// <summary>
        /// Seven attribute names are checked in alphabetical order and each match returns at once;
        /// time values go through ParseAttributeValue&lt;DateTime&gt;, strings through the string
        /// version, and unknown names fall through to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "BlobContainer")
            {
                ParseAttributeValue<string>(attribute, "BlobContainer", value => BlobContainer = value);
                return;
            }

            if (attribute.Name == "BlobDirectory")
            {
                ParseAttributeValue<string>(attribute, "BlobDirectory", value => BlobDirectory = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // ConnectionName is not looked up yet; it is stored as an unbound reference under
                // "Connection", the propertyName that BindReference later matches.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "EndTimeRange")
            {
                ParseAttributeValue<DateTime>(attribute, "EndTimeRange", value => EndTimeRange = value);
                return;
            }

            if (attribute.Name == "FileFilter")
            {
                ParseAttributeValue<string>(attribute, "FileFilter", value => FileFilter = value);
                return;
            }

            if (attribute.Name == "LocalDirectory")
            {
                ParseAttributeValue<string>(attribute, "LocalDirectory", value => LocalDirectory = value);
                return;
            }

            if (attribute.Name == "StartTimeRange")
            {
                ParseAttributeValue<DateTime>(attribute, "StartTimeRange", value => StartTimeRange = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Binds only the Connection property: if LookupReference returns a node for the name, it
        /// is assigned, which fires OnConnectionChanged, and true is returned; a null result falls
        /// back to the base, whose answer is returned.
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
        /// Clears Connection when named, then always lets the base process the same name as well.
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

        /// <summary>
        /// Base attributes first, then the seven properties alphabetically; strings default to
        /// null, DateTimes to DateTime.MinValue, and the reference is written by name as
        /// ConnectionName.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BlobContainer", BlobContainer, null);
            EmitAttribute(builder, "BlobDirectory", BlobDirectory, null);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "EndTimeRange", EndTimeRange, default(DateTime));
            EmitAttribute(builder, "FileFilter", FileFilter, null);
            EmitAttribute(builder, "LocalDirectory", LocalDirectory, null);
            EmitAttribute(builder, "StartTimeRange", StartTimeRange, default(DateTime));
        }

        /// <summary>
        /// Empty node under parentItem with just the XML property and element names; DuplicateInto
        /// must follow to fill in the seven properties.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAzureBlobDownloadTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first, then a target that is null or not this type raises
            // ArgumentException. Values are copied directly; only Connection passes through
            // DuplicateReference with duplicateMapping.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAzureBlobDownloadTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.BlobContainer = BlobContainer;
            result.BlobDirectory = BlobDirectory;
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.EndTimeRange = EndTimeRange;
            result.FileFilter = FileFilter;
            result.LocalDirectory = LocalDirectory;
            result.StartTimeRange = StartTimeRange;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast, so a different node type throws InvalidCastException; all seven
            // properties are overwritten from the source, and Connection takes the source's node
            // object as it is.
            var node = (AstAzureBlobDownloadTaskNode)frameworkItem;
            BlobContainer = node.BlobContainer;
            BlobDirectory = node.BlobDirectory;
            Connection = node.Connection;
            EndTimeRange = node.EndTimeRange;
            FileFilter = node.FileFilter;
            LocalDirectory = node.LocalDirectory;
            StartTimeRange = node.StartTimeRange;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The requested propertyName is offered to the base and to each of the seven emit
            // calls; the reference call also carries ConnectionName as the attribute it is written
            // under.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BlobContainer", BlobContainer);
            EmitAttributeXml(propertyName, "BlobDirectory", BlobDirectory);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "EndTimeRange", EndTimeRange);
            EmitAttributeXml(propertyName, "FileFilter", FileFilter);
            EmitAttributeXml(propertyName, "LocalDirectory", LocalDirectory);
            EmitAttributeXml(propertyName, "StartTimeRange", StartTimeRange);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Case-sensitive switch from property name to value; the two DateTime values come back
            // boxed, Connection as the node itself, and any other name goes to the base.
            switch (propertyName)
            {
                case "BlobContainer":
                    return BlobContainer;
                case "BlobDirectory":
                    return BlobDirectory;
                case "Connection":
                    return Connection;
                case "EndTimeRange":
                    return EndTimeRange;
                case "FileFilter":
                    return FileFilter;
                case "LocalDirectory":
                    return LocalDirectory;
                case "StartTimeRange":
                    return StartTimeRange;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // After the base properties, the seven are appended alphabetically; the reference uses
            // AppendJsonReference, which is not given includeDefaultValues, while the values pass
            // null or default(DateTime) as their defaults.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobContainer", BlobContainer, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobDirectory", BlobDirectory, null);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EndTimeRange", EndTimeRange, default(DateTime));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileFilter", FileFilter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LocalDirectory", LocalDirectory, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StartTimeRange", StartTimeRange, default(DateTime));
        }

        public override bool StructureEquals(object value)
        {
            // False for null or another type; otherwise the base and every property must match,
            // strings ordinally and the reference through ReferenceStructureEquals. DateTime
            // equality compares ticks only, so two time values with equal ticks but a different
            // Kind count as equal.
            var node = value as AstAzureBlobDownloadTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(BlobContainer, node.BlobContainer)
                && Equals(BlobDirectory, node.BlobDirectory)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(EndTimeRange, node.EndTimeRange)
                && Equals(FileFilter, node.FileFilter)
                && Equals(LocalDirectory, node.LocalDirectory)
                && Equals(StartTimeRange, node.StartTimeRange);
        }
    }
}
