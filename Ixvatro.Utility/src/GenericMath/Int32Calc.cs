using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Int data type.
	/// </summary>
	public struct Int32Calc : ICalculator<Int32>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public Int32 Negate(Int32 value)
		{
			// In an unchecked context int.MinValue negates to itself. A checked build throws
			// OverflowException.
			return -value;
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int32 Add(Int32 left, Int32 right)
		{
			// Wraps unless compiled checked: int.MaxValue + 1 gives int.MinValue.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int32 Subtract(Int32 left, Int32 right)
		{
			// int.MinValue - 1 wraps to int.MaxValue.
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int32 Multiply(Int32 left, Int32 right)
		{
			// 65536 * 65536 wraps to 0.
			return left * right;
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public Int32 Divide(Int32 left, Int32 right)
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
		public Int32 Remainder(Int32 left, Int32 right)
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
		public Int32 BitwiseOr(Int32 left, Int32 right)
		{
			return left | right;
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public Int32 BitwiseXor(Int32 left, Int32 right)
		{
			return left ^ right;
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public Int32 BitwiseAnd(Int32 left, Int32 right)
		{
			return left & right;
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public Int32 BitwiseNot(Int32 value)
		{
			return ~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int32 Absolute(Int32 value)
		{
			// Math.Abs throws OverflowException for int.MinValue.
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int32 Ceiling(Int32 value)
		{
			// No fractional part, so the value comes back unchanged and Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int32 Floor(Int32 value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public Int32 Round(Int32 value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(Int32 value)
		{
			// Always -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
