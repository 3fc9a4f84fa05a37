using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Double data type.
	/// </summary>
	public struct DoubleCalc : ICalculator<Double>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public Double Negate(Double value)
		{
			// Also flips the sign of zero and of infinities. NaN stays NaN.
			return -value;
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double Add(Double left, Double right)
		{
			// Overflow gives an infinity rather than throwing: double.MaxValue + double.MaxValue
			// is PositiveInfinity.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double Subtract(Double left, Double right)
		{
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double Multiply(Double left, Double right)
		{
			return left * right;
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public Double Divide(Double left, Double right)
		{
			// Never throws: 1 / 0 gives PositiveInfinity, -1 / 0 gives NegativeInfinity, and 0 / 0
			// gives NaN.
			return left / right;
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double Remainder(Double left, Double right)
		{
			// A zero divisor gives NaN. The sign follows left, e.g. -7.5 % 2 = -1.5.
			return left % right;
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double BitwiseOr(Double left, Double right)
		{
			// The bitwise members throw NotSupportedException and exist only to complete
			// ICalculator<Double>.
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double BitwiseXor(Double left, Double right)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Double BitwiseAnd(Double left, Double right)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value.</param>
		public Double BitwiseNot(Double value)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Double Absolute(Double value)
		{
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Double Ceiling(Double value)
		{
			// -1.5 gives -1. NaN and infinities come back unchanged.
			return Math.Ceiling(value);
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Double Floor(Double value)
		{
			// -1.5 gives -2. NaN and infinities come back unchanged.
			return Math.Floor(value);
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public Double Round(Double value, int digits)
		{
			// digits must be 0 to 15, otherwise ArgumentOutOfRangeException. Midpoints round to
			// even, so 2.5 at 0 digits gives 2.
			return Math.Round(value, digits);
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(Double value)
		{
			// Throws ArithmeticException for NaN, otherwise -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
