/*
 * Empties a StringBuilder by setting Length to zero and returns it for chaining.
 */
using System.Text;

namespace Ixvatro.Utility.Extensions
{
	public static class StringBuilderExtensionMethods
	{
		public static StringBuilder Clear(this StringBuilder builder)
		{
			builder.Length = 0;
			return builder;
		}
	}
}
