/*
 * Models a Hadoop file-system task node with eight value properties: an operation, source and
 * destination paths and file types, recursion and overwrite flags, and a timeout. It also holds
 * two connection references. Parsing records FileConnectionName and HadoopConnectionName as
 * unbound references under the property names FileConnection and HadoopConnection, and
 * BindReference later resolves them through the symbol table. All other attributes are converted
 * directly to string, bool, int or enum values. BIML, XML and JSON output, duplication, merging,
 * lookup by name and structural comparison process the properties in one alphabetical order after
 * the task base. Only the two reference setters call change hooks.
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
    public partial class AstHadoopFileSystemTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each field is paired with a set counter that is passed by ref to SetValue or
        /// SetReference and read nowhere else in this file.
        /// </summary>
        private string _destinationFilePath;
        private int _destinationFilePathSetCount;
        private string _destinationHadoopFileType;
        private int _destinationHadoopFileTypeSetCount;
        /// <summary>
        /// Typed to file connection nodes, so only that node type can be bound or assigned here.
        /// </summary>
        private AstFileConnectionNode _fileConnection;
        private int _fileConnectionSetCount;
        /// <summary>
        /// Typed as the connection base node, so any node derived from it can be assigned.
        /// FileConnection, by contrast, requires the file connection type.
        /// </summary>
        private AstConnectionBaseNode _hadoopConnection;
        private int _hadoopConnectionSetCount;
        /// <summary>
        /// Both bool flags start false; false is also the default handed to the emitters.
        /// </summary>
        private bool _isRecursive;
        private int _isRecursiveSetCount;
        /// <summary>
        /// Holds the zero value of HadoopFileSystemOperationType until set.
        /// </summary>
        private HadoopFileSystemOperationType _operation;
        private int _operationSetCount;
        private bool _overwriteDestination;
        private int _overwriteDestinationSetCount;
        private string _sourceFilePath;
        private int _sourceFilePathSetCount;
        private string _sourceHadoopFileType;
        private int _sourceHadoopFileTypeSetCount;
        /// <summary>
        /// Stays 0 unless set, which matches TimeoutInMinutesDefaultValue.
        /// </summary>
        private int _timeoutInMinutes;
        private int _timeoutInMinutesSetCount;

        /// <summary>
        /// The constructor body is empty, so every field starts at its type default: null, false or
        /// 0.
        /// </summary>
        public AstHadoopFileSystemTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DestinationFilePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DestinationFilePath
        {
            get { return _destinationFilePath; }
            set { SetValue(ref _destinationFilePath, value, "DestinationFilePath", ref _destinationFilePathSetCount); }
        }

        [AstXNameBinding("DestinationHadoopFileType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DestinationHadoopFileType
        {
            get { return _destinationHadoopFileType; }
            set { SetValue(ref _destinationHadoopFileType, value, "DestinationHadoopFileType", ref _destinationHadoopFileTypeSetCount); }
        }

        /// <summary>
        /// The markup attribute carries a Name suffix while the property does not. Parsing,
        /// binding, XML output and ForceNull each use the matching form of the name.
        /// </summary>
        [AstXNameBinding("FileConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstFileConnectionNode FileConnection
        {
            get { return _fileConnection; }
            set
            {
                // The hook is called after SetReference on every assignment, including those from
                // binding, ForceNull, duplication and merging.
                SetReference(ref _fileConnection, value, "FileConnection", ref _fileConnectionSetCount);
                OnFileConnectionChanged();
            }
        }

        /// <summary>
        /// If no implementing declaration exists, the compiler removes the call in the setter.
        /// </summary>
        partial void OnFileConnectionChanged();

        [AstXNameBinding("HadoopConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode HadoopConnection
        {
            get { return _hadoopConnection; }
            set
            {
                // This setter follows the same order as FileConnection: SetReference first, then
                // the hook.
                SetReference(ref _hadoopConnection, value, "HadoopConnection", ref _hadoopConnectionSetCount);
                OnHadoopConnectionChanged();
            }
        }

        /// <summary>
        /// Removed by the compiler when no implementing declaration exists.
        /// </summary>
        partial void OnHadoopConnectionChanged();

        [AstXNameBinding("IsRecursive", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsRecursive
        {
            get { return _isRecursive; }
            // The value setters hand field and counter to SetValue and call no hook.
            set { SetValue(ref _isRecursive, value, "IsRecursive", ref _isRecursiveSetCount); }
        }

        [AstXNameBinding("Operation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public HadoopFileSystemOperationType Operation
        {
            get { return _operation; }
            set { SetValue(ref _operation, value, "Operation", ref _operationSetCount); }
        }

        [AstXNameBinding("OverwriteDestination", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool OverwriteDestination
        {
            get { return _overwriteDestination; }
            set { SetValue(ref _overwriteDestination, value, "OverwriteDestination", ref _overwriteDestinationSetCount); }
        }

        [AstXNameBinding("SourceFilePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SourceFilePath
        {
            get { return _sourceFilePath; }
            set { SetValue(ref _sourceFilePath, value, "SourceFilePath", ref _sourceFilePathSetCount); }
        }

        [AstXNameBinding("SourceHadoopFileType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SourceHadoopFileType
        {
            get { return _sourceHadoopFileType; }
            set { SetValue(ref _sourceHadoopFileType, value, "SourceHadoopFileType", ref _sourceHadoopFileTypeSetCount); }
        }

        [AstXNameBinding("TimeoutInMinutes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TimeoutInMinutes
        {
            get { return _timeoutInMinutes; }
            set { SetValue(ref _timeoutInMinutes, value, "TimeoutInMinutes", ref _timeoutInMinutesSetCount); }
        }

        /// <summary>
        /// Always returns 0, the same value that GetBimlAttributeFragment and GetJson pass as the
        /// default for TimeoutInMinutes. Changing one without the others makes them disagree.
        /// </summary>
        public static int TimeoutInMinutesDefaultValue
        {
            get { return default(int); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstHadoopFileSystemTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name used in markup differs from the class name that
            // FriendlyTypeNameStatic returns.
            return "HadoopFileSystemTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Comparing an XName to a string converts the string to an XName with no namespace, so
            // only un-namespaced attributes match.
            if (attribute.Name == "DestinationFilePath")
            {
                ParseAttributeValue<string>(attribute, "DestinationFilePath", value => DestinationFilePath = value);
                return;
            }

            if (attribute.Name == "DestinationHadoopFileType")
            {
                ParseAttributeValue<string>(attribute, "DestinationHadoopFileType", value => DestinationHadoopFileType = value);
                return;
            }

            if (attribute.Name == "FileConnectionName")
            {
                // Parsing does not resolve the connection. The attribute is queued under the
                // property name that BindReference tests, and that name must stay identical in
                // both places.
                AddUnboundReference("FileConnection", attribute, context);
                return;
            }

            if (attribute.Name == "HadoopConnectionName")
            {
                // Queued under "HadoopConnection", the exact name BindReference checks.
                AddUnboundReference("HadoopConnection", attribute, context);
                return;
            }

            if (attribute.Name == "IsRecursive")
            {
                // The text is converted to bool. An absent attribute leaves false.
                ParseAttributeValue<bool>(attribute, "IsRecursive", value => IsRecursive = value);
                return;
            }

            if (attribute.Name == "Operation")
            {
                // The text is converted to the enum. An absent attribute leaves the zero value.
                ParseAttributeValue<HadoopFileSystemOperationType>(attribute, "Operation", value => Operation = value);
                return;
            }

            if (attribute.Name == "OverwriteDestination")
            {
                ParseAttributeValue<bool>(attribute, "OverwriteDestination", value => OverwriteDestination = value);
                return;
            }

            if (attribute.Name == "SourceFilePath")
            {
                ParseAttributeValue<string>(attribute, "SourceFilePath", value => SourceFilePath = value);
                return;
            }

            if (attribute.Name == "SourceHadoopFileType")
            {
                ParseAttributeValue<string>(attribute, "SourceHadoopFileType", value => SourceHadoopFileType = value);
                return;
            }

            if (attribute.Name == "TimeoutInMinutes")
            {
                // The text is converted to int. This class applies no range check, so zero or
                // negative timeouts are passed to the setter as parsed.
                ParseAttributeValue<int>(attribute, "TimeoutInMinutes", value => TimeoutInMinutes = value);
                return;
            }

            // Any attribute not named above goes to the task base.
            base.ParseAttribute(attribute, context);
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "FileConnection")
            {
                // The lookup is typed to the property's own type.
                AstFileConnectionNode referenceValue = LookupReference<AstFileConnectionNode>(symbolTable, value);
                // On a null result the method does not return. It falls past the next test, which
                // cannot match this name, and reaches the base call.
                if (referenceValue != null)
                {
                    FileConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "HadoopConnection")
            {
                // This lookup is typed to the connection base node, matching the property's wider
                // type.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    HadoopConnection = referenceValue;
                    return true;
                }
            }

            // Reached for unknown property names and for both failed lookups.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // The two tests are independent, but propertyName can equal at most one of them, so at
            // most one reference is cleared. base.ForceNull runs in every case.
            if (propertyName == "FileConnection")
            {
                FileConnection = null;
            }

            if (propertyName == "HadoopConnection")
            {
                HadoopConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base attributes come first, then this class's attributes in alphabetical order.
            // References are emitted with their Name-suffixed attribute names.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DestinationFilePath", DestinationFilePath, null);
            EmitAttribute(builder, "DestinationHadoopFileType", DestinationHadoopFileType, null);
            EmitReferenceAttribute(builder, "FileConnectionName", FileConnection);
            EmitReferenceAttribute(builder, "HadoopConnectionName", HadoopConnection);
            EmitAttribute(builder, "IsRecursive", IsRecursive, default(bool));
            EmitAttribute(builder, "Operation", Operation, default(HadoopFileSystemOperationType));
            EmitAttribute(builder, "OverwriteDestination", OverwriteDestination, default(bool));
            EmitAttribute(builder, "SourceFilePath", SourceFilePath, null);
            EmitAttribute(builder, "SourceHadoopFileType", SourceHadoopFileType, null);
            // 0 is passed here, the same value that TimeoutInMinutesDefaultValue returns.
            EmitAttribute(builder, "TimeoutInMinutes", TimeoutInMinutes, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates a node of this type that keeps only the XML mapping names. All ten
            // properties are filled in by DuplicateInto.
            return new AstHadoopFileSystemTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target is partly written before
            // the ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstHadoopFileSystemTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.DestinationFilePath = DestinationFilePath;
            result.DestinationHadoopFileType = DestinationHadoopFileType;
            // Only the two references pass through DuplicateReference with the mapping. The
            // strings, flags, enum and int are assigned directly.
            result.FileConnection = DuplicateReference(FileConnection, duplicateMapping);
            result.HadoopConnection = DuplicateReference(HadoopConnection, duplicateMapping);
            result.IsRecursive = IsRecursive;
            result.Operation = Operation;
            result.OverwriteDestination = OverwriteDestination;
            result.SourceFilePath = SourceFilePath;
            result.SourceHadoopFileType = SourceHadoopFileType;
            result.TimeoutInMinutes = TimeoutInMinutes;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of another type throws InvalidCastException.
            var node = (AstHadoopFileSystemTaskNode)frameworkItem;
            DestinationFilePath = node.DestinationFilePath;
            DestinationHadoopFileType = node.DestinationHadoopFileType;
            // The same connection node objects are assigned, not duplicates. Each assignment still
            // runs its change hook.
            FileConnection = node.FileConnection;
            HadoopConnection = node.HadoopConnection;
            IsRecursive = node.IsRecursive;
            Operation = node.Operation;
            OverwriteDestination = node.OverwriteDestination;
            SourceFilePath = node.SourceFilePath;
            SourceHadoopFileType = node.SourceHadoopFileType;
            TimeoutInMinutes = node.TimeoutInMinutes;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The requested propertyName is passed to each helper together with that helper's own
            // property name. References pass both the property name and the attribute name.
            EmitAttributeXml(propertyName, "DestinationFilePath", DestinationFilePath);
            EmitAttributeXml(propertyName, "DestinationHadoopFileType", DestinationHadoopFileType);
            EmitReferenceXml(propertyName, "FileConnection", "FileConnectionName", FileConnection);
            EmitReferenceXml(propertyName, "HadoopConnection", "HadoopConnectionName", HadoopConnection);
            EmitAttributeXml(propertyName, "IsRecursive", IsRecursive);
            EmitAttributeXml(propertyName, "Operation", Operation);
            EmitAttributeXml(propertyName, "OverwriteDestination", OverwriteDestination);
            EmitAttributeXml(propertyName, "SourceFilePath", SourceFilePath);
            EmitAttributeXml(propertyName, "SourceHadoopFileType", SourceHadoopFileType);
            EmitAttributeXml(propertyName, "TimeoutInMinutes", TimeoutInMinutes);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Known names return the field value, with bools, enum and int boxed. Unknown names go
            // to the task base.
            switch (propertyName)
            {
                case "DestinationFilePath":
                    return DestinationFilePath;
                case "DestinationHadoopFileType":
                    return DestinationHadoopFileType;
                case "FileConnection":
                    return FileConnection;
                case "HadoopConnection":
                    return HadoopConnection;
                case "IsRecursive":
                    return IsRecursive;
                case "Operation":
                    return Operation;
                case "OverwriteDestination":
                    return OverwriteDestination;
                case "SourceFilePath":
                    return SourceFilePath;
                case "SourceHadoopFileType":
                    return SourceHadoopFileType;
                case "TimeoutInMinutes":
                    return TimeoutInMinutes;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by ref through the base call and each of the ten
            // appends.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DestinationFilePath", DestinationFilePath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DestinationHadoopFileType", DestinationHadoopFileType, null);
            // References use AppendJsonReference, which takes no includeDefaultValues or default
            // argument, unlike the value appends.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "FileConnection", FileConnection);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "HadoopConnection", HadoopConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsRecursive", IsRecursive, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Operation", Operation, default(HadoopFileSystemOperationType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OverwriteDestination", OverwriteDestination, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceFilePath", SourceFilePath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceHadoopFileType", SourceHadoopFileType, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TimeoutInMinutes", TimeoutInMinutes, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstHadoopFileSystemTaskNode;
            // The as-cast also accepts subclasses. A null, other-typed or base-unequal value
            // returns false before this class's properties are compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // References are compared with ReferenceStructureEquals and all other values with the
            // two-argument Equals, in alphabetical order, stopping at the first mismatch.
            return Equals(DestinationFilePath, node.DestinationFilePath)
                && Equals(DestinationHadoopFileType, node.DestinationHadoopFileType)
                && ReferenceStructureEquals(FileConnection, node.FileConnection)
                && ReferenceStructureEquals(HadoopConnection, node.HadoopConnection)
                && Equals(IsRecursive, node.IsRecursive)
                && Equals(Operation, node.Operation)
                && Equals(OverwriteDestination, node.OverwriteDestination)
                && Equals(SourceFilePath, node.SourceFilePath)
                && Equals(SourceHadoopFileType, node.SourceHadoopFileType)
                && Equals(TimeoutInMinutes, node.TimeoutInMinutes);
        }
    }
}
