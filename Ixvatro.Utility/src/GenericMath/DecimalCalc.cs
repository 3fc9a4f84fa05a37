using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the Decimal data type.
	/// </summary>
	public struct DecimalCalc : ICalculator<Decimal>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public Decimal Negate(Decimal value)
		{
			// Exact for every decimal. The range is symmetric, so negation cannot overflow.
			return -value;
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal Add(Decimal left, Decimal right)
		{
			// Decimal arithmetic is always checked. A sum outside the range throws
			// OverflowException whatever the compiler's checked setting.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal Subtract(Decimal left, Decimal right)
		{
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal Multiply(Decimal left, Decimal right)
		{
			// A product outside the decimal range throws OverflowException.
			return left * right;
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal Divide(Decimal left, Decimal right)
		{
			// A zero divisor throws DivideByZeroException. Results are rounded to decimal
			// precision, e.g. 1 / 3 = 0.3333333333333333333333333333.
			return left / right;
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal Remainder(Decimal left, Decimal right)
		{
			// A zero divisor throws DivideByZeroException. The sign follows left, e.g. -7 % 3 =
			// -1.
			return left % right;
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal BitwiseOr(Decimal left, Decimal right)
		{
			// All four bitwise members throw NotSupportedException, so the type still satisfies
			// ICalculator<Decimal>.
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public Decimal BitwiseXor(Decimal left, Decimal right)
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
		public Decimal BitwiseAnd(Decimal left, Decimal right)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value.</param>
		public Decimal BitwiseNot(Decimal value)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Decimal Absolute(Decimal value)
		{
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Decimal Ceiling(Decimal value)
		{
			// Rounds toward positive infinity: -1.5 gives -1 and 1.2 gives 2.
			return Math.Ceiling(value);
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public Decimal Floor(Decimal value)
		{
			// Rounds toward negative infinity: -1.5 gives -2 and 1.8 gives 1.
			return Math.Floor(value);
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public Decimal Round(Decimal value, int digits)
		{
			// digits must be 0 to 28, otherwise ArgumentOutOfRangeException. Midpoints go to the
			// even digit: 2.345 at 2 digits gives 2.34, and 2.355 gives 2.36.
			return Math.Round(value, digits);
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(Decimal value)
		{
			// Always -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
