/*
 * Wraps Enum.TryParse, with an overload that defaults to case-sensitive matching; on failure the
 * result is default(T).
 */
using System;

namespace Ixvatro.Utility.Extensions
{
	public static class EnumChecker
	{
		public static bool TryParse<T>(string value, out T result) where T : struct
		{
			return TryParse<T>(value, false, out result);
		}

		public static bool TryParse<T>(this string value, bool ignoreCase, out T result) where T : struct
		{
			if (!Enum.TryParse(value, ignoreCase, out result))
			{
				result = default(T);
				return false;
			}

			return true;
		}
	}
}
