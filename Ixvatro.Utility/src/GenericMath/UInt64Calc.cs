using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Unsigned Long data type.
	/// </summary>
	[CLSCompliant(false)]
	public struct UInt64Calc : ICalculator<UInt64>
	{
		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public UInt64 Negate(UInt64 value)
		{
			// Negation throws NotSupportedException here, whereas UInt16Calc and ByteCalc wrap.
			throw new NotSupportedException("Cannot Negate UInt64. Value is unsigned.");
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt64 Add(UInt64 left, UInt64 right)
		{
			// Wraps modulo 2^64 unless compiled checked: 18446744073709551615 + 1 gives 0.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt64 Subtract(UInt64 left, UInt64 right)
		{
			// 1 - 2 gives 18446744073709551615. A checked build throws OverflowException instead.
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt64 Multiply(UInt64 left, UInt64 right)
		{
			// 4294967296 * 4294967296 wraps to 0.
			return left * right;
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public UInt64 Divide(UInt64 left, UInt64 right)
		{
			// A zero divisor throws DivideByZeroException. The quotient is truncated, e.g. 7 / 2 =
			// 3.
			return left / right;
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt64 Remainder(UInt64 left, UInt64 right)
		{
			return left % right;
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public UInt64 BitwiseOr(UInt64 left, UInt64 right)
		{
			return left | right;
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public UInt64 BitwiseXor(UInt64 left, UInt64 right)
		{
			return left ^ right;
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public UInt64 BitwiseAnd(UInt64 left, UInt64 right)
		{
			return left & right;
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public UInt64 BitwiseNot(UInt64 value)
		{
			// ~0 gives 18446744073709551615.
			return ~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt64 Absolute(UInt64 value)
		{
			// Unsigned values are already non-negative.
			return value;
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt64 Ceiling(UInt64 value)
		{
			// No fractional part, so the value comes back unchanged and Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt64 Floor(UInt64 value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public UInt64 Round(UInt64 value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(UInt64 value)
		{
			// 0 for zero and 1 otherwise. Never negative.
			return value.CompareTo(0);
		}
	}
}
