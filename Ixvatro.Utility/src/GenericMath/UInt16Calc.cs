using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Unsigned Shortt data type.
	/// </summary>
	[CLSCompliant(false)]
	public struct UInt16Calc : ICalculator<UInt16>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public UInt16 Negate(UInt16 value)
		{
			// The value is promoted to int, negated, then truncated to 16 bits. In an unchecked
			// context 1 becomes 65535 and 0 stays 0.
			return (UInt16)(-value);
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt16 Add(UInt16 left, UInt16 right)
		{
			// Operands are added as int and then truncated: 65535 + 1 gives 0. A checked build
			// throws OverflowException at the cast instead.
			return (UInt16)(left + right);
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt16 Subtract(UInt16 left, UInt16 right)
		{
			// 1 - 2 is -1 as int and becomes 65535 after the cast.
			return (UInt16)(left - right);
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt16 Multiply(UInt16 left, UInt16 right)
		{
			// 256 * 256 = 65536 as int becomes 0.
			return (UInt16)(left * right);
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public UInt16 Divide(UInt16 left, UInt16 right)
		{
			// A zero divisor throws DivideByZeroException. The quotient is truncated, e.g. 7 / 2 =
			// 3.
			return (UInt16)(left / right);
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt16 Remainder(UInt16 left, UInt16 right)
		{
			return (UInt16)(left % right);
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public UInt16 BitwiseOr(UInt16 left, UInt16 right)
		{
			return (UInt16)(left | right);
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public UInt16 BitwiseXor(UInt16 left, UInt16 right)
		{
			return (UInt16)(left ^ right);
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public UInt16 BitwiseAnd(UInt16 left, UInt16 right)
		{
			return (UInt16)(left & right);
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public UInt16 BitwiseNot(UInt16 value)
		{
			// ~ works on the int promotion, and the cast keeps the low 16 bits, so ~0 gives 65535.
			return (UInt16)~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt16 Absolute(UInt16 value)
		{
			// Unsigned values are already non-negative.
			return value;
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt16 Ceiling(UInt16 value)
		{
			// Integers have no fractional part, so Ceiling, Floor and Round return the value
			// unchanged. Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt16 Floor(UInt16 value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public UInt16 Round(UInt16 value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(UInt16 value)
		{
			// Zero for zero and positive otherwise. Never negative, since the type is unsigned.
			return value > 0 ? 1 : 0;
		}
	}
}
