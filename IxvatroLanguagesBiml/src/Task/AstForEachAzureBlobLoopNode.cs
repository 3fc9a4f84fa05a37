/*
 * Models a Biml ForEachAzureBlobLoop element as an AstForEachLoopNode with a Connection reference,
 * a SearchRecursively flag and five strings: BlobPath, Container, FileNamePattern, TimeRangeFrom
 * and TimeRangeTo. Parsing maps each XML attribute to its property, except ConnectionName, which
 * is recorded unbound and resolved later by BindReference against a symbol table. The seven
 * properties are then carried, in the same alphabetical order in each override, through the Biml
 * attribute writer, XML, JSON, lookup by name, duplication, merge and structural comparison. Each
 * override calls the base class for inherited properties. Both time-range values stay as strings,
 * and nothing here parses or checks them.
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
    public partial class AstForEachAzureBlobLoopNode : AstForEachLoopNode
    {
        /// <summary>
        /// Backing field for BlobPath. Each property pairs its value field with an int field, and
        /// the setter passes both by ref to SetValue or SetReference.
        /// </summary>
        private string _blobPath;
        private int _blobPathSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private string _container;
        private int _containerSetCount;
        private string _fileNamePattern;
        private int _fileNamePatternSetCount;
        private bool _searchRecursively;
        private int _searchRecursivelySetCount;
        private string _timeRangeFrom;
        private int _timeRangeFromSetCount;
        private string _timeRangeTo;
        private int _timeRangeToSetCount;

        /// <summary>
        /// Only passes the parent to the base. All five strings start null and SearchRecursively
        /// starts false.
        /// </summary>
        public AstForEachAzureBlobLoopNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("BlobPath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobPath
        {
            get { return _blobPath; }
            set { SetValue(ref _blobPath, value, "BlobPath", ref _blobPathSetCount); }
        }

        /// <summary>
        /// Marked PropertyRole.Reference under the XML name ConnectionName. It is the only property
        /// whose XML value is a name resolved to another node, and the rest are Definition
        /// attributes.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // Unlike the other six setters, this one uses SetReference and then runs the
                // partial hook. If OnConnectionChanged has no implementation in another part of
                // the class, the call is removed by the language.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Called after every Connection assignment, including the null set in ForceNull and the
        /// sets in BindReference, DuplicateInto and MergeFrom.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("Container", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Container
        {
            get { return _container; }
            set { SetValue(ref _container, value, "Container", ref _containerSetCount); }
        }

        [AstXNameBinding("FileNamePattern", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileNamePattern
        {
            get { return _fileNamePattern; }
            set { SetValue(ref _fileNamePattern, value, "FileNamePattern", ref _fileNamePatternSetCount); }
        }

        [AstXNameBinding("SearchRecursively", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SearchRecursively
        {
            get { return _searchRecursively; }
            set { SetValue(ref _searchRecursively, value, "SearchRecursively", ref _searchRecursivelySetCount); }
        }

        /// <summary>
        /// Held as a string. No date parsing or ordering check against TimeRangeTo happens in this
        /// class.
        /// </summary>
        [AstXNameBinding("TimeRangeFrom", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TimeRangeFrom
        {
            get { return _timeRangeFrom; }
            set { SetValue(ref _timeRangeFrom, value, "TimeRangeFrom", ref _timeRangeFromSetCount); }
        }

        /// <summary>
        /// Returns null, the same default that GetBimlAttributeFragment and GetJson pass for
        /// TimeRangeFrom.
        /// </summary>
        public static string TimeRangeFromDefaultValue
        {
            get { return null; }
        }

        [AstXNameBinding("TimeRangeTo", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TimeRangeTo
        {
            get { return _timeRangeTo; }
            set { SetValue(ref _timeRangeTo, value, "TimeRangeTo", ref _timeRangeToSetCount); }
        }

        /// <summary>
        /// Returns null, matching the default passed for TimeRangeTo in the attribute and JSON
        /// writers.
        /// </summary>
        public static string TimeRangeToDefaultValue
        {
            get { return null; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachAzureBlobLoopNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Local name of the Biml XML element this node maps to.
            return "ForEachAzureBlobLoop";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Names compare as XName with no namespace and exact casing. An attribute that matches
            // none of the seven branches is handed to base.ParseAttribute at the end.
            if (attribute.Name == "BlobPath")
            {
                // The lambda assigns through the BlobPath setter, so values from XML take the same
                // SetValue path as values set in code.
                ParseAttributeValue<string>(attribute, "BlobPath", value => BlobPath = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // No lookup at parse time. The attribute is stored as an unbound reference under
                // the property name Connection, which BindReference later receives to resolve it.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "Container")
            {
                ParseAttributeValue<string>(attribute, "Container", value => Container = value);
                return;
            }

            if (attribute.Name == "FileNamePattern")
            {
                ParseAttributeValue<string>(attribute, "FileNamePattern", value => FileNamePattern = value);
                return;
            }

            if (attribute.Name == "SearchRecursively")
            {
                // The only attribute parsed as bool. The other six are strings or the reference.
                ParseAttributeValue<bool>(attribute, "SearchRecursively", value => SearchRecursively = value);
                return;
            }

            if (attribute.Name == "TimeRangeFrom")
            {
                // Parsed as a string like the others, so any text is accepted into TimeRangeFrom
                // without date conversion here.
                ParseAttributeValue<string>(attribute, "TimeRangeFrom", value => TimeRangeFrom = value);
                return;
            }

            if (attribute.Name == "TimeRangeTo")
            {
                ParseAttributeValue<string>(attribute, "TimeRangeTo", value => TimeRangeTo = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // Only the Connection property is resolved here. Any other name, or a lookup that
            // returns null, is passed to base.BindReference and its result returned.
            if (propertyName == "Connection")
            {
                // Looks the stored name up in the symbol table as an AstConnectionBaseNode. A null
                // result leaves Connection unchanged.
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
            if (propertyName == "Connection")
            {
                // Setting null through the setter also fires OnConnectionChanged. The base call
                // follows unconditionally, so it sees "Connection" as well.
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, then these seven in alphabetical order of
            // property name. The last argument is each default: null for the strings and false for
            // SearchRecursively.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BlobPath", BlobPath, null);
            // Written under ConnectionName, the same name ParseAttribute recognises, so output can
            // be parsed back into the reference.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "Container", Container, null);
            EmitAttribute(builder, "FileNamePattern", FileNamePattern, null);
            EmitAttribute(builder, "SearchRecursively", SearchRecursively, default(bool));
            EmitAttribute(builder, "TimeRangeFrom", TimeRangeFrom, null);
            EmitAttribute(builder, "TimeRangeTo", TimeRangeTo, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under the given parent with only the XmlMapping
            // property and element names copied. The seven property values are copied by
            // DuplicateInto.
            return new AstForEachAzureBlobLoopNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check. A wrong-typed target has already been
            // written by the base when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstForEachAzureBlobLoopNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.BlobPath = BlobPath;
            // Only Connection goes through DuplicateReference with the original-to-copy mapping.
            // The strings and the bool are copied by plain assignment, and strings are immutable,
            // so sharing them is harmless.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Container = Container;
            result.FileNamePattern = FileNamePattern;
            result.SearchRecursively = SearchRecursively;
            result.TimeRangeFrom = TimeRangeFrom;
            result.TimeRangeTo = TimeRangeTo;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a frameworkItem of another type throws InvalidCastException after the
            // base merge has run. unboundReferences and mergeBoundXObjects are used only by the
            // base.
            var node = (AstForEachAzureBlobLoopNode)frameworkItem;
            BlobPath = node.BlobPath;
            // The source's Connection object is assigned directly, with no remapping as in
            // DuplicateInto. Null values in the source overwrite this node's values for every
            // property.
            Connection = node.Connection;
            Container = node.Container;
            FileNamePattern = node.FileNamePattern;
            SearchRecursively = node.SearchRecursively;
            TimeRangeFrom = node.TimeRangeFrom;
            TimeRangeTo = node.TimeRangeTo;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each call receives the requested propertyName beside its own property name.
            // Connection also passes ConnectionName, its XML attribute name.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BlobPath", BlobPath);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "Container", Container);
            EmitAttributeXml(propertyName, "FileNamePattern", FileNamePattern);
            EmitAttributeXml(propertyName, "SearchRecursively", SearchRecursively);
            EmitAttributeXml(propertyName, "TimeRangeFrom", TimeRangeFrom);
            EmitAttributeXml(propertyName, "TimeRangeTo", TimeRangeTo);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact, case-sensitive match on the seven property names. SearchRecursively is
            // returned boxed as object, and unknown names go to the base.
            switch (propertyName)
            {
                case "BlobPath":
                    return BlobPath;
                case "Connection":
                    return Connection;
                case "Container":
                    return Container;
                case "FileNamePattern":
                    return FileNamePattern;
                case "SearchRecursively":
                    return SearchRecursively;
                case "TimeRangeFrom":
                    return TimeRangeFrom;
                case "TimeRangeTo":
                    return TimeRangeTo;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base call and all seven appends, so
            // each call sees the state the previous one left. overrideProperties, includeGuid,
            // includeScopedName, includeObjectType and includeEmptyCollections reach only the
            // base.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobPath", BlobPath, null);
            // The reference append receives includeNullValues but neither includeDefaultValues nor
            // a default value.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Container", Container, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileNamePattern", FileNamePattern, null);
            // SearchRecursively passes default(bool), which is false, as its default. The string
            // appends pass null, the same value the two static default properties return for the
            // time range.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SearchRecursively", SearchRecursively, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TimeRangeFrom", TimeRangeFrom, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TimeRangeTo", TimeRangeTo, null);
        }

        public override bool StructureEquals(object value)
        {
            // A null argument or one of another type becomes null and returns false before
            // base.StructureEquals is called.
            var node = value as AstForEachAzureBlobLoopNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Connection uses ReferenceStructureEquals and the other six use the two-argument
            // Equals. && stops at the first mismatch, in the same alphabetical order used
            // elsewhere.
            return Equals(BlobPath, node.BlobPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(Container, node.Container)
                && Equals(FileNamePattern, node.FileNamePattern)
                && Equals(SearchRecursively, node.SearchRecursively)
                && Equals(TimeRangeFrom, node.TimeRangeFrom)
                && Equals(TimeRangeTo, node.TimeRangeTo);
        }
    }
}
