using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Short data type.
	/// </summary>
	public struct Int16Calc : ICalculator<Int16>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public Int16 Negate(Int16 value)
		{
			// -32768 becomes 32768 as int, which truncates back to -32768 in an unchecked context.
			return (Int16)(-value);
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int16 Add(Int16 left, Int16 right)
		{
			// 30000 + 30000 = 60000 as int becomes -5536. A checked build throws OverflowException
			// instead.
			return (Int16)(left + right);
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int16 Subtract(Int16 left, Int16 right)
		{
			// -32768 - 1 wraps to 32767.
			return (Int16)(left - right);
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int16 Multiply(Int16 left, Int16 right)
		{
			// 256 * 256 = 65536 as int becomes 0.
			return (Int16)(left * right);
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public Int16 Divide(Int16 left, Int16 right)
		{
			// A zero divisor throws DivideByZeroException. -32768 / -1 = 32768 in int becomes
			// -32768 after the cast.
			return (Int16)(left / right);
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Int16 Remainder(Int16 left, Int16 right)
		{
			// The sign follows left: -7 % 3 = -1.
			return (Int16)(left % right);
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public Int16 BitwiseOr(Int16 left, Int16 right)
		{
			return (Int16)(left | right);
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public Int16 BitwiseXor(Int16 left, Int16 right)
		{
			return (Int16)(left ^ right);
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public Int16 BitwiseAnd(Int16 left, Int16 right)
		{
			return (Int16)(left & right);
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public Int16 BitwiseNot(Int16 value)
		{
			// ~x equals -x - 1, e.g. ~0 = -1 and ~32767 = -32768.
			return (Int16)~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int16 Absolute(Int16 value)
		{
			// Math.Abs throws OverflowException for -32768.
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int16 Ceiling(Int16 value)
		{
			// No fractional part, so the value comes back unchanged and Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Int16 Floor(Int16 value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public Int16 Round(Int16 value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(Int16 value)
		{
			// Always -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
