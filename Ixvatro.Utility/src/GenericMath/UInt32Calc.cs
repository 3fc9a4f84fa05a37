using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Unsigned Int data type.
	/// </summary>
	[CLSCompliant(false)]
	public struct UInt32Calc : ICalculator<UInt32>
	{
		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public UInt32 Negate(UInt32 value)
		{
			// Negation throws NotSupportedException here, whereas UInt16Calc and ByteCalc wrap.
			throw new NotSupportedException("Cannot Negate UInt32. Value is unsigned.");
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt32 Add(UInt32 left, UInt32 right)
		{
			// Wraps modulo 2^32 unless compiled checked: 4294967295 + 1 gives 0.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt32 Subtract(UInt32 left, UInt32 right)
		{
			// 1 - 2 gives 4294967295. A checked build throws OverflowException instead.
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public UInt32 Multiply(UInt32 left, UInt32 right)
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
		public UInt32 Divide(UInt32 left, UInt32 right)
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
		public UInt32 Remainder(UInt32 left, UInt32 right)
		{
			return left % right;
		}

		/// <summary>
		/// BitWise OR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The OR'd result.</returns>
		public UInt32 BitwiseOr(UInt32 left, UInt32 right)
		{
			return left | right;
		}

		/// <summary>
		/// BitWise XOR.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The XOR'd result.</returns>
		public UInt32 BitwiseXor(UInt32 left, UInt32 right)
		{
			return left ^ right;
		}

		/// <summary>
		/// BitWise AND.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The AND'd result.</returns>
		public UInt32 BitwiseAnd(UInt32 left, UInt32 right)
		{
			return left & right;
		}

		/// <summary>
		/// BitWise NOT.
		/// </summary>
		/// <param name="value">The value.</param>
		public UInt32 BitwiseNot(UInt32 value)
		{
			// ~0 gives 4294967295.
			return ~value;
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt32 Absolute(UInt32 value)
		{
			// Unsigned values are already non-negative.
			return value;
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt32 Ceiling(UInt32 value)
		{
			// No fractional part, so the value comes back unchanged and Round ignores digits.
			return value;
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public UInt32 Floor(UInt32 value)
		{
			return value;
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public UInt32 Round(UInt32 value, int digits)
		{
			return value;
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(UInt32 value)
		{
			// 0 for zero and 1 otherwise. Never negative.
			return value.CompareTo(0);
		}
	}
}
