using System;
using System.Data;
using System.Data.OleDb;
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
		/// Maps a .NET type to the matching DbType: by its type code, and byte[], Guid,
		/// DateTimeOffset and TimeSpan by type. Any other type maps to Object.
		/// </summary>
		public static DbType ToDbType(Type type)
		{
			if (type == typeof(byte[])) return DbType.Binary;
			if (type == typeof(Guid)) return DbType.Guid;
			if (type == typeof(DateTimeOffset)) return DbType.DateTimeOffset;
			if (type == typeof(TimeSpan)) return DbType.Time;
			return type == null ? DbType.Object : ToDbType(Type.GetTypeCode(type));
		}

		/// <summary>
		/// Maps an OLE DB type to the DbType ADO.NET pairs with it.
		/// </summary>
		public static DbType ToDbType(OleDbType oleDbType)
		{
			switch (oleDbType)
			{
				case OleDbType.BigInt: return DbType.Int64;
				case OleDbType.Binary: return DbType.Binary;
				case OleDbType.Boolean: return DbType.Boolean;
				case OleDbType.BSTR: return DbType.String;
				case OleDbType.Char: return DbType.AnsiStringFixedLength;
				case OleDbType.Currency: return DbType.Currency;
				case OleDbType.Date: return DbType.DateTime;
				case OleDbType.DBDate: return DbType.Date;
				case OleDbType.DBTime: return DbType.Time;
				case OleDbType.DBTimeStamp: return DbType.DateTime;
				case OleDbType.Decimal: return DbType.Decimal;
				case OleDbType.Double: return DbType.Double;
				case OleDbType.Filetime: return DbType.DateTime;
				case OleDbType.Guid: return DbType.Guid;
				case OleDbType.Integer: return DbType.Int32;
				case OleDbType.LongVarBinary: return DbType.Binary;
				case OleDbType.LongVarChar: return DbType.AnsiString;
				case OleDbType.LongVarWChar: return DbType.String;
				case OleDbType.Numeric: return DbType.Decimal;
				case OleDbType.Single: return DbType.Single;
				case OleDbType.SmallInt: return DbType.Int16;
				case OleDbType.TinyInt: return DbType.SByte;
				case OleDbType.UnsignedBigInt: return DbType.UInt64;
				case OleDbType.UnsignedInt: return DbType.UInt32;
				case OleDbType.UnsignedSmallInt: return DbType.UInt16;
				case OleDbType.UnsignedTinyInt: return DbType.Byte;
				case OleDbType.VarBinary: return DbType.Binary;
				case OleDbType.VarChar: return DbType.AnsiString;
				case OleDbType.VarNumeric: return DbType.VarNumeric;
				case OleDbType.VarWChar: return DbType.String;
				case OleDbType.WChar: return DbType.StringFixedLength;
				default: return DbType.Object;
			}
		}

		/// <summary>
		/// Maps a SQL Server type to the DbType ADO.NET pairs with it.
		/// </summary>
		public static DbType ToDbType(SqlDbType sqlDbType)
		{
			switch (sqlDbType)
			{
				case SqlDbType.BigInt: return DbType.Int64;
				case SqlDbType.Binary: return DbType.Binary;
				case SqlDbType.Bit: return DbType.Boolean;
				case SqlDbType.Char: return DbType.AnsiStringFixedLength;
				case SqlDbType.Date: return DbType.Date;
				case SqlDbType.DateTime: return DbType.DateTime;
				case SqlDbType.DateTime2: return DbType.DateTime2;
				case SqlDbType.DateTimeOffset: return DbType.DateTimeOffset;
				case SqlDbType.Decimal: return DbType.Decimal;
				case SqlDbType.Float: return DbType.Double;
				case SqlDbType.Image: return DbType.Binary;
				case SqlDbType.Int: return DbType.Int32;
				case SqlDbType.Money: return DbType.Currency;
				case SqlDbType.NChar: return DbType.StringFixedLength;
				case SqlDbType.NText: return DbType.String;
				case SqlDbType.NVarChar: return DbType.String;
				case SqlDbType.Real: return DbType.Single;
				case SqlDbType.SmallDateTime: return DbType.DateTime;
				case SqlDbType.SmallInt: return DbType.Int16;
				case SqlDbType.SmallMoney: return DbType.Currency;
				case SqlDbType.Text: return DbType.AnsiString;
				case SqlDbType.Time: return DbType.Time;
				case SqlDbType.Timestamp: return DbType.Binary;
				case SqlDbType.TinyInt: return DbType.Byte;
				case SqlDbType.UniqueIdentifier: return DbType.Guid;
				case SqlDbType.VarBinary: return DbType.Binary;
				case SqlDbType.VarChar: return DbType.AnsiString;
				case SqlDbType.Xml: return DbType.Xml;
				default: return DbType.Object;
			}
		}

		/// <summary>
		/// Maps a .NET type code to the OLE DB type used for parameters of that type.
		/// </summary>
		public static OleDbType ToOleDbType(TypeCode typeCode)
		{
			switch (typeCode)
			{
				case TypeCode.Boolean: return OleDbType.Boolean;
				case TypeCode.Char: return OleDbType.WChar;
				case TypeCode.SByte: return OleDbType.TinyInt;
				case TypeCode.Byte: return OleDbType.UnsignedTinyInt;
				case TypeCode.Int16: return OleDbType.SmallInt;
				case TypeCode.UInt16: return OleDbType.UnsignedSmallInt;
				case TypeCode.Int32: return OleDbType.Integer;
				case TypeCode.UInt32: return OleDbType.UnsignedInt;
				case TypeCode.Int64: return OleDbType.BigInt;
				case TypeCode.UInt64: return OleDbType.UnsignedBigInt;
				case TypeCode.Single: return OleDbType.Single;
				case TypeCode.Double: return OleDbType.Double;
				case TypeCode.Decimal: return OleDbType.Decimal;
				case TypeCode.DateTime: return OleDbType.DBTimeStamp;
				case TypeCode.String: return OleDbType.VarWChar;
				default: return OleDbType.Variant;
			}
		}

		/// <summary>
		/// Reads a SQL Server type as written in a schema, such as "nvarchar(50)", "decimal(18,2)"
		/// or "varchar(max)". Arguments in parentheses replace length (max gives -1), or
		/// precision and scale. Types with no DbType of their own (smalldatetime, image, text,
		/// ntext, smallmoney, timestamp, sql_variant, geometry, geography, hierarchyid) map to
		/// Object, and customType carries their name; otherwise customType is null.
		/// </summary>
		public static DbType ToDbTypeFromSqlRawDataType(string rawDataType, ref int length, ref int precision, ref int scale, out string customType)
		{
			string name;
			string[] arguments = SplitRawDataType(rawDataType, out name);
			customType = null;

			switch (name)
			{
				case "smalldatetime":
				case "image":
				case "text":
				case "ntext":
				case "smallmoney":
				case "timestamp":
				case "geometry":
				case "geography":
				case "hierarchyid":
					customType = name;
					return DbType.Object;
				case "sql_variant":
					customType = "variant";
					return DbType.Object;
				case "decimal":
				case "numeric":
					if (arguments.Length > 0) precision = ParseArgument(arguments[0], precision);
					if (arguments.Length > 1) scale = ParseArgument(arguments[1], scale);
					break;
				case "datetime2":
				case "datetimeoffset":
				case "time":
					if (arguments.Length > 0) scale = ParseArgument(arguments[0], scale);
					break;
				default:
					if (arguments.Length > 0) length = ParseArgument(arguments[0], length);
					break;
			}

			return SqlRawDataTypeToDbType(name);
		}

		/// <summary>
		/// Reads a SQL Server type as written in a schema; dataTypeName is its bare name in lower
		/// case, such as "nvarchar" for "nvarchar(50)".
		/// </summary>
		public static DbType ToDbTypeFromSqlRawDataType(string rawDataType, out string dataTypeName)
		{
			SplitRawDataType(rawDataType, out dataTypeName);
			return SqlRawDataTypeToDbType(dataTypeName);
		}

		/// <summary>
		/// Maps an Oracle type name. NUMBER with scale 0 maps to the smallest integer that holds
		/// its precision (precision and scale then become 0); NUMBER without a precision and
		/// FLOAT map to Decimal and Double. Character types are Unicode when the type is an N type
		/// or the database character set is Unicode.
		/// </summary>
		public static DbType ToDbTypeFromOracleDataType(string rawDataType, int sizeInBytes, bool isDatabaseCharSetUnicode, ref int precision, ref int scale)
		{
			string name;
			SplitRawDataType(rawDataType, out name);

			if (name.StartsWith("timestamp", StringComparison.Ordinal))
			{
				return name.Contains("time zone") ? DbType.DateTimeOffset : DbType.DateTime;
			}

			if (name.StartsWith("interval", StringComparison.Ordinal))
			{
				return DbType.Object;
			}

			switch (name)
			{
				case "number":
				case "integer":
				case "int":
				case "smallint":
					if (name != "number")
					{
						precision = 38;
						scale = 0;
					}

					if (precision > 0 && scale == 0)
					{
						int digits = precision;
						precision = 0;
						if (digits <= 4) return DbType.Int16;
						if (digits <= 9) return DbType.Int32;
						if (digits <= 18) return DbType.Int64;
						precision = digits;
					}

					return DbType.Decimal;
				case "float":
				case "binary_double":
				case "double precision":
					return DbType.Double;
				case "binary_float":
				case "real":
					return DbType.Single;
				case "char":
					return isDatabaseCharSetUnicode ? DbType.StringFixedLength : DbType.AnsiStringFixedLength;
				case "nchar":
					return DbType.StringFixedLength;
				case "varchar":
				case "varchar2":
				case "clob":
				case "long":
				case "rowid":
				case "urowid":
					return isDatabaseCharSetUnicode ? DbType.String : DbType.AnsiString;
				case "nvarchar2":
				case "nclob":
					return DbType.String;
				case "date":
					return DbType.DateTime;
				case "raw":
				case "long raw":
				case "blob":
				case "bfile":
					return DbType.Binary;
				case "xmltype":
					return DbType.Xml;
				default:
					return DbType.Object;
			}
		}

		/// <summary>
		/// Maps a Teradata type, given as the two-letter code HELP COLUMN reports (CV, I8, DA,
		/// ...) or as its name. Character types are Unicode when charType is 2 (UNICODE).
		/// DECIMAL arguments in parentheses replace precision and scale; character and byte
		/// types take their length from sizeInBytes when none is written.
		/// </summary>
		public static DbType ToDbTypeFromTeradataDataType(string rawDataType, int sizeInBytes, ref int length, ref int precision, ref int scale, int? charType)
		{
			string name;
			string[] arguments = SplitRawDataType(rawDataType, out name);
			bool isUnicode = charType == 2;

			switch (name)
			{
				case "i1":
				case "byteint":
					return DbType.SByte;
				case "i2":
				case "smallint":
					return DbType.Int16;
				case "i":
				case "integer":
				case "int":
					return DbType.Int32;
				case "i8":
				case "bigint":
					return DbType.Int64;
				case "f":
				case "float":
				case "real":
				case "double precision":
					return DbType.Double;
				case "d":
				case "decimal":
				case "numeric":
				case "n":
				case "number":
					if (arguments.Length > 0) precision = ParseArgument(arguments[0], precision);
					if (arguments.Length > 1) scale = ParseArgument(arguments[1], scale);
					return DbType.Decimal;
				case "da":
				case "date":
					return DbType.Date;
				case "at":
				case "time":
					return DbType.Time;
				case "tz":
				case "sz":
				case "timestamp with time zone":
				case "time with time zone":
					return DbType.DateTimeOffset;
				case "ts":
				case "timestamp":
					return DbType.DateTime;
				case "cf":
				case "char":
				case "character":
					length = CharacterLength(arguments, sizeInBytes, isUnicode, length);
					return isUnicode ? DbType.StringFixedLength : DbType.AnsiStringFixedLength;
				case "cv":
				case "varchar":
				case "co":
				case "clob":
				case "long varchar":
					length = CharacterLength(arguments, sizeInBytes, isUnicode, length);
					return isUnicode ? DbType.String : DbType.AnsiString;
				case "bf":
				case "byte":
				case "bv":
				case "varbyte":
				case "bo":
				case "blob":
					length = arguments.Length > 0 ? ParseArgument(arguments[0], length) : (sizeInBytes > 0 ? sizeInBytes : length);
					return DbType.Binary;
				case "xm":
				case "xml":
					return DbType.Xml;
				default:
					return DbType.Object;
			}
		}

		private static int CharacterLength(string[] arguments, int sizeInBytes, bool isUnicode, int length)
		{
			if (arguments.Length > 0)
				return ParseArgument(arguments[0], length);

			if (sizeInBytes > 0)
				return isUnicode ? sizeInBytes / 2 : sizeInBytes;

			return length;
		}

		private static DbType SqlRawDataTypeToDbType(string name)
		{
			switch (name)
			{
				case "bigint": return DbType.Int64;
				case "binary": return DbType.Binary;
				case "bit": return DbType.Boolean;
				case "char": return DbType.AnsiStringFixedLength;
				case "date": return DbType.Date;
				case "datetime": return DbType.DateTime;
				case "datetime2": return DbType.DateTime2;
				case "datetimeoffset": return DbType.DateTimeOffset;
				case "decimal":
				case "numeric": return DbType.Decimal;
				case "float": return DbType.Double;
				case "int": return DbType.Int32;
				case "money": return DbType.Currency;
				case "nchar": return DbType.StringFixedLength;
				case "nvarchar": return DbType.String;
				case "real": return DbType.Single;
				case "rowversion": return DbType.Binary;
				case "smallint": return DbType.Int16;
				case "time": return DbType.Time;
				case "tinyint": return DbType.Byte;
				case "uniqueidentifier": return DbType.Guid;
				case "varbinary": return DbType.Binary;
				case "varchar": return DbType.AnsiString;
				case "xml": return DbType.Xml;
				default: return DbType.Object;
			}
		}

		/// <summary>
		/// Splits "name(a, b)" into its lower-case name and its trimmed arguments.
		/// </summary>
		private static string[] SplitRawDataType(string rawDataType, out string name)
		{
			string text = (rawDataType ?? string.Empty).Trim();
			int open = text.IndexOf('(');
			if (open < 0)
			{
				name = text.ToLowerInvariant();
				return new string[0];
			}

			int close = text.LastIndexOf(')');
			string inner = close > open ? text.Substring(open + 1, close - open - 1) : text.Substring(open + 1);
			// Anything after the parentheses, as in "timestamp(6) with time zone", stays in the name.
			string rest = close > open ? text.Substring(close + 1).Trim() : string.Empty;
			name = (text.Substring(0, open).Trim() + (rest.Length > 0 ? " " + rest : string.Empty)).ToLowerInvariant();
			string[] arguments = inner.Split(',');
			for (int i = 0; i < arguments.Length; i++)
			{
				arguments[i] = arguments[i].Trim();
			}

			return arguments;
		}

		/// <summary>
		/// A number, or "max" for -1; anything else keeps the current value.
		/// </summary>
		private static int ParseArgument(string argument, int current)
		{
			int value;
			if (string.Equals(argument, "max", StringComparison.OrdinalIgnoreCase))
				return -1;

			return int.TryParse(argument, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : current;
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
