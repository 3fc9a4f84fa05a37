using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Long data type.
	/// </summary>
	public struct Int64Calc : ICalculator<Int64>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public Int64 Negate(Int64 value)
		{
			// In an unchecked context long.MinValue negates to itself. A checked build throws
			// OverflowException.
			return -value;
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int64 Add(Int64 left, Int64 right)
		{
			// Wraps unless compiled checked: long.MaxValue + 1 gives long.MinValue.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int64 Subtract(Int64 left, Int64 right)
		{
			// long.MinValue - 1 wraps to long.MaxValue.
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int64 Multiply(Int64 left, Int64 right)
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
		public Int64 Divide(Int64 left, Int64 right)
		{
			// A zero divisor throws DivideByZeroException. The quotient truncates toward zero,
			// e.g. -7 / 2 = -3.
			return left / right;
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int64 Remainder(Int64 left, Int64 right)
		{
			// The sign follows left: -7 % 3 = -1.
			return left % right;
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public Int64 BitwiseOr(Int64 left, Int64 right)
		{
			return left | right;
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public Int64 BitwiseXor(Int64 left, Int64 right)
		{
			return left ^ right;
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public Int64 BitwiseAnd(Int64 left, Int64 right)
		{
			return left & right;
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public Int64 BitwiseNot(Int64 value)
		{
			return ~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int64 Absolute(Int64 value)
		{
			// Math.Abs throws OverflowException for long.MinValue.
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int64 Ceiling(Int64 value)
		{
			// No fractional part, so the value comes back unchanged and Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int64 Floor(Int64 value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public Int64 Round(Int64 value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(Int64 value)
		{
			// Always -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
