using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Signed Byte data type.
	/// </summary>
	[CLSCompliant(false)]
	public struct SByteCalc : ICalculator<SByte>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public SByte Negate(SByte value)
		{
			// -128 negates to 128 as int, which truncates back to -128 in an unchecked context.
			return (SByte)(-value);
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public SByte Add(SByte left, SByte right)
		{
			// 100 + 100 = 200 as int becomes -56. A checked build throws OverflowException
			// instead.
			return (SByte)(left + right);
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public SByte Subtract(SByte left, SByte right)
		{
			// -128 - 1 = -129 as int wraps to 127.
			return (SByte)(left - right);
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public SByte Multiply(SByte left, SByte right)
		{
			// 16 * 16 = 256 as int becomes 0.
			return (SByte)(left * right);
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public SByte Divide(SByte left, SByte right)
		{
			// A zero divisor throws DivideByZeroException. Division runs in int, so -128 / -1 =
			// 128 there and becomes -128 after the cast.
			return (SByte)(left / right);
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public SByte Remainder(SByte left, SByte right)
		{
			// The sign follows left: -7 % 3 = -1.
			return (SByte)(left % right);
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public SByte BitwiseOr(SByte left, SByte right)
		{
			return (SByte)(left | right);
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public SByte BitwiseXor(SByte left, SByte right)
		{
			return (SByte)(left ^ right);
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public SByte BitwiseAnd(SByte left, SByte right)
		{
			return (SByte)(left & right);
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public SByte BitwiseNot(SByte value)
		{
			// ~x equals -x - 1, e.g. ~0 = -1 and ~127 = -128.
			return (SByte)~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public SByte Absolute(SByte value)
		{
			// Math.Abs throws OverflowException for -128, whose positive counterpart does not fit.
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public SByte Ceiling(SByte value)
		{
			// No fractional part, so the value comes back unchanged and Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public SByte Floor(SByte value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public SByte Round(SByte value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(SByte value)
		{
			// Always -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
