/*
 * Holds the package node's own settings and its four child collections, and moves them between
 * Biml markup, the object model, JSON and copies of the node. Attributes reach the backing fields
 * through ParseAttribute and the property setters, and child elements fill the collections through
 * ParseChild. The fragment, XML, JSON, property-lookup and equality methods read the same fields
 * back out. DuplicateHusk and DuplicateInto together copy a node, and MergeFrom overwrites this
 * node from another. The two file names are stored raw and derived from Name on read, so each
 * method picks either the raw field or the derived value.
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
    public partial class AstPackageNode : AstContainerTaskBaseNode
    {
        /// <summary>
        /// The initial value here is this setting's default. The same value is passed as the
        /// default to EmitAttribute in GetBimlAttributeFragment and to AppendJsonValue in GetJson.
        /// Changing the initializer without those two calls makes a new node's starting value
        /// disagree with the default the writers compare against.
        /// </summary>
        private ProtectionLevel _protectionLevel = ProtectionLevel.EncryptSensitiveWithUserKey;
        /// <summary>
        /// Each value field has a companion counter, passed by ref to SetValue together with the
        /// value whenever the property setter runs. Code that assigns a value field directly leaves
        /// its counter untouched, as DuplicateInto and MergeFrom do for the two file-name fields.
        /// </summary>
        private int _protectionLevelSetCount;
        /// <summary>
        /// No initializer, so a new node starts with a null password, and null is also the default
        /// passed for it to the Biml and JSON writers.
        /// </summary>
        private string _packagePassword;
        private int _packagePasswordSetCount;
        /// <summary>
        /// The three version numbers have no initializer and start at 0, which is the default(int)
        /// passed for each of them to the writers.
        /// </summary>
        private int _versionMajor;
        private int _versionMajorSetCount;
        private int _versionMinor;
        private int _versionMinorSetCount;
        private int _versionBuild;
        private int _versionBuildSetCount;
        /// <summary>
        /// Starts at default(Guid), the same value VersionGuidDefaultValue returns and the default
        /// given for this setting to the writers.
        /// </summary>
        private Guid _versionGuid;
        private int _versionGuidSetCount;
        private string _creatorName;
        private int _creatorNameSetCount;
        private string _creatorComputerName;
        private int _creatorComputerNameSetCount;
        /// <summary>
        /// Starts at default(DateTime), which is also the default passed for CreationDate in
        /// GetBimlAttributeFragment and GetJson.
        /// </summary>
        private DateTime _creationDate;
        private int _creationDateSetCount;
        /// <summary>
        /// -1 is the starting value and also the default handed to EmitAttribute and
        /// AppendJsonValue for this setting, so the three must be changed together.
        /// </summary>
        private int _maxConcurrentExecutables = -1;
        private int _maxConcurrentExecutablesSetCount;
        /// <summary>
        /// Starts at Default, matching the default argument for PriorityClass in
        /// GetBimlAttributeFragment and GetJson.
        /// </summary>
        private PackagePriorityClass _priorityClass = PackagePriorityClass.Default;
        private int _priorityClassSetCount;
        /// <summary>
        /// Starts at Never, the value the Biml and JSON writers are told is this setting's default.
        /// </summary>
        private CheckpointUsage _checkpointUsage = CheckpointUsage.Never;
        private int _checkpointUsageSetCount;
        private bool _saveCheckpoints;
        private int _saveCheckpointsSetCount;
        private string _checkpointFileName;
        private int _checkpointFileNameSetCount;
        private bool _disablePackageConfigurations;
        private int _disablePackageConfigurationsSetCount;
        private bool _suppressConfigurationWarnings;
        private int _suppressConfigurationWarningsSetCount;
        private string _ssisPackageType;
        private int _ssisPackageTypeSetCount;
        private string _ssisVersionComments;
        private int _ssisVersionCommentsSetCount;
        /// <summary>
        /// Null means no file name was set, and the PackageFileName getter then derives one from
        /// Name. The raw field is what gets written to Biml and XML and what DuplicateInto and
        /// MergeFrom copy, so a name that was never set stays unset in the output and in copies.
        /// </summary>
        private string _packageFileName;
        private int _packageFileNameSetCount;
        /// <summary>
        /// Same scheme as the package file name: null means the getter derives the name from Name
        /// with the project extension.
        /// </summary>
        private string _projectFileName;
        private int _projectFileNameSetCount;
        /// <summary>
        /// The four collection fields are assigned only in the constructor and are exposed through
        /// get-only properties, so callers change their contents but cannot swap the collection
        /// objects.
        /// </summary>
        private VulcanCollection<AstConnectionReferenceNode> _connections;
        private VulcanCollection<AstPackageConfigurationNode> _packageConfigurations;
        private VulcanCollection<AstAttachedFileNode> _relatedFiles;
        private VulcanCollection<AstParameterNode> _parameters;

        /// <summary>
        /// DuplicateHusk builds nodes through this constructor, so a husk already owns its four
        /// collections before DuplicateInto copies items into them.
        /// </summary>
        public AstPackageNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name given to CreateCollection matches the key used for the same collection in
            // GetPropertyValue, GetJson and the Biml wrapper element in ParseChild, for example
            // "Connections".
            _connections = CreateCollection<AstConnectionReferenceNode>("Connections");
            _packageConfigurations = CreateCollection<AstPackageConfigurationNode>("PackageConfigurations");
            _relatedFiles = CreateCollection<AstAttachedFileNode>("RelatedFiles");
            _parameters = CreateCollection<AstParameterNode>("Parameters");
        }

        /// <summary>
        /// The binding names the Biml attribute. The same literal also appears in ParseAttribute,
        /// GetBimlAttributeFragment, EmitXmlForProperty, GetPropertyValue, GetJson and the SetValue
        /// call, so renaming a setting means changing every one of them.
        /// </summary>
        [AstXNameBinding("ProtectionLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ProtectionLevel ProtectionLevel
        {
            get { return _protectionLevel; }
            // Every scalar setter here has this shape: SetValue receives the backing field and the
            // companion counter by ref, plus the new value and the property name.
            set { SetValue(ref _protectionLevel, value, "ProtectionLevel", ref _protectionLevelSetCount); }
        }

        [AstXNameBinding("PackagePassword", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PackagePassword
        {
            get { return _packagePassword; }
            set { SetValue(ref _packagePassword, value, "PackagePassword", ref _packagePasswordSetCount); }
        }

        [AstXNameBinding("VersionMajor", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionMajor
        {
            get { return _versionMajor; }
            set { SetValue(ref _versionMajor, value, "VersionMajor", ref _versionMajorSetCount); }
        }

        [AstXNameBinding("VersionMinor", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionMinor
        {
            get { return _versionMinor; }
            set { SetValue(ref _versionMinor, value, "VersionMinor", ref _versionMinorSetCount); }
        }

        [AstXNameBinding("VersionBuild", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int VersionBuild
        {
            get { return _versionBuild; }
            set { SetValue(ref _versionBuild, value, "VersionBuild", ref _versionBuildSetCount); }
        }

        [AstXNameBinding("VersionGuid", PropertyRole.Definition, SchemaType.Attribute, false)]
        public Guid VersionGuid
        {
            get { return _versionGuid; }
            set { SetValue(ref _versionGuid, value, "VersionGuid", ref _versionGuidSetCount); }
        }

        /// <summary>
        /// Returns default(Guid), the same value the writers use as this setting's default and the
        /// value a new node holds, since _versionGuid has no initializer.
        /// </summary>
        public static Guid VersionGuidDefaultValue
        {
            get { return default(Guid); }
        }

        [AstXNameBinding("CreatorName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CreatorName
        {
            get { return _creatorName; }
            set { SetValue(ref _creatorName, value, "CreatorName", ref _creatorNameSetCount); }
        }

        [AstXNameBinding("CreatorComputerName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CreatorComputerName
        {
            get { return _creatorComputerName; }
            set { SetValue(ref _creatorComputerName, value, "CreatorComputerName", ref _creatorComputerNameSetCount); }
        }

        [AstXNameBinding("CreationDate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { SetValue(ref _creationDate, value, "CreationDate", ref _creationDateSetCount); }
        }

        [AstXNameBinding("MaxConcurrentExecutables", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaxConcurrentExecutables
        {
            get { return _maxConcurrentExecutables; }
            set { SetValue(ref _maxConcurrentExecutables, value, "MaxConcurrentExecutables", ref _maxConcurrentExecutablesSetCount); }
        }

        [AstXNameBinding("PriorityClass", PropertyRole.Definition, SchemaType.Attribute, false)]
        public PackagePriorityClass PriorityClass
        {
            get { return _priorityClass; }
            set { SetValue(ref _priorityClass, value, "PriorityClass", ref _priorityClassSetCount); }
        }

        [AstXNameBinding("CheckpointUsage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public CheckpointUsage CheckpointUsage
        {
            get { return _checkpointUsage; }
            set { SetValue(ref _checkpointUsage, value, "CheckpointUsage", ref _checkpointUsageSetCount); }
        }

        [AstXNameBinding("SaveCheckpoints", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SaveCheckpoints
        {
            get { return _saveCheckpoints; }
            set { SetValue(ref _saveCheckpoints, value, "SaveCheckpoints", ref _saveCheckpointsSetCount); }
        }

        [AstXNameBinding("CheckpointFileName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CheckpointFileName
        {
            get { return _checkpointFileName; }
            set { SetValue(ref _checkpointFileName, value, "CheckpointFileName", ref _checkpointFileNameSetCount); }
        }

        [AstXNameBinding("DisablePackageConfigurations", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DisablePackageConfigurations
        {
            get { return _disablePackageConfigurations; }
            set { SetValue(ref _disablePackageConfigurations, value, "DisablePackageConfigurations", ref _disablePackageConfigurationsSetCount); }
        }

        [AstXNameBinding("SuppressConfigurationWarnings", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SuppressConfigurationWarnings
        {
            get { return _suppressConfigurationWarnings; }
            set { SetValue(ref _suppressConfigurationWarnings, value, "SuppressConfigurationWarnings", ref _suppressConfigurationWarningsSetCount); }
        }

        [AstXNameBinding("SsisPackageType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SsisPackageType
        {
            get { return _ssisPackageType; }
            set { SetValue(ref _ssisPackageType, value, "SsisPackageType", ref _ssisPackageTypeSetCount); }
        }

        [AstXNameBinding("SsisVersionComments", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SsisVersionComments
        {
            get { return _ssisVersionComments; }
            set { SetValue(ref _ssisVersionComments, value, "SsisVersionComments", ref _ssisVersionCommentsSetCount); }
        }

        [AstXNameBinding("PackageFileName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PackageFileName
        {
            // When no name was set, the result is Name plus ".dtsx": a package named LoadSales
            // reads as "LoadSales.dtsx", and renaming the package renames the file. C#
            // concatenation treats a null Name as empty, so this getter never returns null; with a
            // null Name it gives ".dtsx". PackageRelativePath combines this value with the package
            // folder.
            get { return _packageFileName ?? Name + ".dtsx"; }
            set { SetValue(ref _packageFileName, value, "PackageFileName", ref _packageFileNameSetCount); }
        }

        [AstXNameBinding("ProjectFileName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ProjectFileName
        {
            // Same fallback with ".dtproj": LoadSales gives "LoadSales.dtproj".
            // ProjectRelativePath uses this name only when no package project lists this package;
            // otherwise it takes that project's path.
            get { return _projectFileName ?? Name + ".dtproj"; }
            set { SetValue(ref _projectFileName, value, "ProjectFileName", ref _projectFileNameSetCount); }
        }

        /// <summary>
        /// Items are bound as Connection child elements, while ParseChild expects them inside a
        /// Connections wrapper element.
        /// </summary>
        [AstXNameBinding("Connection", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstConnectionReferenceNode> Connections
        {
            get { return _connections; }
        }

        [AstXNameBinding("PackageConfiguration", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPackageConfigurationNode> PackageConfigurations
        {
            get { return _packageConfigurations; }
        }

        /// <summary>
        /// The items are bound as AttachedFile elements, while the collection, its wrapper element
        /// in ParseChild and its JSON key are all named RelatedFiles.
        /// </summary>
        [AstXNameBinding("AttachedFile", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAttachedFileNode> RelatedFiles
        {
            get { return _relatedFiles; }
        }

        [AstXNameBinding("Parameter", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstParameterNode> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// The new modifier hides the inherited static member of the same name; being static, the
        /// one used is fixed by the type named at the call site, not by the runtime type of any
        /// node.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstPackageNode"; }
        }

        /// <summary>
        /// "Package" is the local element name reported for this node type.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Package";
        }

        /// <summary>
        /// Each recognised attribute is handled by its own block, which returns at once, and
        /// anything unmatched falls through to the base class. The tests rely on XName's implicit
        /// conversion from string, which makes a name with no namespace, so only unqualified
        /// attributes match. Every lambda assigns through the public setter, so parsed values take
        /// the same SetValue path as values set in code.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ProtectionLevel")
            {
                // The type argument tells ParseAttributeValue what to convert the text to, here
                // the ProtectionLevel enum, and the lambda stores the converted value.
                ParseAttributeValue<ProtectionLevel>(attribute, "ProtectionLevel", value => ProtectionLevel = value);
                return;
            }

            if (attribute.Name == "PackagePassword")
            {
                ParseAttributeValue<string>(attribute, "PackagePassword", value => PackagePassword = value);
                return;
            }

            if (attribute.Name == "VersionMajor")
            {
                ParseAttributeValue<int>(attribute, "VersionMajor", value => VersionMajor = value);
                return;
            }

            if (attribute.Name == "VersionMinor")
            {
                ParseAttributeValue<int>(attribute, "VersionMinor", value => VersionMinor = value);
                return;
            }

            if (attribute.Name == "VersionBuild")
            {
                ParseAttributeValue<int>(attribute, "VersionBuild", value => VersionBuild = value);
                return;
            }

            if (attribute.Name == "VersionGuid")
            {
                ParseAttributeValue<Guid>(attribute, "VersionGuid", value => VersionGuid = value);
                return;
            }

            if (attribute.Name == "CreatorName")
            {
                ParseAttributeValue<string>(attribute, "CreatorName", value => CreatorName = value);
                return;
            }

            if (attribute.Name == "CreatorComputerName")
            {
                ParseAttributeValue<string>(attribute, "CreatorComputerName", value => CreatorComputerName = value);
                return;
            }

            if (attribute.Name == "CreationDate")
            {
                ParseAttributeValue<DateTime>(attribute, "CreationDate", value => CreationDate = value);
                return;
            }

            if (attribute.Name == "MaxConcurrentExecutables")
            {
                ParseAttributeValue<int>(attribute, "MaxConcurrentExecutables", value => MaxConcurrentExecutables = value);
                return;
            }

            if (attribute.Name == "PriorityClass")
            {
                ParseAttributeValue<PackagePriorityClass>(attribute, "PriorityClass", value => PriorityClass = value);
                return;
            }

            if (attribute.Name == "CheckpointUsage")
            {
                ParseAttributeValue<CheckpointUsage>(attribute, "CheckpointUsage", value => CheckpointUsage = value);
                return;
            }

            if (attribute.Name == "SaveCheckpoints")
            {
                ParseAttributeValue<bool>(attribute, "SaveCheckpoints", value => SaveCheckpoints = value);
                return;
            }

            if (attribute.Name == "CheckpointFileName")
            {
                ParseAttributeValue<string>(attribute, "CheckpointFileName", value => CheckpointFileName = value);
                return;
            }

            if (attribute.Name == "DisablePackageConfigurations")
            {
                ParseAttributeValue<bool>(attribute, "DisablePackageConfigurations", value => DisablePackageConfigurations = value);
                return;
            }

            if (attribute.Name == "SuppressConfigurationWarnings")
            {
                ParseAttributeValue<bool>(attribute, "SuppressConfigurationWarnings", value => SuppressConfigurationWarnings = value);
                return;
            }

            if (attribute.Name == "SsisPackageType")
            {
                ParseAttributeValue<string>(attribute, "SsisPackageType", value => SsisPackageType = value);
                return;
            }

            if (attribute.Name == "SsisVersionComments")
            {
                ParseAttributeValue<string>(attribute, "SsisVersionComments", value => SsisVersionComments = value);
                return;
            }

            if (attribute.Name == "PackageFileName")
            {
                // A PackageFileName attribute fills the raw field through the setter, so from then
                // on the getter returns this value instead of deriving one from Name.
                ParseAttributeValue<string>(attribute, "PackageFileName", value => PackageFileName = value);
                return;
            }

            if (attribute.Name == "ProjectFileName")
            {
                ParseAttributeValue<string>(attribute, "ProjectFileName", value => ProjectFileName = value);
                return;
            }

            // Attributes this type does not own, including the ones inherited from the container
            // task base, are handled by the base class.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Each of the four wrapper elements goes to ParseCollection with its target collection and
        /// a factory. The factory builds a node with this package as parent only for the expected
        /// item name and returns null for any other name, leaving that case to ParseCollection.
        /// Wrappers not listed here go to the base class.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Connections", context))
            {
                // Inside a Connections element, each Connection element yields a new
                // AstConnectionReferenceNode owned by this package.
                ParseCollection<AstConnectionReferenceNode>(child, Connections, context, elementName => elementName == "Connection" ? new AstConnectionReferenceNode(this) : null);
                return;
            }

            if (IsElement(child, "PackageConfigurations", context))
            {
                ParseCollection<AstPackageConfigurationNode>(child, PackageConfigurations, context, elementName => elementName == "PackageConfiguration" ? new AstPackageConfigurationNode(this) : null);
                return;
            }

            if (IsElement(child, "RelatedFiles", context))
            {
                ParseCollection<AstAttachedFileNode>(child, RelatedFiles, context, elementName => elementName == "AttachedFile" ? new AstAttachedFileNode(this) : null);
                return;
            }

            if (IsElement(child, "Parameters", context))
            {
                ParseCollection<AstParameterNode>(child, Parameters, context, elementName => elementName == "Parameter" ? new AstParameterNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// The base attributes are written first, then this type's attributes in a fixed order.
        /// Each EmitAttribute call gets the current value and the default for that setting, which
        /// matches the field initializer or the type's default value.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ProtectionLevel", ProtectionLevel, ProtectionLevel.EncryptSensitiveWithUserKey);
            EmitAttribute(builder, "PackagePassword", PackagePassword, null);
            EmitAttribute(builder, "VersionMajor", VersionMajor, default(int));
            EmitAttribute(builder, "VersionMinor", VersionMinor, default(int));
            EmitAttribute(builder, "VersionBuild", VersionBuild, default(int));
            EmitAttribute(builder, "VersionGuid", VersionGuid, default(Guid));
            EmitAttribute(builder, "CreatorName", CreatorName, null);
            EmitAttribute(builder, "CreatorComputerName", CreatorComputerName, null);
            EmitAttribute(builder, "CreationDate", CreationDate, default(DateTime));
            EmitAttribute(builder, "MaxConcurrentExecutables", MaxConcurrentExecutables, -1);
            EmitAttribute(builder, "PriorityClass", PriorityClass, PackagePriorityClass.Default);
            EmitAttribute(builder, "CheckpointUsage", CheckpointUsage, CheckpointUsage.Never);
            EmitAttribute(builder, "SaveCheckpoints", SaveCheckpoints, default(bool));
            EmitAttribute(builder, "CheckpointFileName", CheckpointFileName, null);
            EmitAttribute(builder, "DisablePackageConfigurations", DisablePackageConfigurations, default(bool));
            EmitAttribute(builder, "SuppressConfigurationWarnings", SuppressConfigurationWarnings, default(bool));
            EmitAttribute(builder, "SsisPackageType", SsisPackageType, null);
            EmitAttribute(builder, "SsisVersionComments", SsisVersionComments, null);
            // The raw fields are passed, not the properties, so a name derived from Name is not
            // written. If the derived name were written, parsing the markup back would store it in
            // the field, and a later rename of the package would leave the file name behind.
            EmitAttribute(builder, "PackageFileName", _packageFileName, null);
            EmitAttribute(builder, "ProjectFileName", _projectFileName, null);
        }

        /// <summary>
        /// Returns whether anything was written, OR-ing the base result with the result of each
        /// collection.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits on the left of || so it runs on every line. With hasChildren on
            // the left, short-circuiting would skip the remaining collections once anything
            // earlier had been written.
            hasChildren = EmitCollection(builder, indentCount, "Connections", Connections) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "PackageConfigurations", PackageConfigurations) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "RelatedFiles", RelatedFiles) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Parameters", Parameters) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Short-circuiting is harmless here because reading Count has no side effects. This list
        /// has to match the collections written by GetBimlChildFragment.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Connections.Count > 0 || PackageConfigurations.Count > 0 || RelatedFiles.Count > 0 || Parameters.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Starts from the base list and appends the items of the four collections in the order
        /// Connections, PackageConfigurations, RelatedFiles, Parameters. The item objects
        /// themselves are added, and their own children are not walked here.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_connections != null)
            {
                foreach (AstConnectionReferenceNode item in _connections)
                {
                    list.Add(item);
                }
            }
            if (_packageConfigurations != null)
            {
                foreach (AstPackageConfigurationNode item in _packageConfigurations)
                {
                    list.Add(item);
                }
            }
            if (_relatedFiles != null)
            {
                foreach (AstAttachedFileNode item in _relatedFiles)
                {
                    list.Add(item);
                }
            }
            if (_parameters != null)
            {
                foreach (AstParameterNode item in _parameters)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds a node under the given parent that carries over only the XmlMapping property
            // and element names. No settings or collection items are copied here; those come from
            // DuplicateInto, which takes an existing target node.
            return new AstPackageNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base part of the target is filled first, before this type's fields.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstPackageNode;
            // A target that is not an AstPackageNode makes the call throw ArgumentException.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Scalars are copied through the target's setters, so each one passes through SetValue
            // on the target and updates the target's counter.
            result.ProtectionLevel = ProtectionLevel;
            result.PackagePassword = PackagePassword;
            result.VersionMajor = VersionMajor;
            result.VersionMinor = VersionMinor;
            result.VersionBuild = VersionBuild;
            result.VersionGuid = VersionGuid;
            result.CreatorName = CreatorName;
            result.CreatorComputerName = CreatorComputerName;
            result.CreationDate = CreationDate;
            result.MaxConcurrentExecutables = MaxConcurrentExecutables;
            result.PriorityClass = PriorityClass;
            result.CheckpointUsage = CheckpointUsage;
            result.SaveCheckpoints = SaveCheckpoints;
            result.CheckpointFileName = CheckpointFileName;
            result.DisablePackageConfigurations = DisablePackageConfigurations;
            result.SuppressConfigurationWarnings = SuppressConfigurationWarnings;
            result.SsisPackageType = SsisPackageType;
            result.SsisVersionComments = SsisVersionComments;
            // The file names copy the raw fields and bypass the setters. Copying through the
            // properties would turn a derived name such as "LoadSales.dtsx" into a stored one, so
            // renaming the copy would no longer rename its file. The counters of these two fields
            // on the target are left as they were.
            result._packageFileName = _packageFileName;
            result._projectFileName = _projectFileName;
            // The same duplicateMapping dictionary is handed to each collection copy, so one map
            // serves the whole duplication.
            DuplicateCollection(Connections, result.Connections, duplicateMapping);
            DuplicateCollection(PackageConfigurations, result.PackageConfigurations, duplicateMapping);
            DuplicateCollection(RelatedFiles, result.RelatedFiles, duplicateMapping);
            DuplicateCollection(Parameters, result.Parameters, duplicateMapping);
        }

        /// <summary>
        /// The argument is cast directly, so a node of another type throws InvalidCastException.
        /// Every scalar is overwritten with the source's value, defaults included: merging a source
        /// whose MaxConcurrentExecutables is -1 into a node holding 4 leaves -1. The scalars go
        /// through this node's setters.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstPackageNode)frameworkItem;
            ProtectionLevel = node.ProtectionLevel;
            PackagePassword = node.PackagePassword;
            VersionMajor = node.VersionMajor;
            VersionMinor = node.VersionMinor;
            VersionBuild = node.VersionBuild;
            VersionGuid = node.VersionGuid;
            CreatorName = node.CreatorName;
            CreatorComputerName = node.CreatorComputerName;
            CreationDate = node.CreationDate;
            MaxConcurrentExecutables = node.MaxConcurrentExecutables;
            PriorityClass = node.PriorityClass;
            CheckpointUsage = node.CheckpointUsage;
            SaveCheckpoints = node.SaveCheckpoints;
            CheckpointFileName = node.CheckpointFileName;
            DisablePackageConfigurations = node.DisablePackageConfigurations;
            SuppressConfigurationWarnings = node.SuppressConfigurationWarnings;
            SsisPackageType = node.SsisPackageType;
            SsisVersionComments = node.SsisVersionComments;
            // Raw fields are copied for the same reason as in DuplicateInto: a name that the
            // source derives from its Name stays derived here instead of being stored.
            _packageFileName = node._packageFileName;
            _projectFileName = node._projectFileName;
            // The collections are merged, not replaced, with the unbound-reference set and the
            // flag passed through unchanged to each call.
            MergeCollection(Connections, node.Connections, unboundReferences, mergeBoundXObjects);
            MergeCollection(PackageConfigurations, node.PackageConfigurations, unboundReferences, mergeBoundXObjects);
            MergeCollection(RelatedFiles, node.RelatedFiles, unboundReferences, mergeBoundXObjects);
            MergeCollection(Parameters, node.Parameters, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The requested propertyName goes to the base class and to one EmitAttributeXml call
            // per setting, each paired with that setting's own attribute name.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ProtectionLevel", ProtectionLevel);
            EmitAttributeXml(propertyName, "PackagePassword", PackagePassword);
            EmitAttributeXml(propertyName, "VersionMajor", VersionMajor);
            EmitAttributeXml(propertyName, "VersionMinor", VersionMinor);
            EmitAttributeXml(propertyName, "VersionBuild", VersionBuild);
            EmitAttributeXml(propertyName, "VersionGuid", VersionGuid);
            EmitAttributeXml(propertyName, "CreatorName", CreatorName);
            EmitAttributeXml(propertyName, "CreatorComputerName", CreatorComputerName);
            EmitAttributeXml(propertyName, "CreationDate", CreationDate);
            EmitAttributeXml(propertyName, "MaxConcurrentExecutables", MaxConcurrentExecutables);
            EmitAttributeXml(propertyName, "PriorityClass", PriorityClass);
            EmitAttributeXml(propertyName, "CheckpointUsage", CheckpointUsage);
            EmitAttributeXml(propertyName, "SaveCheckpoints", SaveCheckpoints);
            EmitAttributeXml(propertyName, "CheckpointFileName", CheckpointFileName);
            EmitAttributeXml(propertyName, "DisablePackageConfigurations", DisablePackageConfigurations);
            EmitAttributeXml(propertyName, "SuppressConfigurationWarnings", SuppressConfigurationWarnings);
            EmitAttributeXml(propertyName, "SsisPackageType", SsisPackageType);
            EmitAttributeXml(propertyName, "SsisVersionComments", SsisVersionComments);
            // Raw fields again, as in GetBimlAttributeFragment, so a derived file name is not
            // emitted as if it had been set.
            EmitAttributeXml(propertyName, "PackageFileName", _packageFileName);
            EmitAttributeXml(propertyName, "ProjectFileName", _projectFileName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Looks up the property name by exact, case-sensitive string match, and unknown names
            // go to the base class. Unlike the writers, the file-name cases return the derived
            // values, so "PackageFileName" yields "LoadSales.dtsx" even when no name was set. The
            // collection cases return the live collection objects.
            switch (propertyName)
            {
                case "ProtectionLevel":
                    return ProtectionLevel;
                case "PackagePassword":
                    return PackagePassword;
                case "VersionMajor":
                    return VersionMajor;
                case "VersionMinor":
                    return VersionMinor;
                case "VersionBuild":
                    return VersionBuild;
                case "VersionGuid":
                    return VersionGuid;
                case "CreatorName":
                    return CreatorName;
                case "CreatorComputerName":
                    return CreatorComputerName;
                case "CreationDate":
                    return CreationDate;
                case "MaxConcurrentExecutables":
                    return MaxConcurrentExecutables;
                case "PriorityClass":
                    return PriorityClass;
                case "CheckpointUsage":
                    return CheckpointUsage;
                case "SaveCheckpoints":
                    return SaveCheckpoints;
                case "CheckpointFileName":
                    return CheckpointFileName;
                case "DisablePackageConfigurations":
                    return DisablePackageConfigurations;
                case "SuppressConfigurationWarnings":
                    return SuppressConfigurationWarnings;
                case "SsisPackageType":
                    return SsisPackageType;
                case "SsisVersionComments":
                    return SsisVersionComments;
                case "PackageFileName":
                    return PackageFileName;
                case "ProjectFileName":
                    return ProjectFileName;
                case "Connections":
                    return Connections;
                case "PackageConfigurations":
                    return PackageConfigurations;
                case "RelatedFiles":
                    return RelatedFiles;
                case "Parameters":
                    return Parameters;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The base properties come first, then this type's settings in the same order as
            // GetBimlAttributeFragment, then the four collections. Every option is passed on
            // unchanged, and includeLeadingComma is passed by ref through every call so all of
            // them share one flag.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProtectionLevel", ProtectionLevel, ProtectionLevel.EncryptSensitiveWithUserKey);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PackagePassword", PackagePassword, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VersionMajor", VersionMajor, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VersionMinor", VersionMinor, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VersionBuild", VersionBuild, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VersionGuid", VersionGuid, default(Guid));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CreatorName", CreatorName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CreatorComputerName", CreatorComputerName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CreationDate", CreationDate, default(DateTime));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaxConcurrentExecutables", MaxConcurrentExecutables, -1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PriorityClass", PriorityClass, PackagePriorityClass.Default);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CheckpointUsage", CheckpointUsage, CheckpointUsage.Never);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SaveCheckpoints", SaveCheckpoints, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CheckpointFileName", CheckpointFileName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DisablePackageConfigurations", DisablePackageConfigurations, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SuppressConfigurationWarnings", SuppressConfigurationWarnings, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisPackageType", SsisPackageType, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisVersionComments", SsisVersionComments, null);
            // Here the derived names are passed, unlike the Biml and XML writers. Because the
            // getters never return null, the value given here never equals its null default.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PackageFileName", PackageFileName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ProjectFileName", ProjectFileName, null);
            // The collections get the full set of options, including the GUID, scoped-name and
            // object-type flags that the scalar calls do not take.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Connections", Connections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PackageConfigurations", PackageConfigurations);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "RelatedFiles", RelatedFiles);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Parameters", Parameters);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstPackageNode;
            // A null argument, an argument of another type, or a mismatch in the base part returns
            // false before any field of this type is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Fields are compared with the static object.Equals, which boxes value types and
            // treats two nulls as equal, and collections are compared with
            // CollectionStructureEquals. File names are compared by derived value: a node named
            // LoadSales with no PackageFileName equals one whose PackageFileName is
            // "LoadSales.dtsx", although only the second stores that name in its field.
            return Equals(ProtectionLevel, node.ProtectionLevel)
                && Equals(PackagePassword, node.PackagePassword)
                && Equals(VersionMajor, node.VersionMajor)
                && Equals(VersionMinor, node.VersionMinor)
                && Equals(VersionBuild, node.VersionBuild)
                && Equals(VersionGuid, node.VersionGuid)
                && Equals(CreatorName, node.CreatorName)
                && Equals(CreatorComputerName, node.CreatorComputerName)
                && Equals(CreationDate, node.CreationDate)
                && Equals(MaxConcurrentExecutables, node.MaxConcurrentExecutables)
                && Equals(PriorityClass, node.PriorityClass)
                && Equals(CheckpointUsage, node.CheckpointUsage)
                && Equals(SaveCheckpoints, node.SaveCheckpoints)
                && Equals(CheckpointFileName, node.CheckpointFileName)
                && Equals(DisablePackageConfigurations, node.DisablePackageConfigurations)
                && Equals(SuppressConfigurationWarnings, node.SuppressConfigurationWarnings)
                && Equals(SsisPackageType, node.SsisPackageType)
                && Equals(SsisVersionComments, node.SsisVersionComments)
                && Equals(PackageFileName, node.PackageFileName)
                && Equals(ProjectFileName, node.ProjectFileName)
                && CollectionStructureEquals(Connections, node.Connections)
                && CollectionStructureEquals(PackageConfigurations, node.PackageConfigurations)
                && CollectionStructureEquals(RelatedFiles, node.RelatedFiles)
                && CollectionStructureEquals(Parameters, node.Parameters);
        }
    }
}
