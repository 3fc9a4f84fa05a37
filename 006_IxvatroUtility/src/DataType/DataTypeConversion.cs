using System;
using System.Data;
using System.Globalization;

namespace Ixvatro.Utility.DataType
{
	/// <summary>
	/// Maps .NET type codes to ADO.NET types and default values.
	/// </summary>
	public static class DataTypeConversion
	{
		/// <summary>
		/// Maps a .NET type code to the matching DbType. Object, DBNull and Empty map to Object.
		/// </summary>
		public static DbType ToDbType(TypeCode typeCode)
		{
			switch (typeCode)
			{
				case TypeCode.Boolean: return DbType.Boolean;
				case TypeCode.Char: return DbType.StringFixedLength;
				case TypeCode.SByte: return DbType.SByte;
				case TypeCode.Byte: return DbType.Byte;
				case TypeCode.Int16: return DbType.Int16;
				case TypeCode.UInt16: return DbType.UInt16;
				case TypeCode.Int32: return DbType.Int32;
				case TypeCode.UInt32: return DbType.UInt32;
				case TypeCode.Int64: return DbType.Int64;
				case TypeCode.UInt64: return DbType.UInt64;
				case TypeCode.Single: return DbType.Single;
				case TypeCode.Double: return DbType.Double;
				case TypeCode.Decimal: return DbType.Decimal;
				case TypeCode.DateTime: return DbType.DateTime;
				case TypeCode.String: return DbType.String;
				default: return DbType.Object;
			}
		}

		/// <summary>
		/// The default value of the type: false, a zero of the numeric type, the empty string,
		/// DateTime.MinValue, '\0', or null for Object, DBNull and Empty.
		/// </summary>
		public static object CalculateDefaultValue(TypeCode typeCode)
		{
			switch (typeCode)
			{
				case TypeCode.String:
					return string.Empty;
				case TypeCode.Object:
				case TypeCode.DBNull:
				case TypeCode.Empty:
					return null;
				case TypeCode.Boolean:
					return false;
				case TypeCode.Char:
					return '\0';
				case TypeCode.DateTime:
					return DateTime.MinValue;
				default:
					// The numeric types: a zero of that type.
					return Convert.ChangeType(0, typeCode, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Reads an Excel serial date (an OLE automation date number), optionally wrapped in
		/// quotes. Returns null when the text is not a number or not a valid serial date.
		/// </summary>
		public static DateTime? ConvertExcelDateToDateTime(string value, bool stripQuotes)
		{
			if (value == null)
			{
				return null;
			}

			if (stripQuotes && value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0])
			{
				value = value.Substring(1, value.Length - 2);
			}

			double serial;
			if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out serial))
			{
				return null;
			}

			try
			{
				return DateTime.FromOADate(serial);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
