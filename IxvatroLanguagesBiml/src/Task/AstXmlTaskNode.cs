/*
 * Holds the settings of an XML task: five resource slots (Destination, DiffGramDestination,
 * MergeXPathSource, SecondOperand and Source), each of which may hold any of the
 * AstTaskResourceNode subtypes, plus enum and bool options and a list of diff option values.
 * Attributes are parsed straight into the setters; child elements are parsed by ParseChild, which
 * looks first for a wrapper element named after a slot and builds the resource from its first
 * child through CreateAstTaskResourceNodeItem. The same members are then written as Biml, XML and
 * JSON, copied by DuplicateHusk plus DuplicateInto, combined by MergeFrom and compared by
 * StructureEquals, each visiting them in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    public partial class AstXmlTaskNode : AstTaskNode
    {
        /// <summary>
        /// One of the five resource slots; each slot holds at most one AstTaskResourceNode subtype
        /// and is null until parsed or assigned.
        /// </summary>
        private AstTaskResourceNode _destination;
        /// <summary>
        /// Each SetCount field is handed by ref to SetChild or SetValue together with its property;
        /// none of them is read anywhere else in this class.
        /// </summary>
        private int _destinationSetCount;
        /// <summary>
        /// The enum and bool fields start at their type defaults, which are the same values the
        /// Biml and JSON writers pass as defaults.
        /// </summary>
        private XmlTaskDiffAlgorithm _diffAlgorithm;
        private int _diffAlgorithmSetCount;
        private AstTaskResourceNode _diffGramDestination;
        private int _diffGramDestinationSetCount;
        private bool _failOnDifference;
        private int _failOnDifferenceSetCount;
        private bool _failOnValidationFail;
        private int _failOnValidationFailSetCount;
        private AstTaskResourceNode _mergeXPathSource;
        private int _mergeXPathSourceSetCount;
        private XmlTaskOperationType _operationType;
        private int _operationTypeSetCount;
        private bool _overwriteDestination;
        private int _overwriteDestinationSetCount;
        private bool _putResultInOneNode;
        private int _putResultInOneNodeSetCount;
        private bool _saveOperationResult;
        private int _saveOperationResultSetCount;
        private AstTaskResourceNode _secondOperand;
        private int _secondOperandSetCount;
        private AstTaskResourceNode _source;
        private int _sourceSetCount;
        private XmlTaskValidationType _validationType;
        private int _validationTypeSetCount;
        private XmlTaskXPathOperation _xPathOperation;
        private int _xPathOperationSetCount;
        /// <summary>
        /// A plain List of option values rather than a framework collection; it is created once and
        /// never replaced, so DuplicateInto and MergeFrom change it with Clear and AddRange.
        /// </summary>
        private List<XmlTaskDiffOptions> _diffOptions;

        public AstXmlTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Only the options list is allocated here; all five resource slots start as null.
            _diffOptions = new List<XmlTaskDiffOptions>();
        }

        /// <summary>
        /// Each binding pairs one element name with the subtype created for it, the same pairs that
        /// CreateAstTaskResourceNodeItem switches on; the other four slots repeat this list.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode Destination
        {
            get { return _destination; }
            // Resource slots are assigned through SetChild, while the enum and bool settings use
            // SetValue.
            set { SetChild(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        /// <summary>
        /// Attribute-backed enum; when it holds its default value it is passed to EmitAttribute
        /// together with that same default.
        /// </summary>
        [AstXNameBinding("DiffAlgorithm", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskDiffAlgorithm DiffAlgorithm
        {
            get { return _diffAlgorithm; }
            // ParseAttribute, DuplicateInto and MergeFrom all assign through this setter rather
            // than through the field.
            set { SetValue(ref _diffAlgorithm, value, "DiffAlgorithm", ref _diffAlgorithmSetCount); }
        }

        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode DiffGramDestination
        {
            get { return _diffGramDestination; }
            // Holds the same range of resource types as Destination; the Biml writer always puts
            // it inside a DiffGramDestination wrapper element.
            set { SetChild(ref _diffGramDestination, value, "DiffGramDestination", ref _diffGramDestinationSetCount); }
        }

        [AstXNameBinding("FailOnDifference", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FailOnDifference
        {
            get { return _failOnDifference; }
            // Starts false, the default also passed when this attribute is emitted.
            set { SetValue(ref _failOnDifference, value, "FailOnDifference", ref _failOnDifferenceSetCount); }
        }

        [AstXNameBinding("FailOnValidationFail", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FailOnValidationFail
        {
            get { return _failOnValidationFail; }
            // Starts false, the default also passed when this attribute is emitted.
            set { SetValue(ref _failOnValidationFail, value, "FailOnValidationFail", ref _failOnValidationFailSetCount); }
        }

        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode MergeXPathSource
        {
            get { return _mergeXPathSource; }
            // Same resource types as Destination, written inside a MergeXPathSource wrapper
            // element.
            set { SetChild(ref _mergeXPathSource, value, "MergeXPathSource", ref _mergeXPathSourceSetCount); }
        }

        [AstXNameBinding("OperationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskOperationType OperationType
        {
            get { return _operationType; }
            // Starts at the zero value of XmlTaskOperationType, the same default passed to
            // EmitAttribute and AppendJsonValue.
            set { SetValue(ref _operationType, value, "OperationType", ref _operationTypeSetCount); }
        }

        [AstXNameBinding("OverwriteDestination", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool OverwriteDestination
        {
            get { return _overwriteDestination; }
            // Starts false, the default also passed when this attribute is emitted.
            set { SetValue(ref _overwriteDestination, value, "OverwriteDestination", ref _overwriteDestinationSetCount); }
        }

        [AstXNameBinding("PutResultInOneNode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool PutResultInOneNode
        {
            get { return _putResultInOneNode; }
            // Starts false, the default also passed when this attribute is emitted.
            set { SetValue(ref _putResultInOneNode, value, "PutResultInOneNode", ref _putResultInOneNodeSetCount); }
        }

        [AstXNameBinding("SaveOperationResult", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SaveOperationResult
        {
            get { return _saveOperationResult; }
            // Starts false, the default also passed when this attribute is emitted.
            set { SetValue(ref _saveOperationResult, value, "SaveOperationResult", ref _saveOperationResultSetCount); }
        }

        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode SecondOperand
        {
            get { return _secondOperand; }
            // Same resource types as Destination, written inside a SecondOperand wrapper element.
            set { SetChild(ref _secondOperand, value, "SecondOperand", ref _secondOperandSetCount); }
        }

        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode Source
        {
            get { return _source; }
            // Same resource types as Destination, written inside a Source wrapper element.
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        [AstXNameBinding("ValidationType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskValidationType ValidationType
        {
            get { return _validationType; }
            // Starts at the zero value of XmlTaskValidationType, which is also the default when
            // emitting.
            set { SetValue(ref _validationType, value, "ValidationType", ref _validationTypeSetCount); }
        }

        [AstXNameBinding("XPathOperation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public XmlTaskXPathOperation XPathOperation
        {
            get { return _xPathOperation; }
            // Starts at the zero value of XmlTaskXPathOperation, which is also the default when
            // emitting.
            set { SetValue(ref _xPathOperation, value, "XPathOperation", ref _xPathOperationSetCount); }
        }

        /// <summary>
        /// Bound by the item name DiffOption; ParseChild reads the items from a DiffOptions
        /// element, and the writers emit that same outer and inner name pair.
        /// </summary>
        [AstXNameBinding("DiffOption", PropertyRole.Definition, SchemaType.Child, false)]
        public List<XmlTaskDiffOptions> DiffOptions
        {
            // Get-only and never null, so callers edit the list in place; order is kept and
            // duplicates are allowed.
            get { return _diffOptions; }
        }

        public static new string FriendlyTypeNameStatic
        {
            // Declared with new to hide the base static name, since statics cannot be overridden.
            get { return "AstXmlTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The Biml element name is XmlTask, not the C# type name.
            return "XmlTask";
        }

        /// <summary>
        /// Each recognised attribute is converted to the property's type and assigned through its
        /// setter; the first matching name returns, and unrecognised names go to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DiffAlgorithm")
            {
                // The callback writes through the DiffAlgorithm setter rather than the field, so
                // the set counter is handled as for any other assignment.
                ParseAttributeValue<XmlTaskDiffAlgorithm>(attribute, "DiffAlgorithm", value => DiffAlgorithm = value);
                return;
            }

            if (attribute.Name == "FailOnDifference")
            {
                // Bool attributes use the same helper with bool as the target type.
                ParseAttributeValue<bool>(attribute, "FailOnDifference", value => FailOnDifference = value);
                return;
            }

            if (attribute.Name == "FailOnValidationFail")
            {
                ParseAttributeValue<bool>(attribute, "FailOnValidationFail", value => FailOnValidationFail = value);
                return;
            }

            if (attribute.Name == "OperationType")
            {
                // OperationType is converted to its own enum type and, like every setting, stored
                // only through the setter.
                ParseAttributeValue<XmlTaskOperationType>(attribute, "OperationType", value => OperationType = value);
                return;
            }

            if (attribute.Name == "OverwriteDestination")
            {
                ParseAttributeValue<bool>(attribute, "OverwriteDestination", value => OverwriteDestination = value);
                return;
            }

            if (attribute.Name == "PutResultInOneNode")
            {
                ParseAttributeValue<bool>(attribute, "PutResultInOneNode", value => PutResultInOneNode = value);
                return;
            }

            if (attribute.Name == "SaveOperationResult")
            {
                ParseAttributeValue<bool>(attribute, "SaveOperationResult", value => SaveOperationResult = value);
                return;
            }

            if (attribute.Name == "ValidationType")
            {
                // ValidationType is converted to XmlTaskValidationType before the setter is
                // called.
                ParseAttributeValue<XmlTaskValidationType>(attribute, "ValidationType", value => ValidationType = value);
                return;
            }

            if (attribute.Name == "XPathOperation")
            {
                ParseAttributeValue<XmlTaskXPathOperation>(attribute, "XPathOperation", value => XPathOperation = value);
                return;
            }

            // Attributes not listed above, including unknown ones, are left to the base class.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Wrapper elements named after a slot are tested first; only when none of them matches is
        /// the element tested directly against the resource element names, and after that against
        /// DiffOptions.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // These properties share their element names, so each is also read from a wrapper element
            // named after the property.
            if (IsElement(child, "Destination", context))
            {
                // Only the wrapper's first child element is parsed and later siblings are ignored;
                // a wrapper with no child element makes First throw InvalidOperationException.
                Destination = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "DiffGramDestination", context))
            {
                // Same pattern for the diff-gram slot: the wrapper's first child is parsed and
                // stored under the property name DiffGramDestination.
                DiffGramDestination = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "DiffGramDestination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "MergeXPathSource", context))
            {
                // The first child of a MergeXPathSource wrapper becomes the MergeXPathSource
                // resource.
                MergeXPathSource = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "MergeXPathSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "SecondOperand", context))
            {
                // The first child of a SecondOperand wrapper becomes the SecondOperand resource.
                SecondOperand = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "SecondOperand", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Source", context))
            {
                // Worked example: for <Source><FileInput/></Source>, First returns the FileInput
                // element, the factory creates an AstFileResourceNode parented to this task, and
                // the result is stored in Source.
                Source = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // A resource element placed directly under the task, with no wrapper, is parsed as
                // the Destination resource.
                Destination = ParseSingleton<AstTaskResourceNode>(child, "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                DiffGramDestination = ParseSingleton<AstTaskResourceNode>(child, "DiffGramDestination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                MergeXPathSource = ParseSingleton<AstTaskResourceNode>(child, "MergeXPathSource", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                SecondOperand = ParseSingleton<AstTaskResourceNode>(child, "SecondOperand", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "DiffOptions", context))
            {
                // The DiffOptions element's values are read into the existing list object, which
                // is never replaced.
                ParseValueList(child, DiffOptions);
                return;
            }

            // Everything else, including resource names outside the known list, is passed to the
            // base parser.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps a resource element name to a new node parented to this task and returns null for
        /// any name not listed; ParseChild uses it for every resource slot.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TableResource":
                    // The element name does not always match the type name: TableResource gives
                    // AstTableResourceNode, but DirectInput gives AstDirectResourceNode.
                    return new AstTableResourceNode(this);
                case "DirectInput":
                    return new AstDirectResourceNode(this);
                case "EnvironmentVariableResource":
                    return new AstEnvironmentVariableResourceNode(this);
                case "ExternalFileResource":
                    return new AstExternalFileResourceNode(this);
                case "FileNameFromVariableResource":
                    return new AstFileNameFromVariableResourceNode(this);
                // FileInput creates an AstFileResourceNode, and VariableInput below creates an
                // AstVariableResourceNode.
                case "FileInput":
                    return new AstFileResourceNode(this);
                case "FlatFileResource":
                    return new AstFlatFileResourceNode(this);
                case "HadoopScriptResource":
                    return new AstHadoopScriptResourceNode(this);
                case "IndirectFileResource":
                    return new AstIndirectFileResourceNode(this);
                case "IndirectSqlServerResource":
                    return new AstIndirectSqlServerResourceNode(this);
                case "MaintenanceCleanupFolderTaskResource":
                    return new AstMaintenanceCleanupFolderTaskResourceNode(this);
                case "PackageResource":
                    return new AstPackageResourceNode(this);
                case "PersistFileResource":
                    return new AstPersistFileResourceNode(this);
                case "StringVariableResource":
                    return new AstStringVariableResourceNode(this);
                case "TableFromVariableResource":
                    return new AstTableFromVariableResourceNode(this);
                case "UnmanagedTableResource":
                    return new AstUnmanagedTableResourceNode(this);
                case "VariableInput":
                    return new AstVariableResourceNode(this);
                case "VariablesResource":
                    // VariablesResource creates the grouping node, whose own constructor sets up
                    // its Variables collection.
                    return new AstVariablesResourceNode(this);
                default:
                    // A null return leaves ParseSingleton without a node to build.
                    return null;
            }
        }

        /// <summary>
        /// Each attribute is paired with its type's default (false for the bools and the zero value
        /// for the enums), the value a new node starts with.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Attributes follow the base attributes, in alphabetical order of property name.
            EmitAttribute(builder, "DiffAlgorithm", DiffAlgorithm, default(XmlTaskDiffAlgorithm));
            EmitAttribute(builder, "FailOnDifference", FailOnDifference, default(bool));
            EmitAttribute(builder, "FailOnValidationFail", FailOnValidationFail, default(bool));
            EmitAttribute(builder, "OperationType", OperationType, default(XmlTaskOperationType));
            EmitAttribute(builder, "OverwriteDestination", OverwriteDestination, default(bool));
            EmitAttribute(builder, "PutResultInOneNode", PutResultInOneNode, default(bool));
            EmitAttribute(builder, "SaveOperationResult", SaveOperationResult, default(bool));
            EmitAttribute(builder, "ValidationType", ValidationType, default(XmlTaskValidationType));
            EmitAttribute(builder, "XPathOperation", XPathOperation, default(XmlTaskXPathOperation));
        }

        /// <summary>
        /// Resources are always written inside a wrapper named after their slot, which is the form
        /// ParseChild checks first; this keeps each resource in its own slot when the output is
        /// read back.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits on the left of || so it runs even after an earlier call set
            // hasChildren; reversing the operands would skip later children.
            hasChildren = EmitWrappedChild(builder, indentCount, "Destination", Destination) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "DiffGramDestination", DiffGramDestination) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "MergeXPathSource", MergeXPathSource) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "SecondOperand", SecondOperand) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "Source", Source) || hasChildren;
            // The list is written with the outer name DiffOptions and the item name DiffOption,
            // the same names ParseChild and the property binding use.
            hasChildren = EmitValueList(builder, indentCount, "DiffOptions", "DiffOption", DiffOptions) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Checks the same members that GetBimlChildFragment writes: any non-null slot or a
            // non-empty options list counts as a child.
            return Destination != null || DiffGramDestination != null || MergeXPathSource != null || SecondOperand != null || Source != null || DiffOptions.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Returns the base nodes followed by each non-null slot, in a fixed order; DiffOptions are
        /// plain values and are not included.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Null slots are skipped, so a task with only Source set adds exactly one entry after
            // the base nodes.
            if (Destination != null)
            {
                list.Add(Destination);
            }
            if (DiffGramDestination != null)
            {
                list.Add(DiffGramDestination);
            }
            if (MergeXPathSource != null)
            {
                list.Add(MergeXPathSource);
            }
            if (SecondOperand != null)
            {
                list.Add(SecondOperand);
            }
            if (Source != null)
            {
                list.Add(Source);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty task under the new parent with only the XmlMapping names copied; its
            // constructor creates an empty DiffOptions list and DuplicateInto fills in everything
            // else.
            return new AstXmlTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied before the type check, so a wrong target already holds base
            // values when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstXmlTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Resource slots go through DuplicateChild with the original-to-copy map, while enum
            // and bool settings are assigned directly.
            result.Destination = DuplicateChild(Destination, duplicateMapping);
            // Settings are copied in the same alphabetical order as the properties are declared;
            // the order does not affect the result because each setter is independent.
            result.DiffAlgorithm = DiffAlgorithm;
            result.DiffGramDestination = DuplicateChild(DiffGramDestination, duplicateMapping);
            result.FailOnDifference = FailOnDifference;
            result.FailOnValidationFail = FailOnValidationFail;
            result.MergeXPathSource = DuplicateChild(MergeXPathSource, duplicateMapping);
            result.OperationType = OperationType;
            result.OverwriteDestination = OverwriteDestination;
            result.PutResultInOneNode = PutResultInOneNode;
            result.SaveOperationResult = SaveOperationResult;
            result.SecondOperand = DuplicateChild(SecondOperand, duplicateMapping);
            result.Source = DuplicateChild(Source, duplicateMapping);
            result.ValidationType = ValidationType;
            result.XPathOperation = XPathOperation;
            // Clear before AddRange replaces the target's options rather than appending to them;
            // the target keeps its own list instance, so the two nodes never share a list.
            result.DiffOptions.Clear();
            result.DiffOptions.AddRange(DiffOptions);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a source of another type throws InvalidCastException after the base
            // merge has already run.
            var node = (AstXmlTaskNode)frameworkItem;
            // Each slot is rebuilt by MergeChild from this node's current child and the source's
            // child, and the result is assigned back through the setter.
            Destination = MergeChild(Destination, node.Destination, unboundReferences, mergeBoundXObjects);
            // Settings are overwritten with the source's values even when the source still holds
            // the default, so a merged bool can go from true back to false.
            DiffAlgorithm = node.DiffAlgorithm;
            DiffGramDestination = MergeChild(DiffGramDestination, node.DiffGramDestination, unboundReferences, mergeBoundXObjects);
            FailOnDifference = node.FailOnDifference;
            FailOnValidationFail = node.FailOnValidationFail;
            MergeXPathSource = MergeChild(MergeXPathSource, node.MergeXPathSource, unboundReferences, mergeBoundXObjects);
            OperationType = node.OperationType;
            OverwriteDestination = node.OverwriteDestination;
            PutResultInOneNode = node.PutResultInOneNode;
            SaveOperationResult = node.SaveOperationResult;
            SecondOperand = MergeChild(SecondOperand, node.SecondOperand, unboundReferences, mergeBoundXObjects);
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
            ValidationType = node.ValidationType;
            XPathOperation = node.XPathOperation;
            // The source's options replace this node's, in the source's order.
            DiffOptions.Clear();
            DiffOptions.AddRange(node.DiffOptions);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each helper receives the requested propertyName along with its own property name;
            // attributes come before wrapped children and the value list, the same grouping as the
            // Biml writer.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DiffAlgorithm", DiffAlgorithm);
            EmitAttributeXml(propertyName, "FailOnDifference", FailOnDifference);
            EmitAttributeXml(propertyName, "FailOnValidationFail", FailOnValidationFail);
            EmitAttributeXml(propertyName, "OperationType", OperationType);
            EmitAttributeXml(propertyName, "OverwriteDestination", OverwriteDestination);
            EmitAttributeXml(propertyName, "PutResultInOneNode", PutResultInOneNode);
            EmitAttributeXml(propertyName, "SaveOperationResult", SaveOperationResult);
            EmitAttributeXml(propertyName, "ValidationType", ValidationType);
            EmitAttributeXml(propertyName, "XPathOperation", XPathOperation);
            // Resource slots are emitted with their wrapper element names, matching what
            // ParseChild looks for first.
            EmitWrappedChildXml(propertyName, "Destination", Destination);
            EmitWrappedChildXml(propertyName, "DiffGramDestination", DiffGramDestination);
            EmitWrappedChildXml(propertyName, "MergeXPathSource", MergeXPathSource);
            EmitWrappedChildXml(propertyName, "SecondOperand", SecondOperand);
            EmitWrappedChildXml(propertyName, "Source", Source);
            // Uses the same DiffOptions and DiffOption name pair as the Biml writer.
            EmitValueListXml(propertyName, "DiffOptions", "DiffOption", DiffOptions);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Every property declared in this class is mapped by name; settings come back boxed,
            // and resource slots may be null.
            switch (propertyName)
            {
                case "Destination":
                    return Destination;
                case "DiffAlgorithm":
                    return DiffAlgorithm;
                case "DiffGramDestination":
                    return DiffGramDestination;
                case "FailOnDifference":
                    return FailOnDifference;
                case "FailOnValidationFail":
                    return FailOnValidationFail;
                case "MergeXPathSource":
                    return MergeXPathSource;
                case "OperationType":
                    return OperationType;
                case "OverwriteDestination":
                    return OverwriteDestination;
                case "PutResultInOneNode":
                    return PutResultInOneNode;
                case "SaveOperationResult":
                    return SaveOperationResult;
                case "SecondOperand":
                    return SecondOperand;
                case "Source":
                    return Source;
                case "ValidationType":
                    return ValidationType;
                case "XPathOperation":
                    return XPathOperation;
                case "DiffOptions":
                    // Returns the live list, so changes made through the returned object reach
                    // this node.
                    return DiffOptions;
                default:
                    // Names not matched here, including unknown ones, are answered by the base
                    // class.
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Fields are appended in alphabetical property order with DiffOptions last, while the
            // Biml writer keeps attributes and child elements in separate groups.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The same ref includeLeadingComma flag is threaded through every append, so a change
            // made by one call is seen by the next.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Destination", Destination);
            // Settings pass their type default, so includeDefaultValues decides how a value equal
            // to it is handled.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DiffAlgorithm", DiffAlgorithm, default(XmlTaskDiffAlgorithm));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "DiffGramDestination", DiffGramDestination);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FailOnDifference", FailOnDifference, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FailOnValidationFail", FailOnValidationFail, default(bool));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "MergeXPathSource", MergeXPathSource);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OperationType", OperationType, default(XmlTaskOperationType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OverwriteDestination", OverwriteDestination, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PutResultInOneNode", PutResultInOneNode, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SaveOperationResult", SaveOperationResult, default(bool));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "SecondOperand", SecondOperand);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ValidationType", ValidationType, default(XmlTaskValidationType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "XPathOperation", XPathOperation, default(XmlTaskXPathOperation));
            // The plain option list goes through the same collection helper that
            // AstVariablesResourceNode uses for its Variables collection.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "DiffOptions", DiffOptions);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstXmlTaskNode;
            // Null, other types and base-level differences return false before any of this node's
            // members is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Stops at the first difference; resource slots use ChildStructureEquals and settings
            // use Equals, while DiffOptions must match in count, order and values because
            // SequenceEqual compares by position, so the same two options in swapped order are
            // unequal.
            return ChildStructureEquals(Destination, node.Destination)
                && Equals(DiffAlgorithm, node.DiffAlgorithm)
                && ChildStructureEquals(DiffGramDestination, node.DiffGramDestination)
                && Equals(FailOnDifference, node.FailOnDifference)
                && Equals(FailOnValidationFail, node.FailOnValidationFail)
                && ChildStructureEquals(MergeXPathSource, node.MergeXPathSource)
                && Equals(OperationType, node.OperationType)
                && Equals(OverwriteDestination, node.OverwriteDestination)
                && Equals(PutResultInOneNode, node.PutResultInOneNode)
                && Equals(SaveOperationResult, node.SaveOperationResult)
                && ChildStructureEquals(SecondOperand, node.SecondOperand)
                && ChildStructureEquals(Source, node.Source)
                && Equals(ValidationType, node.ValidationType)
                && Equals(XPathOperation, node.XPathOperation)
                && System.Linq.Enumerable.SequenceEqual(DiffOptions, node.DiffOptions);
        }
    }
}
