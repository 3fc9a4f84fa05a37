using System;
using System.Globalization;

namespace Ixvatro.Utility.DataType.Ssis
{
	/// <summary>
	/// Turns the text of SSIS numeric literals into typed values.
	/// </summary>
	public static class SsisConverter
	{
		/// <summary>
		/// An integer literal with an optional suffix: none gives DT_I4 (DT_I8 when it does not
		/// fit), L gives DT_I8, U gives DT_UI4 (DT_UI8 when it does not fit), and UL or LU gives
		/// DT_UI8. Suffixes ignore case.
		/// </summary>
		public static object ToTypedInteger(string text)
		{
			string upper = text.Trim().ToUpperInvariant();
			bool isLong = false;
			bool isUnsigned = false;
			while (upper.EndsWith("L", StringComparison.Ordinal) || upper.EndsWith("U", StringComparison.Ordinal))
			{
				isLong |= upper.EndsWith("L", StringComparison.Ordinal);
				isUnsigned |= upper.EndsWith("U", StringComparison.Ordinal);
				upper = upper.Substring(0, upper.Length - 1);
			}

			if (isUnsigned)
			{
				ulong unsignedValue = ulong.Parse(upper, NumberStyles.None, CultureInfo.InvariantCulture);
				if (!isLong && unsignedValue <= uint.MaxValue)
				{
					return (uint)unsignedValue;
				}

				return unsignedValue;
			}

			long value = long.Parse(upper, NumberStyles.None, CultureInfo.InvariantCulture);
			if (!isLong && value <= int.MaxValue)
			{
				return (int)value;
			}

			return value;
		}

		/// <summary>
		/// A literal with a decimal point or an exponent: an F suffix gives DT_R4, an L suffix or
		/// an exponent gives DT_R8, and a plain decimal such as 1.25 gives DT_NUMERIC.
		/// </summary>
		public static object ToTypedFloat(string text)
		{
			string upper = text.Trim().ToUpperInvariant();
			if (upper.EndsWith("F", StringComparison.Ordinal))
			{
				return float.Parse(upper.Substring(0, upper.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			if (upper.EndsWith("L", StringComparison.Ordinal))
			{
				return double.Parse(upper.Substring(0, upper.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			if (upper.IndexOf('E') >= 0)
			{
				return double.Parse(upper, NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			return decimal.Parse(upper, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
		}
	}
}
