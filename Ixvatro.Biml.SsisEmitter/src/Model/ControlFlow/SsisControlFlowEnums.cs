/*
 * Enums for SSIS control-flow task settings: Execute SQL parameter directions and statement
 * sources, and maintenance-plan database, object, scan and statistics choices. Members tagged
 * EnumFriendlyValue carry a text that can differ from the member name, such as SampleByPercent for
 * Percent, and those enums name EnumFriendlyValueConverter as their TypeConverter.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	public enum SsisExecuteSqlParameterDirection
	{
		/// <summary>
		/// Values 1, 2 and 4 are distinct bits, but the enum has no Flags attribute, so their
		/// combinations are not named members.
		/// </summary>
		Input = 1,
		Output = 2,
		ReturnValue = 4
	}

	public enum SsisExecuteSqlSqlStatementSourceType
	{
		DirectInput = 1,
		FileConnection = 2,
		Variable = 3
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisMaintenancePlanDatabaseSelectionType>))]
	public enum SsisMaintenancePlanDatabaseSelectionType
	{
		[EnumFriendlyValue("All")]
		All = 1,
		[EnumFriendlyValue("System")]
		System = 2,
		[EnumFriendlyValue("User")]
		User = 3,
		[EnumFriendlyValue("Specific")]
		Specific = 4,
		[EnumFriendlyValue("None")]
		None = 0
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisMaintenancePlanObjectSelectionType>))]
	public enum SsisMaintenancePlanObjectSelectionType
	{
		[EnumFriendlyValue("Tables")]
		Tables = 0,
		[EnumFriendlyValue("Views")]
		Views = 1,
		[EnumFriendlyValue("Everything")]
		Everything = -1
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisUpdateScanType>))]
	public enum SsisUpdateScanType
	{
		[EnumFriendlyValue("SampleByPercent")]
		Percent = 1,
		[EnumFriendlyValue("SampleByRows")]
		Rows = 2,
		[EnumFriendlyValue("FullScan")]
		FullScan = 3,
		[EnumFriendlyValue("Resample")]
		Resample = 4,
		[EnumFriendlyValue("Default")]
		Default = 0
	}

	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisUpdateStatisticsType>))]
	public enum SsisUpdateStatisticsType
	{
		[EnumFriendlyValue("IndexStatistics")]
		IndexStatistics = 0,
		[EnumFriendlyValue("ColumnStatistics")]
		ColumnStatistics = 1,
		[EnumFriendlyValue("AllExistingStatistics")]
		AllExistingStatistics = 2
	}
}
