using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the string data type.
	/// </summary>
	public struct StringCalc : ICalculator<string>
	{
		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public string Negate(string value)
		{
			// Every member except Add throws NotSupportedException. The members exist only so
			// strings can pass through ICalculator<string>.
			throw new NotSupportedException("Operation (Negate) is not supported for strings.");
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string Add(string left, string right)
		{
			// Concatenation, not arithmetic, so order matters: "a" + "b" gives "ab". A null
			// operand counts as empty, and two nulls give an empty string, never null.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string Subtract(string left, string right)
		{
			// Calculator.Operate surfaces this exception for Subtract; Multiply, Divide and
			// Remainder behave the same.
			throw new NotSupportedException("Operation (-) is not supported for strings.");
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string Multiply(string left, string right)
		{
			throw new NotSupportedException("Operation (*) is not supported for strings.");
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public string Divide(string left, string right)
		{
			throw new NotSupportedException("Operation (/) is not supported for strings.");
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string Remainder(string left, string right)
		{
			throw new NotSupportedException("Operation (%) is not supported for strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string BitwiseOr(string left, string right)
		{
			// All four bitwise members share one message.
			throw new NotSupportedException("Bitwise operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string BitwiseXor(string left, string right)
		{
			throw new NotSupportedException("Bitwise operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public string BitwiseAnd(string left, string right)
		{
			throw new NotSupportedException("Bitwise operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value.</param>
		public string BitwiseNot(string value)
		{
			throw new NotSupportedException("Bitwise operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The argument.</param>
		public string Absolute(string value)
		{
			// Absolute, Ceiling, Floor, Round and Sign share one message. Round never reads
			// digits.
			throw new NotSupportedException("Math operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The argument.</param>
		public string Ceiling(string value)
		{
			throw new NotSupportedException("Math operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The argument.</param>
		public string Floor(string value)
		{
			throw new NotSupportedException("Math operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public string Round(string value, int digits)
		{
			throw new NotSupportedException("Math operations are not supported on strings.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(string value)
		{
			// Throws like the others, even though it returns int rather than string.
			throw new NotSupportedException("Math operations are not supported on strings.");
		}
	}
}
