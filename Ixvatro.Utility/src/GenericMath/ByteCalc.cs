using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Byte data type.
	/// </summary>
	public struct ByteCalc : ICalculator<Byte>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public Byte Negate(Byte value)
		{
			// In an unchecked context the int result is truncated to 8 bits: 1 becomes 255 and 0
			// stays 0.
			return (Byte)(-value);
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Byte Add(Byte left, Byte right)
		{
			// 200 + 100 = 300 as int becomes 44 after the cast. A checked build throws
			// OverflowException instead.
			return (Byte)(left + right);
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Byte Subtract(Byte left, Byte right)
		{
			// 1 - 2 becomes 255 after the cast.
			return (Byte)(left - right);
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Byte Multiply(Byte left, Byte right)
		{
			// 16 * 16 = 256 as int becomes 0.
			return (Byte)(left * right);
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public Byte Divide(Byte left, Byte right)
		{
			// A zero divisor throws DivideByZeroException. The quotient is truncated, e.g. 7 / 2 =
			// 3.
			return (Byte)(left / right);
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Byte Remainder(Byte left, Byte right)
		{
			return (Byte)(left % right);
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public Byte BitwiseOr(Byte left, Byte right)
		{
			return (Byte)(left | right);
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public Byte BitwiseXor(Byte left, Byte right)
		{
			return (Byte)(left ^ right);
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public Byte BitwiseAnd(Byte left, Byte right)
		{
			return (Byte)(left & right);
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public Byte BitwiseNot(Byte value)
		{
			// ~ works on the int promotion, and the cast keeps the low 8 bits, so ~15 gives 240.
			return (Byte)~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Byte Absolute(Byte value)
		{
			// Unsigned values are already non-negative.
			return value;
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Byte Ceiling(Byte value)
		{
			// No fractional part, so Ceiling, Floor and Round return the value unchanged. Round
			// ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Byte Floor(Byte value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public Byte Round(Byte value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(Byte value)
		{
			// Zero for zero and positive otherwise. Never negative.
			return value > 0 ? 1 : 0;
		}
	}
}
