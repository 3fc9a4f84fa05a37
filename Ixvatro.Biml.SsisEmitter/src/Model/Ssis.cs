/*
 * Enums for SSIS package, task and data-flow settings. Values are set explicitly and often listed
 * out of numeric order. Members marked EnumFriendlyValue carry a separate text, and Flags enums
 * combine by bitwise or. Where 0 is not a member, as in SsisIsolationLevel or
 * SsisPrecedenceEvaluationOperation, default(T) names no value.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Biml.SsisEmitter.Model
{
	public enum ResourceStorageType
	{
		/// <summary>Not set; readers treat it as their usual storage (a file connection).</summary>
		Default = -1,
		DirectInput = 0,
		Variable = 1,
		FileConnection = 2
	}

	public enum SsisBoolean
	{
		/// <summary>
		/// -1 for True follows the COM VARIANT_BOOL convention of all bits set;
		/// default(SsisBoolean) is False.
		/// </summary>
		True = -1,
		False = 0
	}

	/// <summary>
	/// Friendly texts drop the DTSBulkInsert_DataFileType_ prefix, so value 0 reads as Char.
	/// </summary>
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisBulkInsertDataFileType>))]
	public enum SsisBulkInsertDataFileType
	{
		[EnumFriendlyValue("Char")]
		DTSBulkInsert_DataFileType_Char = 0,

		[EnumFriendlyValue("Native")]
		DTSBulkInsert_DataFileType_Native = 1,

		[EnumFriendlyValue("WideChar")]
		DTSBulkInsert_DataFileType_WideChar = 2,

		[EnumFriendlyValue("WideNative")]
		DTSBulkInsert_DataFileType_WideNative = 3
	}

	/// <summary>
	/// Each member is one bit, so options combine with |: Lowercase | FullWidth = 256 + 8388608 =
	/// 8388864. The listing is not in numeric order; HalfWidth (4194304) is below FullWidth.
	/// </summary>
	[System.Flags]
	public enum SsisCharacterMappingOptions
	{
		Lowercase = 256,
		Uppercase = 512,
		ByteReversal = 2048,
		FullWidth = 8388608,
		HalfWidth = 4194304,
		Hiragana = 1048576,
		Katakana = 2097152,
		LinguisticCasing = 16777216,
		SimplifiedChinese = 33554432,
		TraditionalChinese = 67108864,
		None = 0
	}

	/// <summary>
	/// Numbered in reverse of the listing, and the default 0 is Never.
	/// </summary>
	public enum SsisCheckpointUsage
	{
		Always = 2,
		IfExists = 1,
		Never = 0
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisConfigurationType>))]
	public enum SsisConfigurationType
	{
		[EnumFriendlyValue("ParentPackageVariable")]
		ParentVariable,

		[EnumFriendlyValue("XMLConfigurationFile")]
		ConfigFile,

		[EnumFriendlyValue("EnvironmentVariable")]
		EnvVariable,

		[EnumFriendlyValue("RegistryEntry")]
		RegEntry,

		[EnumFriendlyValue("IndirectParentPackageVariable")]
		IParentVariable,

		[EnumFriendlyValue("IndirectXMLConfigurationFile")]
		IConfigFile,

		[EnumFriendlyValue("IndirectRegistryEntry")]
		IRegEntry,

		[EnumFriendlyValue("SQLServer")]
		SqlServer,

		[EnumFriendlyValue("INIFile")]
		IniFile,

		[EnumFriendlyValue("IndirectSQLServer")]
		ISqlServer,

		[EnumFriendlyValue("IndirectINIFile")]
		IIniFile
	}

	public enum SsisCustomPropertyExpressionType
	{
		None = 0,
		Notify = 1
	}

	public enum SsisExecResult
	{
		Success = 0,
		Failure = 1,
		Completion = 2,
		Canceled = 3
	}

	/// <summary>
	/// Friendly texts differ from member names; FileExists reads as ExistingFile and FolderExists
	/// as ExistingFolder.
	/// </summary>
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisFileUsageType>))]
	public enum SsisFileUsageType
	{
		[EnumFriendlyValue("ExistingFile")]
		FileExists = 0,

		[EnumFriendlyValue("CreateFile")]
		CreateFile = 1,

		[EnumFriendlyValue("ExistingFolder")]
		FolderExists = 2,

		[EnumFriendlyValue("CreateFolder")]
		CreateFolder = 3
	}

	/// <summary>
	/// None is -1 and Success is 0, so an unset field of this type means Success, not None.
	/// </summary>
	public enum SsisForceExecutionResult
	{
		Completion = 2,
		Failure = 1,
		None = -1,
		Success = 0
	}

	public enum SsisFuzzyGroupingNumeral
	{
		Neither = 0,
		Leading = 1,
		Trailing = 2,
		/// <summary>
		/// Not a Flags enum, yet 3 equals Leading | Trailing (1 | 2).
		/// </summary>
		LeadingAndTrailing = 3
	}

	/// <summary>
	/// The default 0 is ReuseExistingIndex, not CreateNewIndex.
	/// </summary>
	public enum SsisFuzzyLookupMatchIndexOption
	{
		CreateNewIndex = 1,
		ReuseExistingIndex = 0,
		GenerateAndMaintainNewIndex = 3,
		GenerateAndPersistNewIndex = 2
	}

	/// <summary>
	/// Bits combine with |: MapFoldCZone | MapPrecomposed = 16 + 32 = 48. NoMapping is 0.
	/// </summary>
	[System.Flags]
	public enum SsisFuzzyLookupTransformExtendedComparisonOptions
	{
		NoMapping = 0,
		MapExpandLigatures = 8192,
		MapFoldCZone = 16,
		MapFoldDigits = 128,
		MapPrecomposed = 32
	}

	/// <summary>
	/// Each level other than Unspecified is a distinct power of two, from 16 up to 16777216.
	/// Unspecified is -1, and 0 matches no member.
	/// </summary>
	public enum SsisIsolationLevel
	{
		Unspecified = -1,
		Chaos = 16,
		ReadUncommitted = 256,
		ReadCommitted = 4096,
		RepeatableRead = 65536,
		Serializable = 1048576,
		Snapshot = 16777216
	}

	public enum SsisLoggingMode
	{
		Inherit = 0,
		// The Biml name of Inherit; EnumTranslator converts by name.
		UseParentSetting = Inherit,
		Enabled = 1,
		Disabled = 2
	}

	/// <summary>
	/// The default 0 is OleDbConnection.
	/// </summary>
	public enum SsisLookupConnectionType
	{
		OleDbConnection = 0,
		CacheConnection = 1
	}

	/// <summary>
	/// Left outer join is 1 and inner join is 2, so the default 0 is a full outer join.
	/// </summary>
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisMergeJoinType>))]
	public enum SsisMergeJoinType
	{
		[EnumFriendlyValue("FullOuterJoin")]
		JOIN_FULL = 0,

		[EnumFriendlyValue("InnerJoin")]
		JOIN_INNER = 2,

		[EnumFriendlyValue("LeftOuterJoin")]
		JOIN_LEFT = 1
	}

	/// <summary>
	/// Friendly texts drop the DTSMQStringMessageCompare_ prefix, such as ExactMatch for 1.
	/// </summary>
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisMessageQueueStringComparison>))]
	public enum SsisMessageQueueStringComparison
	{
		[EnumFriendlyValue("None")]
		DTSMQStringMessageCompare_None = 0,

		[EnumFriendlyValue("ExactMatch")]
		DTSMQStringMessageCompare_ExactMatch = 1,

		[EnumFriendlyValue("IgnoreCase")]
		DTSMQStringMessageCompare_IgnoreCase = 2,

		[EnumFriendlyValue("Containing")]
		DTSMQStringMessageCompare_Containing = 3
	}

	/// <summary>
	/// Numeric order is Default 0, AboveNormal 1, Normal 2, BelowNormal 3, Idle 4, which differs
	/// from the alphabetical listing.
	/// </summary>
	public enum SsisPackagePriorityClass
	{
		AboveNormal = 1,
		BelowNormal = 3,
		Default = 0,
		Idle = 4,
		Normal = 2
	}

	public enum SsisPackageType
	{
		Default = 0,
		DTSDesigner = 2,
		DTSDesigner100 = 5,
		DTSWizard = 1,
		SQLDBMaint = 6,
		SQLReplication = 3
	}

	/// <summary>
	/// No member is 0. ExpressionOrConstraint is 4, so this is not a Flags enum even though 3
	/// equals 1 | 2.
	/// </summary>
	public enum SsisPrecedenceEvaluationOperation
	{
		Constraint = 2,
		Expression = 1,
		ExpressionAndConstraint = 3,
		ExpressionOrConstraint = 4
	}

	/// <summary>
	/// The listing is alphabetical, not numeric; the default 0 is DontSaveSensitive.
	/// </summary>
	public enum SsisProtectionLevel
	{
		DontSaveSensitive = 0,
		EncryptAllWithPassword = 3,
		EncryptAllWithUserKey = 4,
		EncryptSensitiveWithPassword = 2,
		EncryptSensitiveWithUserKey = 1,
		ServerStorage = 5
	}

	/// <summary>
	/// The default 0 is CreateAlways.
	/// </summary>
	public enum SsisRawFileWriteOption
	{
		Append = 2,
		CreateAlways = 0,
		CreateOnce = 1,
		TruncateAndAppend = 3
	}

	/// <summary>
	/// 3 is unused; FailComponent is 4. NotSet (-1) marks a disposition that error handling leaves
	/// alone.
	/// </summary>
	public enum SsisRowDisposition
	{
		NotSet = -1,
		FailComponent = 4,
		IgnoreFailure = 1,
		NotUsed = 0,
		RedirectRow = 2
	}

	/// <summary>
	/// Join is 1 and StartOrJoin is 2, and the default 0 is NoTransaction.
	/// </summary>
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisTransactionOption>))]
	public enum SsisTransactionOption
	{
		[EnumFriendlyValue("NoTransaction")]
		NoTransaction = 0,

		[EnumFriendlyValue("StartOrJoin")]
		StartOrJoin = 2,

		[EnumFriendlyValue("Join")]
		Join = 1
	}

	/// <summary>
	/// Member names are lowercase, and the default 0 is readOnly.
	/// </summary>
	public enum SsisUsageType
	{
		ignored = 2,
		readOnly = 0,
		readWrite = 1
	}

	/// <summary>
	/// In the three WMI enums below, friendly texts differ from member names;
	/// LogTheEventAndFireDTSEvent reads as LogEventFireSsisEvent.
	/// </summary>
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisWmiEventWatcherActionAtEvent>))]
	public enum SsisWmiEventWatcherActionAtEvent
	{
		[EnumFriendlyValue("LogEventFireSsisEvent")]
		LogTheEventAndFireDTSEvent = 0,

		[EnumFriendlyValue("LogEvent")]
		LogTheEvent = 1
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisWmiEventWatcherActionAtTimeout>))]
	public enum SsisWmiEventWatcherActionAtTimeout
	{
		[EnumFriendlyValue("LogTimeout")]
		LogTimeout = 0,

		[EnumFriendlyValue("LogTimeoutFireSsisEvent")]
		LogTimeoutAndFireDTSEvent = 1
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisWmiEventWatcherAfterEvent>))]
	public enum SsisWmiEventWatcherAfterEvent
	{
		[EnumFriendlyValue("ReturnSuccess")]
		ReturnWithSuccess = 0,

		[EnumFriendlyValue("ReturnFailure")]
		ReturnWithFailure = 1,

		[EnumFriendlyValue("WatchForEventAgain")]
		WatchfortheEventAgain = 2
	}

	/// <summary>
	/// Bits combine with |: IgnoreComments | IgnoreWhitespace = 2 + 8 = 10.
	/// </summary>
	[System.Flags]
	public enum SsisXmlTaskDiffOptions
	{
		None = 0,
		IgnoreChildOrder = 1,
		IgnoreComments = 2,
		IgnorePI = 4,
		IgnoreWhitespace = 8,
		IgnoreNamespaces = 16,
		IgnorePrefixes = 32,
		IgnoreXmlDecl = 64,
		IgnoreDtd = 128
	}
}
