/*
 * Returns true for null, empty or all-whitespace strings; the scan stops at the first
 * non-whitespace character.
 */
using System;

namespace Ixvatro.Utility.Extensions
{
	public static class StringChecker
	{
		public static bool IsNullOrWhiteSpace(this string value)
		{
			if (value == null)
			{
				return true;
			}

			for (int index = 0; index < value.Length; index++)
			{
				if (!char.IsWhiteSpace(value[index])) return false;
			}

			return true;
		}
	}
}
