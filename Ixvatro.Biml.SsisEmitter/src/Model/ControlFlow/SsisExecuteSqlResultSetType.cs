/*
 * Result-set modes for an Execute SQL task, numbered 1 to 4, so 0 matches no member.
 * ResultSetType_Rowset carries the friendly text Full rather than Rowset.
 */
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
	[TypeConverter(typeof(EnumFriendlyValueConverter<SsisExecuteSqlResultSetType>))]
	public enum SsisExecuteSqlResultSetType
	{
		[EnumFriendlyValue("None")]
		ResultSetType_None = 1,
		[EnumFriendlyValue("SingleRow")]
		ResultSetType_SingleRow = 2,
		[EnumFriendlyValue("Full")]
		ResultSetType_Rowset = 3,
		[EnumFriendlyValue("Xml")]
		ResultSetType_XML = 4
	}
}
