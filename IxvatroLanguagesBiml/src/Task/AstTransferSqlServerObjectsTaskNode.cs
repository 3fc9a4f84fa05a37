/*
 * Models one task node with many boolean copy switches, a source and a destination connection
 * reference, two database names, an existing-data option and sixteen lists of object names, and
 * moves them between Biml markup, per-property XML, JSON and in-memory copies. ParseAttribute
 * records connection names as unbound references keyed by property name; BindReference resolves
 * them later and ForceNull can clear them. Each non-reference default appears in three places that
 * must agree: the field's starting value, GetBimlAttributeFragment and GetJson. CopySchema is the
 * one flag whose default is true, and the lists are created once and only refilled in place.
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
    public partial class AstTransferSqlServerObjectsTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each bool setting follows one pattern: the value field starts false unless it has an
        /// initializer. A companion ...SetCount int is passed by reference to SetValue in the
        /// property setter, and no code in this file reads the counters directly.
        /// </summary>
        private bool _copyAllDefaults;
        /// <summary>
        /// Only ever passed by reference to SetValue from the CopyAllDefaults setter. The same
        /// holds for every other ...SetCount field below.
        /// </summary>
        private int _copyAllDefaultsSetCount;
        private bool _copyAllDriObjects;
        private int _copyAllDriObjectsSetCount;
        private bool _copyAllObjects;
        private int _copyAllObjectsSetCount;
        private bool _copyAllPartitionFunctions;
        private int _copyAllPartitionFunctionsSetCount;
        private bool _copyAllPartitionSchemes;
        private int _copyAllPartitionSchemesSetCount;
        private bool _copyAllRules;
        private int _copyAllRulesSetCount;
        private bool _copyAllSchemas;
        private int _copyAllSchemasSetCount;
        private bool _copyAllSqlAssemblies;
        private int _copyAllSqlAssembliesSetCount;
        private bool _copyAllStoredProcedures;
        private int _copyAllStoredProceduresSetCount;
        private bool _copyAllTables;
        private int _copyAllTablesSetCount;
        private bool _copyAllUserDefinedAggregates;
        private int _copyAllUserDefinedAggregatesSetCount;
        private bool _copyAllUserDefinedDataTypes;
        private int _copyAllUserDefinedDataTypesSetCount;
        private bool _copyAllUserDefinedFunctions;
        private int _copyAllUserDefinedFunctionsSetCount;
        private bool _copyAllUserDefinedTypes;
        private int _copyAllUserDefinedTypesSetCount;
        private bool _copyAllViews;
        private int _copyAllViewsSetCount;
        private bool _copyAllXmlSchemaCollections;
        private int _copyAllXmlSchemaCollectionsSetCount;
        private bool _copyData;
        private int _copyDataSetCount;
        private bool _copyDatabaseRoles;
        private int _copyDatabaseRolesSetCount;
        private bool _copyDatabaseUsers;
        private int _copyDatabaseUsersSetCount;
        private bool _copyForeignKeys;
        private int _copyForeignKeysSetCount;
        private bool _copyFullTextIndexes;
        private int _copyFullTextIndexesSetCount;
        private bool _copyIndexes;
        private int _copyIndexesSetCount;
        private bool _copyObjectLevelPermissions;
        private int _copyObjectLevelPermissionsSetCount;
        private bool _copyPrimaryKeys;
        private int _copyPrimaryKeysSetCount;
        /// <summary>
        /// The only bool field with an initializer. A new node reports CopySchema as true, and
        /// GetBimlAttributeFragment and GetJson pass true as its default to match.
        /// </summary>
        private bool _copySchema = true;
        private int _copySchemaSetCount;
        private bool _copySqlServerLogins;
        private int _copySqlServerLoginsSetCount;
        private bool _copyTriggers;
        private int _copyTriggersSetCount;
        /// <summary>
        /// Holds a resolved connection node. Markup sets it only after BindReference finds the
        /// name, and ForceNull can set it back to null.
        /// </summary>
        private AstConnectionBaseNode _destinationConnection;
        private int _destinationConnectionSetCount;
        /// <summary>
        /// Database name text, null on a new node. Unlike the connections, it is parsed directly
        /// from the DestinationDatabaseName attribute, with no symbol lookup.
        /// </summary>
        private string _destinationDatabase;
        private int _destinationDatabaseSetCount;
        /// <summary>
        /// Kept separate from _sourceTranslateChar: each side's flag is parsed, written, copied and
        /// compared on its own.
        /// </summary>
        private bool _destinationTranslateChar;
        private int _destinationTranslateCharSetCount;
        private bool _dropObjectsFirst;
        private int _dropObjectsFirstSetCount;
        /// <summary>
        /// There is no initializer, so the field starts at the enum's default value. That is the
        /// same default(TransferSqlServerObjectTaskExistingDataOption) given to the Biml and JSON
        /// writers.
        /// </summary>
        private TransferSqlServerObjectTaskExistingDataOption _existingData;
        private int _existingDataSetCount;
        private bool _generateScriptsInUnicode;
        private int _generateScriptsInUnicodeSetCount;
        private bool _includeDependentObjects;
        private int _includeDependentObjectsSetCount;
        private bool _includeExtendedProperties;
        private int _includeExtendedPropertiesSetCount;
        /// <summary>
        /// Filled through BindReference from the SourceConnectionName attribute, the same way as
        /// _destinationConnection.
        /// </summary>
        private AstConnectionBaseNode _sourceConnection;
        private int _sourceConnectionSetCount;
        private string _sourceDatabase;
        private int _sourceDatabaseSetCount;
        private bool _sourceTranslateChar;
        private int _sourceTranslateCharSetCount;
        private bool _useCollation;
        private int _useCollationSetCount;
        /// <summary>
        /// One name list per object kind. All are created in the constructor, and since nothing
        /// here reassigns them, the matching properties never return null.
        /// </summary>
        private List<string> _defaults;
        private List<string> _logins;
        private List<string> _partitionFunctions;
        private List<string> _partitionSchemes;
        private List<string> _rules;
        private List<string> _schemas;
        private List<string> _sqlAssemblies;
        private List<string> _storedProcedures;
        private List<string> _tables;
        private List<string> _userDefinedAggregates;
        private List<string> _userDefinedDataTypes;
        private List<string> _userDefinedFunctions;
        private List<string> _userDefinedTypes;
        private List<string> _users;
        private List<string> _views;
        private List<string> _xmlSchemaCollections;

        /// <summary>
        /// Only the lists need setting up; scalar fields keep their declared or default values.
        /// Creating the lists here lets ParseChild, DuplicateInto, MergeFrom and
        /// HasAnyBimlChildNodes use them without null checks.
        /// </summary>
        public AstTransferSqlServerObjectsTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _defaults = new List<string>();
            _logins = new List<string>();
            _partitionFunctions = new List<string>();
            _partitionSchemes = new List<string>();
            _rules = new List<string>();
            _schemas = new List<string>();
            _sqlAssemblies = new List<string>();
            _storedProcedures = new List<string>();
            _tables = new List<string>();
            _userDefinedAggregates = new List<string>();
            _userDefinedDataTypes = new List<string>();
            _userDefinedFunctions = new List<string>();
            _userDefinedTypes = new List<string>();
            _users = new List<string>();
            _views = new List<string>();
            _xmlSchemaCollections = new List<string>();
        }

        /// <summary>
        /// Bool properties store through SetValue, passing the property name and the field's
        /// counter. Unlike the connection and database properties, they run no change hook after
        /// the assignment.
        /// </summary>
        [AstXNameBinding("CopyAllDefaults", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllDefaults
        {
            get { return _copyAllDefaults; }
            set { SetValue(ref _copyAllDefaults, value, "CopyAllDefaults", ref _copyAllDefaultsSetCount); }
        }

        [AstXNameBinding("CopyAllDriObjects", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllDriObjects
        {
            get { return _copyAllDriObjects; }
            set { SetValue(ref _copyAllDriObjects, value, "CopyAllDriObjects", ref _copyAllDriObjectsSetCount); }
        }

        /// <summary>
        /// Stored, parsed and written independently of the per-kind CopyAll flags. Nothing in this
        /// class derives one from another or checks them against each other.
        /// </summary>
        [AstXNameBinding("CopyAllObjects", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllObjects
        {
            get { return _copyAllObjects; }
            set { SetValue(ref _copyAllObjects, value, "CopyAllObjects", ref _copyAllObjectsSetCount); }
        }

        [AstXNameBinding("CopyAllPartitionFunctions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllPartitionFunctions
        {
            get { return _copyAllPartitionFunctions; }
            set { SetValue(ref _copyAllPartitionFunctions, value, "CopyAllPartitionFunctions", ref _copyAllPartitionFunctionsSetCount); }
        }

        [AstXNameBinding("CopyAllPartitionSchemes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllPartitionSchemes
        {
            get { return _copyAllPartitionSchemes; }
            set { SetValue(ref _copyAllPartitionSchemes, value, "CopyAllPartitionSchemes", ref _copyAllPartitionSchemesSetCount); }
        }

        [AstXNameBinding("CopyAllRules", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllRules
        {
            get { return _copyAllRules; }
            set { SetValue(ref _copyAllRules, value, "CopyAllRules", ref _copyAllRulesSetCount); }
        }

        [AstXNameBinding("CopyAllSchemas", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllSchemas
        {
            get { return _copyAllSchemas; }
            set { SetValue(ref _copyAllSchemas, value, "CopyAllSchemas", ref _copyAllSchemasSetCount); }
        }

        [AstXNameBinding("CopyAllSqlAssemblies", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllSqlAssemblies
        {
            get { return _copyAllSqlAssemblies; }
            set { SetValue(ref _copyAllSqlAssemblies, value, "CopyAllSqlAssemblies", ref _copyAllSqlAssembliesSetCount); }
        }

        [AstXNameBinding("CopyAllStoredProcedures", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllStoredProcedures
        {
            get { return _copyAllStoredProcedures; }
            set { SetValue(ref _copyAllStoredProcedures, value, "CopyAllStoredProcedures", ref _copyAllStoredProceduresSetCount); }
        }

        [AstXNameBinding("CopyAllTables", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllTables
        {
            get { return _copyAllTables; }
            set { SetValue(ref _copyAllTables, value, "CopyAllTables", ref _copyAllTablesSetCount); }
        }

        [AstXNameBinding("CopyAllUserDefinedAggregates", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllUserDefinedAggregates
        {
            get { return _copyAllUserDefinedAggregates; }
            set { SetValue(ref _copyAllUserDefinedAggregates, value, "CopyAllUserDefinedAggregates", ref _copyAllUserDefinedAggregatesSetCount); }
        }

        [AstXNameBinding("CopyAllUserDefinedDataTypes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllUserDefinedDataTypes
        {
            get { return _copyAllUserDefinedDataTypes; }
            set { SetValue(ref _copyAllUserDefinedDataTypes, value, "CopyAllUserDefinedDataTypes", ref _copyAllUserDefinedDataTypesSetCount); }
        }

        [AstXNameBinding("CopyAllUserDefinedFunctions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllUserDefinedFunctions
        {
            get { return _copyAllUserDefinedFunctions; }
            set { SetValue(ref _copyAllUserDefinedFunctions, value, "CopyAllUserDefinedFunctions", ref _copyAllUserDefinedFunctionsSetCount); }
        }

        [AstXNameBinding("CopyAllUserDefinedTypes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllUserDefinedTypes
        {
            get { return _copyAllUserDefinedTypes; }
            set { SetValue(ref _copyAllUserDefinedTypes, value, "CopyAllUserDefinedTypes", ref _copyAllUserDefinedTypesSetCount); }
        }

        [AstXNameBinding("CopyAllViews", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllViews
        {
            get { return _copyAllViews; }
            set { SetValue(ref _copyAllViews, value, "CopyAllViews", ref _copyAllViewsSetCount); }
        }

        [AstXNameBinding("CopyAllXmlSchemaCollections", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyAllXmlSchemaCollections
        {
            get { return _copyAllXmlSchemaCollections; }
            set { SetValue(ref _copyAllXmlSchemaCollections, value, "CopyAllXmlSchemaCollections", ref _copyAllXmlSchemaCollectionsSetCount); }
        }

        /// <summary>
        /// Like DropObjectsFirst and ExistingData, this flag is only stored and written back. This
        /// class applies no rule to how they combine.
        /// </summary>
        [AstXNameBinding("CopyData", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyData
        {
            get { return _copyData; }
            set { SetValue(ref _copyData, value, "CopyData", ref _copyDataSetCount); }
        }

        [AstXNameBinding("CopyDatabaseRoles", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyDatabaseRoles
        {
            get { return _copyDatabaseRoles; }
            set { SetValue(ref _copyDatabaseRoles, value, "CopyDatabaseRoles", ref _copyDatabaseRolesSetCount); }
        }

        [AstXNameBinding("CopyDatabaseUsers", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyDatabaseUsers
        {
            get { return _copyDatabaseUsers; }
            set { SetValue(ref _copyDatabaseUsers, value, "CopyDatabaseUsers", ref _copyDatabaseUsersSetCount); }
        }

        [AstXNameBinding("CopyForeignKeys", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyForeignKeys
        {
            get { return _copyForeignKeys; }
            set { SetValue(ref _copyForeignKeys, value, "CopyForeignKeys", ref _copyForeignKeysSetCount); }
        }

        [AstXNameBinding("CopyFullTextIndexes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyFullTextIndexes
        {
            get { return _copyFullTextIndexes; }
            set { SetValue(ref _copyFullTextIndexes, value, "CopyFullTextIndexes", ref _copyFullTextIndexesSetCount); }
        }

        [AstXNameBinding("CopyIndexes", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyIndexes
        {
            get { return _copyIndexes; }
            set { SetValue(ref _copyIndexes, value, "CopyIndexes", ref _copyIndexesSetCount); }
        }

        [AstXNameBinding("CopyObjectLevelPermissions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyObjectLevelPermissions
        {
            get { return _copyObjectLevelPermissions; }
            set { SetValue(ref _copyObjectLevelPermissions, value, "CopyObjectLevelPermissions", ref _copyObjectLevelPermissionsSetCount); }
        }

        [AstXNameBinding("CopyPrimaryKeys", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyPrimaryKeys
        {
            get { return _copyPrimaryKeys; }
            set { SetValue(ref _copyPrimaryKeys, value, "CopyPrimaryKeys", ref _copyPrimaryKeysSetCount); }
        }

        /// <summary>
        /// The field starts true and ParseAttribute only assigns when the attribute is present. So
        /// the markup must set CopySchema to false to turn it off; leaving the attribute out keeps
        /// true.
        /// </summary>
        [AstXNameBinding("CopySchema", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopySchema
        {
            get { return _copySchema; }
            set { SetValue(ref _copySchema, value, "CopySchema", ref _copySchemaSetCount); }
        }

        [AstXNameBinding("CopySqlServerLogins", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopySqlServerLogins
        {
            get { return _copySqlServerLogins; }
            set { SetValue(ref _copySqlServerLogins, value, "CopySqlServerLogins", ref _copySqlServerLoginsSetCount); }
        }

        [AstXNameBinding("CopyTriggers", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyTriggers
        {
            get { return _copyTriggers; }
            set { SetValue(ref _copyTriggers, value, "CopyTriggers", ref _copyTriggersSetCount); }
        }

        /// <summary>
        /// Reference property: the assignment goes through SetReference rather than SetValue, and
        /// then OnDestinationConnectionChanged runs, even when the same node is assigned again.
        /// </summary>
        [AstXNameBinding("DestinationConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode DestinationConnection
        {
            get { return _destinationConnection; }
            set
            {
                SetReference(ref _destinationConnection, value, "DestinationConnection", ref _destinationConnectionSetCount);
                OnDestinationConnectionChanged();
            }
        }

        /// <summary>
        /// Partial hook with no body here. Under C# partial method rules, if no other part of the
        /// class implements it, the call in the setter has no effect.
        /// </summary>
        partial void OnDestinationConnectionChanged();

        /// <summary>
        /// The property name and the markup name differ: the attribute is DestinationDatabaseName.
        /// ParseAttribute, GetBimlAttributeFragment and EmitXmlForProperty map between the two,
        /// while GetPropertyValue and GetJson use DestinationDatabase.
        /// </summary>
        [AstXNameBinding("DestinationDatabaseName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DestinationDatabase
        {
            get { return _destinationDatabase; }
            set
            {
                // SetValue is used rather than SetReference because the value is plain text, not a
                // link to another node. The hook after it runs on every assignment.
                SetValue(ref _destinationDatabase, value, "DestinationDatabase", ref _destinationDatabaseSetCount);
                OnDestinationDatabaseChanged();
            }
        }

        partial void OnDestinationDatabaseChanged();

        [AstXNameBinding("DestinationTranslateChar", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DestinationTranslateChar
        {
            get { return _destinationTranslateChar; }
            set { SetValue(ref _destinationTranslateChar, value, "DestinationTranslateChar", ref _destinationTranslateCharSetCount); }
        }

        [AstXNameBinding("DropObjectsFirst", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DropObjectsFirst
        {
            get { return _dropObjectsFirst; }
            set { SetValue(ref _dropObjectsFirst, value, "DropObjectsFirst", ref _dropObjectsFirstSetCount); }
        }

        /// <summary>
        /// The only enum setting, parsed with
        /// ParseAttributeValue&lt;TransferSqlServerObjectTaskExistingDataOption&gt;. It has no
        /// change hook.
        /// </summary>
        [AstXNameBinding("ExistingData", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TransferSqlServerObjectTaskExistingDataOption ExistingData
        {
            get { return _existingData; }
            set { SetValue(ref _existingData, value, "ExistingData", ref _existingDataSetCount); }
        }

        [AstXNameBinding("GenerateScriptsInUnicode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool GenerateScriptsInUnicode
        {
            get { return _generateScriptsInUnicode; }
            set { SetValue(ref _generateScriptsInUnicode, value, "GenerateScriptsInUnicode", ref _generateScriptsInUnicodeSetCount); }
        }

        [AstXNameBinding("IncludeDependentObjects", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IncludeDependentObjects
        {
            get { return _includeDependentObjects; }
            set { SetValue(ref _includeDependentObjects, value, "IncludeDependentObjects", ref _includeDependentObjectsSetCount); }
        }

        [AstXNameBinding("IncludeExtendedProperties", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IncludeExtendedProperties
        {
            get { return _includeExtendedProperties; }
            set { SetValue(ref _includeExtendedProperties, value, "IncludeExtendedProperties", ref _includeExtendedPropertiesSetCount); }
        }

        /// <summary>
        /// Mirrors DestinationConnection: parsing records it as an unbound reference named
        /// SourceConnection, and BindReference fills it in.
        /// </summary>
        [AstXNameBinding("SourceConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode SourceConnection
        {
            get { return _sourceConnection; }
            set
            {
                SetReference(ref _sourceConnection, value, "SourceConnection", ref _sourceConnectionSetCount);
                OnSourceConnectionChanged();
            }
        }

        partial void OnSourceConnectionChanged();

        /// <summary>
        /// Same name split as DestinationDatabase: the property is SourceDatabase and the attribute
        /// is SourceDatabaseName. Null is the default passed to both writers.
        /// </summary>
        [AstXNameBinding("SourceDatabaseName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SourceDatabase
        {
            get { return _sourceDatabase; }
            set
            {
                SetValue(ref _sourceDatabase, value, "SourceDatabase", ref _sourceDatabaseSetCount);
                OnSourceDatabaseChanged();
            }
        }

        partial void OnSourceDatabaseChanged();

        [AstXNameBinding("SourceTranslateChar", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool SourceTranslateChar
        {
            get { return _sourceTranslateChar; }
            set { SetValue(ref _sourceTranslateChar, value, "SourceTranslateChar", ref _sourceTranslateCharSetCount); }
        }

        [AstXNameBinding("UseCollation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseCollation
        {
            get { return _useCollation; }
            set { SetValue(ref _useCollation, value, "UseCollation", ref _useCollationSetCount); }
        }

        /// <summary>
        /// Collection properties have no setter, so callers change the contents of the list created
        /// in the constructor. The binding gives the item name Default, while ParseChild and
        /// GetBimlChildFragment test for the wrapper name Defaults.
        /// </summary>
        [AstXNameBinding("Default", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Defaults
        {
            get { return _defaults; }
        }

        /// <summary>
        /// Kept apart from the CopySqlServerLogins flag; no code in this class relates the list to
        /// the flag.
        /// </summary>
        [AstXNameBinding("Login", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Logins
        {
            get { return _logins; }
        }

        [AstXNameBinding("PartitionFunction", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> PartitionFunctions
        {
            get { return _partitionFunctions; }
        }

        [AstXNameBinding("PartitionScheme", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> PartitionSchemes
        {
            get { return _partitionSchemes; }
        }

        [AstXNameBinding("Rule", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Rules
        {
            get { return _rules; }
        }

        [AstXNameBinding("Schema", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Schemas
        {
            get { return _schemas; }
        }

        /// <summary>
        /// Irregular plural: the wrapper is SqlAssemblies and the item is SqlAssembly. ParseChild,
        /// GetBimlChildFragment and EmitXmlForProperty must use the same wrapper spelling.
        /// </summary>
        [AstXNameBinding("SqlAssembly", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> SqlAssemblies
        {
            get { return _sqlAssemblies; }
        }

        [AstXNameBinding("StoredProcedure", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> StoredProcedures
        {
            get { return _storedProcedures; }
        }

        [AstXNameBinding("Table", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Tables
        {
            get { return _tables; }
        }

        [AstXNameBinding("UserDefinedAggregate", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> UserDefinedAggregates
        {
            get { return _userDefinedAggregates; }
        }

        [AstXNameBinding("UserDefinedDataType", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> UserDefinedDataTypes
        {
            get { return _userDefinedDataTypes; }
        }

        [AstXNameBinding("UserDefinedFunction", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> UserDefinedFunctions
        {
            get { return _userDefinedFunctions; }
        }

        [AstXNameBinding("UserDefinedType", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> UserDefinedTypes
        {
            get { return _userDefinedTypes; }
        }

        /// <summary>
        /// Kept apart from the CopyDatabaseUsers flag; nothing here links the two.
        /// </summary>
        [AstXNameBinding("User", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Users
        {
            get { return _users; }
        }

        [AstXNameBinding("View", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Views
        {
            get { return _views; }
        }

        [AstXNameBinding("XmlSchemaCollection", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> XmlSchemaCollections
        {
            get { return _xmlSchemaCollections; }
        }

        /// <summary>
        /// The new modifier hides the static member of the same name on a base type. The result
        /// depends on the type named at the call, not on a node's runtime type.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTransferSqlServerObjectsTaskNode"; }
        }

        /// <summary>
        /// Element local name for this task. It is a different string from FriendlyTypeNameStatic,
        /// which keeps the class name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "TransferSqlServerObjectsTask";
        }

        /// <summary>
        /// A chain of name tests in property order. Each match parses the text, assigns it through
        /// the property and returns, so at most one branch runs. A name matched by none reaches
        /// base.ParseAttribute, and an attribute missing from the markup leaves its field at the
        /// constructor value.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CopyAllDefaults")
            {
                // The lambda assigns through the property, so a parsed value passes through
                // SetValue and its counter. The second argument is the property name, which here
                // equals the attribute name.
                ParseAttributeValue<bool>(attribute, "CopyAllDefaults", value => CopyAllDefaults = value);
                return;
            }

            if (attribute.Name == "CopyAllDriObjects")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllDriObjects", value => CopyAllDriObjects = value);
                return;
            }

            if (attribute.Name == "CopyAllObjects")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllObjects", value => CopyAllObjects = value);
                return;
            }

            if (attribute.Name == "CopyAllPartitionFunctions")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllPartitionFunctions", value => CopyAllPartitionFunctions = value);
                return;
            }

            if (attribute.Name == "CopyAllPartitionSchemes")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllPartitionSchemes", value => CopyAllPartitionSchemes = value);
                return;
            }

            if (attribute.Name == "CopyAllRules")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllRules", value => CopyAllRules = value);
                return;
            }

            if (attribute.Name == "CopyAllSchemas")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllSchemas", value => CopyAllSchemas = value);
                return;
            }

            if (attribute.Name == "CopyAllSqlAssemblies")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllSqlAssemblies", value => CopyAllSqlAssemblies = value);
                return;
            }

            if (attribute.Name == "CopyAllStoredProcedures")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllStoredProcedures", value => CopyAllStoredProcedures = value);
                return;
            }

            if (attribute.Name == "CopyAllTables")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllTables", value => CopyAllTables = value);
                return;
            }

            if (attribute.Name == "CopyAllUserDefinedAggregates")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllUserDefinedAggregates", value => CopyAllUserDefinedAggregates = value);
                return;
            }

            if (attribute.Name == "CopyAllUserDefinedDataTypes")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllUserDefinedDataTypes", value => CopyAllUserDefinedDataTypes = value);
                return;
            }

            if (attribute.Name == "CopyAllUserDefinedFunctions")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllUserDefinedFunctions", value => CopyAllUserDefinedFunctions = value);
                return;
            }

            if (attribute.Name == "CopyAllUserDefinedTypes")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllUserDefinedTypes", value => CopyAllUserDefinedTypes = value);
                return;
            }

            if (attribute.Name == "CopyAllViews")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllViews", value => CopyAllViews = value);
                return;
            }

            if (attribute.Name == "CopyAllXmlSchemaCollections")
            {
                ParseAttributeValue<bool>(attribute, "CopyAllXmlSchemaCollections", value => CopyAllXmlSchemaCollections = value);
                return;
            }

            if (attribute.Name == "CopyData")
            {
                ParseAttributeValue<bool>(attribute, "CopyData", value => CopyData = value);
                return;
            }

            if (attribute.Name == "CopyDatabaseRoles")
            {
                ParseAttributeValue<bool>(attribute, "CopyDatabaseRoles", value => CopyDatabaseRoles = value);
                return;
            }

            if (attribute.Name == "CopyDatabaseUsers")
            {
                ParseAttributeValue<bool>(attribute, "CopyDatabaseUsers", value => CopyDatabaseUsers = value);
                return;
            }

            if (attribute.Name == "CopyForeignKeys")
            {
                ParseAttributeValue<bool>(attribute, "CopyForeignKeys", value => CopyForeignKeys = value);
                return;
            }

            if (attribute.Name == "CopyFullTextIndexes")
            {
                ParseAttributeValue<bool>(attribute, "CopyFullTextIndexes", value => CopyFullTextIndexes = value);
                return;
            }

            if (attribute.Name == "CopyIndexes")
            {
                ParseAttributeValue<bool>(attribute, "CopyIndexes", value => CopyIndexes = value);
                return;
            }

            if (attribute.Name == "CopyObjectLevelPermissions")
            {
                ParseAttributeValue<bool>(attribute, "CopyObjectLevelPermissions", value => CopyObjectLevelPermissions = value);
                return;
            }

            if (attribute.Name == "CopyPrimaryKeys")
            {
                ParseAttributeValue<bool>(attribute, "CopyPrimaryKeys", value => CopyPrimaryKeys = value);
                return;
            }

            if (attribute.Name == "CopySchema")
            {
                ParseAttributeValue<bool>(attribute, "CopySchema", value => CopySchema = value);
                return;
            }

            if (attribute.Name == "CopySqlServerLogins")
            {
                ParseAttributeValue<bool>(attribute, "CopySqlServerLogins", value => CopySqlServerLogins = value);
                return;
            }

            if (attribute.Name == "CopyTriggers")
            {
                ParseAttributeValue<bool>(attribute, "CopyTriggers", value => CopyTriggers = value);
                return;
            }

            // Connection attributes are not converted. The raw name is recorded with
            // AddUnboundReference under DestinationConnection, the key that BindReference and
            // ForceNull compare against.
            if (attribute.Name == "DestinationConnectionName")
            {
                AddUnboundReference("DestinationConnection", attribute, context);
                return;
            }

            // The attribute DestinationDatabaseName feeds the property DestinationDatabase. It is
            // parsed as a string value, with no symbol lookup.
            if (attribute.Name == "DestinationDatabaseName")
            {
                ParseAttributeValue<string>(attribute, "DestinationDatabase", value => DestinationDatabase = value);
                return;
            }

            if (attribute.Name == "DestinationTranslateChar")
            {
                ParseAttributeValue<bool>(attribute, "DestinationTranslateChar", value => DestinationTranslateChar = value);
                return;
            }

            if (attribute.Name == "DropObjectsFirst")
            {
                ParseAttributeValue<bool>(attribute, "DropObjectsFirst", value => DropObjectsFirst = value);
                return;
            }

            // The only attribute parsed with the enum type; turning the text into a
            // TransferSqlServerObjectTaskExistingDataOption is left to ParseAttributeValue.
            if (attribute.Name == "ExistingData")
            {
                ParseAttributeValue<TransferSqlServerObjectTaskExistingDataOption>(attribute, "ExistingData", value => ExistingData = value);
                return;
            }

            if (attribute.Name == "GenerateScriptsInUnicode")
            {
                ParseAttributeValue<bool>(attribute, "GenerateScriptsInUnicode", value => GenerateScriptsInUnicode = value);
                return;
            }

            if (attribute.Name == "IncludeDependentObjects")
            {
                ParseAttributeValue<bool>(attribute, "IncludeDependentObjects", value => IncludeDependentObjects = value);
                return;
            }

            if (attribute.Name == "IncludeExtendedProperties")
            {
                ParseAttributeValue<bool>(attribute, "IncludeExtendedProperties", value => IncludeExtendedProperties = value);
                return;
            }

            if (attribute.Name == "SourceConnectionName")
            {
                // Same deferred pattern as DestinationConnectionName, keyed as SourceConnection.
                AddUnboundReference("SourceConnection", attribute, context);
                return;
            }

            if (attribute.Name == "SourceDatabaseName")
            {
                ParseAttributeValue<string>(attribute, "SourceDatabase", value => SourceDatabase = value);
                return;
            }

            if (attribute.Name == "SourceTranslateChar")
            {
                ParseAttributeValue<bool>(attribute, "SourceTranslateChar", value => SourceTranslateChar = value);
                return;
            }

            if (attribute.Name == "UseCollation")
            {
                ParseAttributeValue<bool>(attribute, "UseCollation", value => UseCollation = value);
                return;
            }

            // Names this class does not own, such as inherited task attributes, are parsed by the
            // base.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Each list is read from a wrapper element named with the plural of its item name, and
        /// ParseValueList receives the live list this node holds. Any other element goes to
        /// base.ParseChild.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Defaults", context))
            {
                ParseValueList(child, Defaults);
                return;
            }

            if (IsElement(child, "Logins", context))
            {
                ParseValueList(child, Logins);
                return;
            }

            if (IsElement(child, "PartitionFunctions", context))
            {
                ParseValueList(child, PartitionFunctions);
                return;
            }

            if (IsElement(child, "PartitionSchemes", context))
            {
                ParseValueList(child, PartitionSchemes);
                return;
            }

            if (IsElement(child, "Rules", context))
            {
                ParseValueList(child, Rules);
                return;
            }

            if (IsElement(child, "Schemas", context))
            {
                ParseValueList(child, Schemas);
                return;
            }

            if (IsElement(child, "SqlAssemblies", context))
            {
                ParseValueList(child, SqlAssemblies);
                return;
            }

            if (IsElement(child, "StoredProcedures", context))
            {
                ParseValueList(child, StoredProcedures);
                return;
            }

            if (IsElement(child, "Tables", context))
            {
                ParseValueList(child, Tables);
                return;
            }

            if (IsElement(child, "UserDefinedAggregates", context))
            {
                ParseValueList(child, UserDefinedAggregates);
                return;
            }

            if (IsElement(child, "UserDefinedDataTypes", context))
            {
                ParseValueList(child, UserDefinedDataTypes);
                return;
            }

            if (IsElement(child, "UserDefinedFunctions", context))
            {
                ParseValueList(child, UserDefinedFunctions);
                return;
            }

            if (IsElement(child, "UserDefinedTypes", context))
            {
                ParseValueList(child, UserDefinedTypes);
                return;
            }

            if (IsElement(child, "Users", context))
            {
                ParseValueList(child, Users);
                return;
            }

            if (IsElement(child, "Views", context))
            {
                ParseValueList(child, Views);
                return;
            }

            if (IsElement(child, "XmlSchemaCollections", context))
            {
                ParseValueList(child, XmlSchemaCollections);
                return;
            }

            // Reached only when no wrapper name matched.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Receives the property name that AddUnboundReference stored and the raw name as value. A
        /// successful lookup assigns the property and returns true. If LookupReference returns
        /// null, the code falls through; the second test cannot match the same name, so
        /// base.BindReference decides the result.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "DestinationConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigning through the setter runs SetReference and the change hook, so a
                    // bound connection behaves like one set in code.
                    DestinationConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "SourceConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    SourceConnection = referenceValue;
                    return true;
                }
            }

            // Reached for property names this class does not own and for connection names that did
            // not resolve here.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Sets the matching connection to null through its setter, so SetReference and the change
        /// hook run as for any assignment. base.ForceNull is called in every case, even after a
        /// match, and collectionIndex is only forwarded to it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "DestinationConnection")
            {
                DestinationConnection = null;
            }

            if (propertyName == "SourceConnection")
            {
                SourceConnection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Writes the base attributes first, then this node's in declaration order. Each value is
        /// passed with the value a new node has: default(bool) for most flags, true for CopySchema,
        /// null for the two database names, and default(...) for ExistingData.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "CopyAllDefaults", CopyAllDefaults, default(bool));
            EmitAttribute(builder, "CopyAllDriObjects", CopyAllDriObjects, default(bool));
            EmitAttribute(builder, "CopyAllObjects", CopyAllObjects, default(bool));
            EmitAttribute(builder, "CopyAllPartitionFunctions", CopyAllPartitionFunctions, default(bool));
            EmitAttribute(builder, "CopyAllPartitionSchemes", CopyAllPartitionSchemes, default(bool));
            EmitAttribute(builder, "CopyAllRules", CopyAllRules, default(bool));
            EmitAttribute(builder, "CopyAllSchemas", CopyAllSchemas, default(bool));
            EmitAttribute(builder, "CopyAllSqlAssemblies", CopyAllSqlAssemblies, default(bool));
            EmitAttribute(builder, "CopyAllStoredProcedures", CopyAllStoredProcedures, default(bool));
            EmitAttribute(builder, "CopyAllTables", CopyAllTables, default(bool));
            EmitAttribute(builder, "CopyAllUserDefinedAggregates", CopyAllUserDefinedAggregates, default(bool));
            EmitAttribute(builder, "CopyAllUserDefinedDataTypes", CopyAllUserDefinedDataTypes, default(bool));
            EmitAttribute(builder, "CopyAllUserDefinedFunctions", CopyAllUserDefinedFunctions, default(bool));
            EmitAttribute(builder, "CopyAllUserDefinedTypes", CopyAllUserDefinedTypes, default(bool));
            EmitAttribute(builder, "CopyAllViews", CopyAllViews, default(bool));
            EmitAttribute(builder, "CopyAllXmlSchemaCollections", CopyAllXmlSchemaCollections, default(bool));
            EmitAttribute(builder, "CopyData", CopyData, default(bool));
            EmitAttribute(builder, "CopyDatabaseRoles", CopyDatabaseRoles, default(bool));
            EmitAttribute(builder, "CopyDatabaseUsers", CopyDatabaseUsers, default(bool));
            EmitAttribute(builder, "CopyForeignKeys", CopyForeignKeys, default(bool));
            EmitAttribute(builder, "CopyFullTextIndexes", CopyFullTextIndexes, default(bool));
            EmitAttribute(builder, "CopyIndexes", CopyIndexes, default(bool));
            EmitAttribute(builder, "CopyObjectLevelPermissions", CopyObjectLevelPermissions, default(bool));
            EmitAttribute(builder, "CopyPrimaryKeys", CopyPrimaryKeys, default(bool));
            // The one flag given true as its default, matching the _copySchema initializer.
            // Passing default(bool) here would disagree with the value a new node reports.
            EmitAttribute(builder, "CopySchema", CopySchema, true);
            EmitAttribute(builder, "CopySqlServerLogins", CopySqlServerLogins, default(bool));
            EmitAttribute(builder, "CopyTriggers", CopyTriggers, default(bool));
            // References go through EmitReferenceAttribute under the ...Name attribute names that
            // ParseAttribute accepts, and take no default argument.
            EmitReferenceAttribute(builder, "DestinationConnectionName", DestinationConnection);
            // DestinationDatabase is written under DestinationDatabaseName so that ParseAttribute
            // reads it back into the same property.
            EmitAttribute(builder, "DestinationDatabaseName", DestinationDatabase, null);
            EmitAttribute(builder, "DestinationTranslateChar", DestinationTranslateChar, default(bool));
            EmitAttribute(builder, "DropObjectsFirst", DropObjectsFirst, default(bool));
            // The enum's default matches the uninitialized _existingData field.
            EmitAttribute(builder, "ExistingData", ExistingData, default(TransferSqlServerObjectTaskExistingDataOption));
            EmitAttribute(builder, "GenerateScriptsInUnicode", GenerateScriptsInUnicode, default(bool));
            EmitAttribute(builder, "IncludeDependentObjects", IncludeDependentObjects, default(bool));
            EmitAttribute(builder, "IncludeExtendedProperties", IncludeExtendedProperties, default(bool));
            EmitReferenceAttribute(builder, "SourceConnectionName", SourceConnection);
            EmitAttribute(builder, "SourceDatabaseName", SourceDatabase, null);
            EmitAttribute(builder, "SourceTranslateChar", SourceTranslateChar, default(bool));
            EmitAttribute(builder, "UseCollation", UseCollation, default(bool));
        }

        /// <summary>
        /// Base children come first, then each list in a fixed order. Every EmitValueList call sits
        /// to the left of ||, so each one runs; with hasChildren first, short-circuiting would skip
        /// all later lists once any earlier one had reported output. Once hasChildren is true it
        /// stays true.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitValueList(builder, indentCount, "Defaults", "Default", Defaults) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Logins", "Login", Logins) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "PartitionFunctions", "PartitionFunction", PartitionFunctions) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "PartitionSchemes", "PartitionScheme", PartitionSchemes) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Rules", "Rule", Rules) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Schemas", "Schema", Schemas) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "SqlAssemblies", "SqlAssembly", SqlAssemblies) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "StoredProcedures", "StoredProcedure", StoredProcedures) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Tables", "Table", Tables) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "UserDefinedAggregates", "UserDefinedAggregate", UserDefinedAggregates) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "UserDefinedDataTypes", "UserDefinedDataType", UserDefinedDataTypes) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "UserDefinedFunctions", "UserDefinedFunction", UserDefinedFunctions) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "UserDefinedTypes", "UserDefinedType", UserDefinedTypes) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Users", "User", Users) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "Views", "View", Views) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "XmlSchemaCollections", "XmlSchemaCollection", XmlSchemaCollections) || hasChildren;
            // True when the base or any list call reported output.
            return hasChildren;
        }

        /// <summary>
        /// Checks the lists in the same order as GetBimlChildFragment and asks the base last. The
        /// first non-empty list ends the evaluation, so the base is asked only when every list is
        /// empty.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Defaults.Count > 0 || Logins.Count > 0 || PartitionFunctions.Count > 0 || PartitionSchemes.Count > 0 || Rules.Count > 0 || Schemas.Count > 0 || SqlAssemblies.Count > 0 || StoredProcedures.Count > 0 || Tables.Count > 0 || UserDefinedAggregates.Count > 0 || UserDefinedDataTypes.Count > 0 || UserDefinedFunctions.Count > 0 || UserDefinedTypes.Count > 0 || Users.Count > 0 || Views.Count > 0 || XmlSchemaCollections.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Returns the base list unchanged: this class's own members are flags, text, an enum,
        /// connection references and string lists, and none of them is added here.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of this type under parentItem and copies the two XmlMapping
            // names so its element and property mapping match. No settings are copied here;
            // DuplicateInto does that.
            return new AstTransferSqlServerObjectsTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the inherited values when ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstTransferSqlServerObjectsTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Scalars are assigned through the target's setters in declaration order, so each one
            // passes through SetValue and the target's own counter rather than being copied field
            // by field.
            result.CopyAllDefaults = CopyAllDefaults;
            result.CopyAllDriObjects = CopyAllDriObjects;
            result.CopyAllObjects = CopyAllObjects;
            result.CopyAllPartitionFunctions = CopyAllPartitionFunctions;
            result.CopyAllPartitionSchemes = CopyAllPartitionSchemes;
            result.CopyAllRules = CopyAllRules;
            result.CopyAllSchemas = CopyAllSchemas;
            result.CopyAllSqlAssemblies = CopyAllSqlAssemblies;
            result.CopyAllStoredProcedures = CopyAllStoredProcedures;
            result.CopyAllTables = CopyAllTables;
            result.CopyAllUserDefinedAggregates = CopyAllUserDefinedAggregates;
            result.CopyAllUserDefinedDataTypes = CopyAllUserDefinedDataTypes;
            result.CopyAllUserDefinedFunctions = CopyAllUserDefinedFunctions;
            result.CopyAllUserDefinedTypes = CopyAllUserDefinedTypes;
            result.CopyAllViews = CopyAllViews;
            result.CopyAllXmlSchemaCollections = CopyAllXmlSchemaCollections;
            result.CopyData = CopyData;
            result.CopyDatabaseRoles = CopyDatabaseRoles;
            result.CopyDatabaseUsers = CopyDatabaseUsers;
            result.CopyForeignKeys = CopyForeignKeys;
            result.CopyFullTextIndexes = CopyFullTextIndexes;
            result.CopyIndexes = CopyIndexes;
            result.CopyObjectLevelPermissions = CopyObjectLevelPermissions;
            result.CopyPrimaryKeys = CopyPrimaryKeys;
            // Copied like every other flag, so a target built by DuplicateHusk, which starts true,
            // ends with this node's value, whether true or false.
            result.CopySchema = CopySchema;
            result.CopySqlServerLogins = CopySqlServerLogins;
            result.CopyTriggers = CopyTriggers;
            // Connections are passed through DuplicateReference with duplicateMapping instead of
            // being assigned straight across like the other scalars.
            result.DestinationConnection = DuplicateReference(DestinationConnection, duplicateMapping);
            result.DestinationDatabase = DestinationDatabase;
            result.DestinationTranslateChar = DestinationTranslateChar;
            result.DropObjectsFirst = DropObjectsFirst;
            result.ExistingData = ExistingData;
            result.GenerateScriptsInUnicode = GenerateScriptsInUnicode;
            result.IncludeDependentObjects = IncludeDependentObjects;
            result.IncludeExtendedProperties = IncludeExtendedProperties;
            result.SourceConnection = DuplicateReference(SourceConnection, duplicateMapping);
            result.SourceDatabase = SourceDatabase;
            result.SourceTranslateChar = SourceTranslateChar;
            result.UseCollation = UseCollation;
            // Each list is cleared and refilled, so the target keeps its own list object holding
            // exactly this node's names in this order. For example, target [x] with source [a, b]
            // ends as [a, b].
            result.Defaults.Clear();
            result.Defaults.AddRange(Defaults);
            result.Logins.Clear();
            result.Logins.AddRange(Logins);
            result.PartitionFunctions.Clear();
            result.PartitionFunctions.AddRange(PartitionFunctions);
            result.PartitionSchemes.Clear();
            result.PartitionSchemes.AddRange(PartitionSchemes);
            result.Rules.Clear();
            result.Rules.AddRange(Rules);
            result.Schemas.Clear();
            result.Schemas.AddRange(Schemas);
            result.SqlAssemblies.Clear();
            result.SqlAssemblies.AddRange(SqlAssemblies);
            result.StoredProcedures.Clear();
            result.StoredProcedures.AddRange(StoredProcedures);
            result.Tables.Clear();
            result.Tables.AddRange(Tables);
            result.UserDefinedAggregates.Clear();
            result.UserDefinedAggregates.AddRange(UserDefinedAggregates);
            result.UserDefinedDataTypes.Clear();
            result.UserDefinedDataTypes.AddRange(UserDefinedDataTypes);
            result.UserDefinedFunctions.Clear();
            result.UserDefinedFunctions.AddRange(UserDefinedFunctions);
            result.UserDefinedTypes.Clear();
            result.UserDefinedTypes.AddRange(UserDefinedTypes);
            result.Users.Clear();
            result.Users.AddRange(Users);
            result.Views.Clear();
            result.Views.AddRange(Views);
            result.XmlSchemaCollections.Clear();
            result.XmlSchemaCollections.AddRange(XmlSchemaCollections);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // base.MergeFrom runs first, and then the direct cast throws InvalidCastException if
            // frameworkItem is another type. Every scalar and list is taken from node, replacing
            // this node's values rather than combining them.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstTransferSqlServerObjectsTaskNode)frameworkItem;
            CopyAllDefaults = node.CopyAllDefaults;
            CopyAllDriObjects = node.CopyAllDriObjects;
            CopyAllObjects = node.CopyAllObjects;
            CopyAllPartitionFunctions = node.CopyAllPartitionFunctions;
            CopyAllPartitionSchemes = node.CopyAllPartitionSchemes;
            CopyAllRules = node.CopyAllRules;
            CopyAllSchemas = node.CopyAllSchemas;
            CopyAllSqlAssemblies = node.CopyAllSqlAssemblies;
            CopyAllStoredProcedures = node.CopyAllStoredProcedures;
            CopyAllTables = node.CopyAllTables;
            CopyAllUserDefinedAggregates = node.CopyAllUserDefinedAggregates;
            CopyAllUserDefinedDataTypes = node.CopyAllUserDefinedDataTypes;
            CopyAllUserDefinedFunctions = node.CopyAllUserDefinedFunctions;
            CopyAllUserDefinedTypes = node.CopyAllUserDefinedTypes;
            CopyAllViews = node.CopyAllViews;
            CopyAllXmlSchemaCollections = node.CopyAllXmlSchemaCollections;
            CopyData = node.CopyData;
            CopyDatabaseRoles = node.CopyDatabaseRoles;
            CopyDatabaseUsers = node.CopyDatabaseUsers;
            CopyForeignKeys = node.CopyForeignKeys;
            CopyFullTextIndexes = node.CopyFullTextIndexes;
            CopyIndexes = node.CopyIndexes;
            CopyObjectLevelPermissions = node.CopyObjectLevelPermissions;
            CopyPrimaryKeys = node.CopyPrimaryKeys;
            CopySchema = node.CopySchema;
            CopySqlServerLogins = node.CopySqlServerLogins;
            CopyTriggers = node.CopyTriggers;
            // Unlike DuplicateInto, connections are assigned as they are, so after the merge both
            // nodes refer to the same connection objects. unboundReferences and mergeBoundXObjects
            // are used only by the base call.
            DestinationConnection = node.DestinationConnection;
            DestinationDatabase = node.DestinationDatabase;
            DestinationTranslateChar = node.DestinationTranslateChar;
            DropObjectsFirst = node.DropObjectsFirst;
            ExistingData = node.ExistingData;
            GenerateScriptsInUnicode = node.GenerateScriptsInUnicode;
            IncludeDependentObjects = node.IncludeDependentObjects;
            IncludeExtendedProperties = node.IncludeExtendedProperties;
            SourceConnection = node.SourceConnection;
            SourceDatabase = node.SourceDatabase;
            SourceTranslateChar = node.SourceTranslateChar;
            UseCollation = node.UseCollation;
            // Lists are replaced, not appended: this node's names are discarded and node's names
            // are added in order.
            Defaults.Clear();
            Defaults.AddRange(node.Defaults);
            Logins.Clear();
            Logins.AddRange(node.Logins);
            PartitionFunctions.Clear();
            PartitionFunctions.AddRange(node.PartitionFunctions);
            PartitionSchemes.Clear();
            PartitionSchemes.AddRange(node.PartitionSchemes);
            Rules.Clear();
            Rules.AddRange(node.Rules);
            Schemas.Clear();
            Schemas.AddRange(node.Schemas);
            SqlAssemblies.Clear();
            SqlAssemblies.AddRange(node.SqlAssemblies);
            StoredProcedures.Clear();
            StoredProcedures.AddRange(node.StoredProcedures);
            Tables.Clear();
            Tables.AddRange(node.Tables);
            UserDefinedAggregates.Clear();
            UserDefinedAggregates.AddRange(node.UserDefinedAggregates);
            UserDefinedDataTypes.Clear();
            UserDefinedDataTypes.AddRange(node.UserDefinedDataTypes);
            UserDefinedFunctions.Clear();
            UserDefinedFunctions.AddRange(node.UserDefinedFunctions);
            UserDefinedTypes.Clear();
            UserDefinedTypes.AddRange(node.UserDefinedTypes);
            Users.Clear();
            Users.AddRange(node.Users);
            Views.Clear();
            Views.AddRange(node.Views);
            XmlSchemaCollections.Clear();
            XmlSchemaCollections.AddRange(node.XmlSchemaCollections);
        }

        /// <summary>
        /// Every helper gets the requested propertyName along with its own property name. The base
        /// call comes first, and the rest follow declaration order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CopyAllDefaults", CopyAllDefaults);
            EmitAttributeXml(propertyName, "CopyAllDriObjects", CopyAllDriObjects);
            EmitAttributeXml(propertyName, "CopyAllObjects", CopyAllObjects);
            EmitAttributeXml(propertyName, "CopyAllPartitionFunctions", CopyAllPartitionFunctions);
            EmitAttributeXml(propertyName, "CopyAllPartitionSchemes", CopyAllPartitionSchemes);
            EmitAttributeXml(propertyName, "CopyAllRules", CopyAllRules);
            EmitAttributeXml(propertyName, "CopyAllSchemas", CopyAllSchemas);
            EmitAttributeXml(propertyName, "CopyAllSqlAssemblies", CopyAllSqlAssemblies);
            EmitAttributeXml(propertyName, "CopyAllStoredProcedures", CopyAllStoredProcedures);
            EmitAttributeXml(propertyName, "CopyAllTables", CopyAllTables);
            EmitAttributeXml(propertyName, "CopyAllUserDefinedAggregates", CopyAllUserDefinedAggregates);
            EmitAttributeXml(propertyName, "CopyAllUserDefinedDataTypes", CopyAllUserDefinedDataTypes);
            EmitAttributeXml(propertyName, "CopyAllUserDefinedFunctions", CopyAllUserDefinedFunctions);
            EmitAttributeXml(propertyName, "CopyAllUserDefinedTypes", CopyAllUserDefinedTypes);
            EmitAttributeXml(propertyName, "CopyAllViews", CopyAllViews);
            EmitAttributeXml(propertyName, "CopyAllXmlSchemaCollections", CopyAllXmlSchemaCollections);
            EmitAttributeXml(propertyName, "CopyData", CopyData);
            EmitAttributeXml(propertyName, "CopyDatabaseRoles", CopyDatabaseRoles);
            EmitAttributeXml(propertyName, "CopyDatabaseUsers", CopyDatabaseUsers);
            EmitAttributeXml(propertyName, "CopyForeignKeys", CopyForeignKeys);
            EmitAttributeXml(propertyName, "CopyFullTextIndexes", CopyFullTextIndexes);
            EmitAttributeXml(propertyName, "CopyIndexes", CopyIndexes);
            EmitAttributeXml(propertyName, "CopyObjectLevelPermissions", CopyObjectLevelPermissions);
            EmitAttributeXml(propertyName, "CopyPrimaryKeys", CopyPrimaryKeys);
            EmitAttributeXml(propertyName, "CopySchema", CopySchema);
            EmitAttributeXml(propertyName, "CopySqlServerLogins", CopySqlServerLogins);
            EmitAttributeXml(propertyName, "CopyTriggers", CopyTriggers);
            // References take both the property name and the attribute name
            // DestinationConnectionName, the pair that links the model name to its markup.
            EmitReferenceXml(propertyName, "DestinationConnection", "DestinationConnectionName", DestinationConnection);
            // Four-argument form for the database names, because the property DestinationDatabase
            // appears in markup as DestinationDatabaseName. The bool and enum calls pass one name
            // because the two names are equal.
            EmitAttributeXml(propertyName, "DestinationDatabase", "DestinationDatabaseName", DestinationDatabase);
            EmitAttributeXml(propertyName, "DestinationTranslateChar", DestinationTranslateChar);
            EmitAttributeXml(propertyName, "DropObjectsFirst", DropObjectsFirst);
            EmitAttributeXml(propertyName, "ExistingData", ExistingData);
            EmitAttributeXml(propertyName, "GenerateScriptsInUnicode", GenerateScriptsInUnicode);
            EmitAttributeXml(propertyName, "IncludeDependentObjects", IncludeDependentObjects);
            EmitAttributeXml(propertyName, "IncludeExtendedProperties", IncludeExtendedProperties);
            EmitReferenceXml(propertyName, "SourceConnection", "SourceConnectionName", SourceConnection);
            EmitAttributeXml(propertyName, "SourceDatabase", "SourceDatabaseName", SourceDatabase);
            EmitAttributeXml(propertyName, "SourceTranslateChar", SourceTranslateChar);
            EmitAttributeXml(propertyName, "UseCollation", UseCollation);
            // List calls pass the wrapper and item names, the same pairs used in
            // GetBimlChildFragment.
            EmitValueListXml(propertyName, "Defaults", "Default", Defaults);
            EmitValueListXml(propertyName, "Logins", "Login", Logins);
            EmitValueListXml(propertyName, "PartitionFunctions", "PartitionFunction", PartitionFunctions);
            EmitValueListXml(propertyName, "PartitionSchemes", "PartitionScheme", PartitionSchemes);
            EmitValueListXml(propertyName, "Rules", "Rule", Rules);
            EmitValueListXml(propertyName, "Schemas", "Schema", Schemas);
            EmitValueListXml(propertyName, "SqlAssemblies", "SqlAssembly", SqlAssemblies);
            EmitValueListXml(propertyName, "StoredProcedures", "StoredProcedure", StoredProcedures);
            EmitValueListXml(propertyName, "Tables", "Table", Tables);
            EmitValueListXml(propertyName, "UserDefinedAggregates", "UserDefinedAggregate", UserDefinedAggregates);
            EmitValueListXml(propertyName, "UserDefinedDataTypes", "UserDefinedDataType", UserDefinedDataTypes);
            EmitValueListXml(propertyName, "UserDefinedFunctions", "UserDefinedFunction", UserDefinedFunctions);
            EmitValueListXml(propertyName, "UserDefinedTypes", "UserDefinedType", UserDefinedTypes);
            EmitValueListXml(propertyName, "Users", "User", Users);
            EmitValueListXml(propertyName, "Views", "View", Views);
            EmitValueListXml(propertyName, "XmlSchemaCollections", "XmlSchemaCollection", XmlSchemaCollections);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Maps a property name to its current value. Bools and the enum come back boxed,
            // strings and connections as stored, and each list as the live instance, so a caller's
            // changes reach this node.
            switch (propertyName)
            {
                case "CopyAllDefaults":
                    return CopyAllDefaults;
                case "CopyAllDriObjects":
                    return CopyAllDriObjects;
                case "CopyAllObjects":
                    return CopyAllObjects;
                case "CopyAllPartitionFunctions":
                    return CopyAllPartitionFunctions;
                case "CopyAllPartitionSchemes":
                    return CopyAllPartitionSchemes;
                case "CopyAllRules":
                    return CopyAllRules;
                case "CopyAllSchemas":
                    return CopyAllSchemas;
                case "CopyAllSqlAssemblies":
                    return CopyAllSqlAssemblies;
                case "CopyAllStoredProcedures":
                    return CopyAllStoredProcedures;
                case "CopyAllTables":
                    return CopyAllTables;
                case "CopyAllUserDefinedAggregates":
                    return CopyAllUserDefinedAggregates;
                case "CopyAllUserDefinedDataTypes":
                    return CopyAllUserDefinedDataTypes;
                case "CopyAllUserDefinedFunctions":
                    return CopyAllUserDefinedFunctions;
                case "CopyAllUserDefinedTypes":
                    return CopyAllUserDefinedTypes;
                case "CopyAllViews":
                    return CopyAllViews;
                case "CopyAllXmlSchemaCollections":
                    return CopyAllXmlSchemaCollections;
                case "CopyData":
                    return CopyData;
                case "CopyDatabaseRoles":
                    return CopyDatabaseRoles;
                case "CopyDatabaseUsers":
                    return CopyDatabaseUsers;
                case "CopyForeignKeys":
                    return CopyForeignKeys;
                case "CopyFullTextIndexes":
                    return CopyFullTextIndexes;
                case "CopyIndexes":
                    return CopyIndexes;
                case "CopyObjectLevelPermissions":
                    return CopyObjectLevelPermissions;
                case "CopyPrimaryKeys":
                    return CopyPrimaryKeys;
                case "CopySchema":
                    return CopySchema;
                case "CopySqlServerLogins":
                    return CopySqlServerLogins;
                case "CopyTriggers":
                    return CopyTriggers;
                case "DestinationConnection":
                    return DestinationConnection;
                // Model names are used here, not the ...Name markup attributes.
                case "DestinationDatabase":
                    return DestinationDatabase;
                case "DestinationTranslateChar":
                    return DestinationTranslateChar;
                case "DropObjectsFirst":
                    return DropObjectsFirst;
                case "ExistingData":
                    return ExistingData;
                case "GenerateScriptsInUnicode":
                    return GenerateScriptsInUnicode;
                case "IncludeDependentObjects":
                    return IncludeDependentObjects;
                case "IncludeExtendedProperties":
                    return IncludeExtendedProperties;
                case "SourceConnection":
                    return SourceConnection;
                case "SourceDatabase":
                    return SourceDatabase;
                case "SourceTranslateChar":
                    return SourceTranslateChar;
                case "UseCollation":
                    return UseCollation;
                case "Defaults":
                    return Defaults;
                case "Logins":
                    return Logins;
                case "PartitionFunctions":
                    return PartitionFunctions;
                case "PartitionSchemes":
                    return PartitionSchemes;
                case "Rules":
                    return Rules;
                case "Schemas":
                    return Schemas;
                case "SqlAssemblies":
                    return SqlAssemblies;
                case "StoredProcedures":
                    return StoredProcedures;
                case "Tables":
                    return Tables;
                case "UserDefinedAggregates":
                    return UserDefinedAggregates;
                case "UserDefinedDataTypes":
                    return UserDefinedDataTypes;
                case "UserDefinedFunctions":
                    return UserDefinedFunctions;
                case "UserDefinedTypes":
                    return UserDefinedTypes;
                case "Users":
                    return Users;
                case "Views":
                    return Views;
                case "XmlSchemaCollections":
                    return XmlSchemaCollections;
                // Unmatched names, including markup names such as DestinationDatabaseName, go to
                // the base.
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Base members are written first. includeLeadingComma is passed by reference through
            // every call, so each append can see and update whether a member has already been
            // written; overrideProperties is only given to the base.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Scalars pass the same defaults as GetBimlAttributeFragment, together with
            // includeDefaultValues and includeNullValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllDefaults", CopyAllDefaults, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllDriObjects", CopyAllDriObjects, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllObjects", CopyAllObjects, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllPartitionFunctions", CopyAllPartitionFunctions, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllPartitionSchemes", CopyAllPartitionSchemes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllRules", CopyAllRules, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllSchemas", CopyAllSchemas, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllSqlAssemblies", CopyAllSqlAssemblies, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllStoredProcedures", CopyAllStoredProcedures, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllTables", CopyAllTables, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllUserDefinedAggregates", CopyAllUserDefinedAggregates, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllUserDefinedDataTypes", CopyAllUserDefinedDataTypes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllUserDefinedFunctions", CopyAllUserDefinedFunctions, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllUserDefinedTypes", CopyAllUserDefinedTypes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllViews", CopyAllViews, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyAllXmlSchemaCollections", CopyAllXmlSchemaCollections, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyData", CopyData, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyDatabaseRoles", CopyDatabaseRoles, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyDatabaseUsers", CopyDatabaseUsers, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyForeignKeys", CopyForeignKeys, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyFullTextIndexes", CopyFullTextIndexes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyIndexes", CopyIndexes, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyObjectLevelPermissions", CopyObjectLevelPermissions, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyPrimaryKeys", CopyPrimaryKeys, default(bool));
            // true again for CopySchema, keeping the JSON default in line with the initializer.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopySchema", CopySchema, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopySqlServerLogins", CopySqlServerLogins, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyTriggers", CopyTriggers, default(bool));
            // References use AppendJsonReference, which takes includeNullValues but no
            // includeDefaultValues or default argument.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "DestinationConnection", DestinationConnection);
            // The JSON member name is the property name DestinationDatabase, not the markup
            // attribute name.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DestinationDatabase", DestinationDatabase, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DestinationTranslateChar", DestinationTranslateChar, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DropObjectsFirst", DropObjectsFirst, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExistingData", ExistingData, default(TransferSqlServerObjectTaskExistingDataOption));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "GenerateScriptsInUnicode", GenerateScriptsInUnicode, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeDependentObjects", IncludeDependentObjects, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeExtendedProperties", IncludeExtendedProperties, default(bool));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "SourceConnection", SourceConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceDatabase", SourceDatabase, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceTranslateChar", SourceTranslateChar, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseCollation", UseCollation, default(bool));
            // Collections get the full option set, including includeEmptyCollections, and each is
            // passed under its plural property name.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Defaults", Defaults);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Logins", Logins);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PartitionFunctions", PartitionFunctions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PartitionSchemes", PartitionSchemes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Rules", Rules);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Schemas", Schemas);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "SqlAssemblies", SqlAssemblies);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "StoredProcedures", StoredProcedures);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Tables", Tables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "UserDefinedAggregates", UserDefinedAggregates);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "UserDefinedDataTypes", UserDefinedDataTypes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "UserDefinedFunctions", UserDefinedFunctions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "UserDefinedTypes", UserDefinedTypes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Users", Users);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Views", Views);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "XmlSchemaCollections", XmlSchemaCollections);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before the base is asked. Otherwise every
            // member must match.
            var node = value as AstTransferSqlServerObjectsTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Value members use object.Equals: bools and the enum are boxed, strings compare by
            // content, and null equals null. Connections go through ReferenceStructureEquals.
            // Lists use SequenceEqual, which depends on order and count: [a, b] vs [b, a] is
            // false, and [a] vs [a, a] is false. && stops at the first difference.
            return Equals(CopyAllDefaults, node.CopyAllDefaults)
                && Equals(CopyAllDriObjects, node.CopyAllDriObjects)
                && Equals(CopyAllObjects, node.CopyAllObjects)
                && Equals(CopyAllPartitionFunctions, node.CopyAllPartitionFunctions)
                && Equals(CopyAllPartitionSchemes, node.CopyAllPartitionSchemes)
                && Equals(CopyAllRules, node.CopyAllRules)
                && Equals(CopyAllSchemas, node.CopyAllSchemas)
                && Equals(CopyAllSqlAssemblies, node.CopyAllSqlAssemblies)
                && Equals(CopyAllStoredProcedures, node.CopyAllStoredProcedures)
                && Equals(CopyAllTables, node.CopyAllTables)
                && Equals(CopyAllUserDefinedAggregates, node.CopyAllUserDefinedAggregates)
                && Equals(CopyAllUserDefinedDataTypes, node.CopyAllUserDefinedDataTypes)
                && Equals(CopyAllUserDefinedFunctions, node.CopyAllUserDefinedFunctions)
                && Equals(CopyAllUserDefinedTypes, node.CopyAllUserDefinedTypes)
                && Equals(CopyAllViews, node.CopyAllViews)
                && Equals(CopyAllXmlSchemaCollections, node.CopyAllXmlSchemaCollections)
                && Equals(CopyData, node.CopyData)
                && Equals(CopyDatabaseRoles, node.CopyDatabaseRoles)
                && Equals(CopyDatabaseUsers, node.CopyDatabaseUsers)
                && Equals(CopyForeignKeys, node.CopyForeignKeys)
                && Equals(CopyFullTextIndexes, node.CopyFullTextIndexes)
                && Equals(CopyIndexes, node.CopyIndexes)
                && Equals(CopyObjectLevelPermissions, node.CopyObjectLevelPermissions)
                && Equals(CopyPrimaryKeys, node.CopyPrimaryKeys)
                && Equals(CopySchema, node.CopySchema)
                && Equals(CopySqlServerLogins, node.CopySqlServerLogins)
                && Equals(CopyTriggers, node.CopyTriggers)
                && ReferenceStructureEquals(DestinationConnection, node.DestinationConnection)
                && Equals(DestinationDatabase, node.DestinationDatabase)
                && Equals(DestinationTranslateChar, node.DestinationTranslateChar)
                && Equals(DropObjectsFirst, node.DropObjectsFirst)
                && Equals(ExistingData, node.ExistingData)
                && Equals(GenerateScriptsInUnicode, node.GenerateScriptsInUnicode)
                && Equals(IncludeDependentObjects, node.IncludeDependentObjects)
                && Equals(IncludeExtendedProperties, node.IncludeExtendedProperties)
                && ReferenceStructureEquals(SourceConnection, node.SourceConnection)
                && Equals(SourceDatabase, node.SourceDatabase)
                && Equals(SourceTranslateChar, node.SourceTranslateChar)
                && Equals(UseCollation, node.UseCollation)
                && System.Linq.Enumerable.SequenceEqual(Defaults, node.Defaults)
                && System.Linq.Enumerable.SequenceEqual(Logins, node.Logins)
                && System.Linq.Enumerable.SequenceEqual(PartitionFunctions, node.PartitionFunctions)
                && System.Linq.Enumerable.SequenceEqual(PartitionSchemes, node.PartitionSchemes)
                && System.Linq.Enumerable.SequenceEqual(Rules, node.Rules)
                && System.Linq.Enumerable.SequenceEqual(Schemas, node.Schemas)
                && System.Linq.Enumerable.SequenceEqual(SqlAssemblies, node.SqlAssemblies)
                && System.Linq.Enumerable.SequenceEqual(StoredProcedures, node.StoredProcedures)
                && System.Linq.Enumerable.SequenceEqual(Tables, node.Tables)
                && System.Linq.Enumerable.SequenceEqual(UserDefinedAggregates, node.UserDefinedAggregates)
                && System.Linq.Enumerable.SequenceEqual(UserDefinedDataTypes, node.UserDefinedDataTypes)
                && System.Linq.Enumerable.SequenceEqual(UserDefinedFunctions, node.UserDefinedFunctions)
                && System.Linq.Enumerable.SequenceEqual(UserDefinedTypes, node.UserDefinedTypes)
                && System.Linq.Enumerable.SequenceEqual(Users, node.Users)
                && System.Linq.Enumerable.SequenceEqual(Views, node.Views)
                && System.Linq.Enumerable.SequenceEqual(XmlSchemaCollections, node.XmlSchemaCollections);
        }
    }
}
