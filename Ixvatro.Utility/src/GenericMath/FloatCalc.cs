using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Implements operations on the float data type.
	/// </summary>
	public struct FloatCalc : ICalculator<float>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		/// <param name="value">The value to negate.</param>
		/// <returns>The negated value.</returns>
		public float Negate(float value)
		{
			// Also flips the sign of zero. NaN stays NaN.
			return -value;
		}

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public float Add(float left, float right)
		{
			// Overflow gives an infinity rather than throwing.
			return left + right;
		}

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		/// <param name="left">The left node.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public float Subtract(float left, float right)
		{
			return left - right;
		}

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public float Multiply(float left, float right)
		{
			return left * right;
		}

		/// <summary>
		/// Divides the specified left.
		/// </summary>
		/// <param name="left">The left.</param>
		/// <param name="right">The right.</param>
		/// <returns>The result of the operation.</returns>
		public float Divide(float left, float right)
		{
			// Never throws: 1 / 0 gives PositiveInfinity and 0 / 0 gives NaN.
			return left / right;
		}

		/// <summary>
		/// Remainder operator.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public float Remainder(float left, float right)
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
		public float BitwiseOr(float left, float right)
		{
			// The bitwise members throw NotSupportedException and exist only to complete
			// ICalculator<float>.
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <returns>The result of the operation.</returns>
		public float BitwiseXor(float left, float right)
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
		public float BitwiseAnd(float left, float right)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Unsupported.
		/// </summary>
		/// <param name="value">The value.</param>
		public float BitwiseNot(float value)
		{
			throw new NotSupportedException(
				"Bitwise operations are not supported on floating point or fixed point numbers.");
		}

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public float Absolute(float value)
		{
			// Math.Abs has a float overload, so no widening happens here.
			return Math.Abs(value);
		}

		/// <summary>
		/// Returns the smallest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public float Ceiling(float value)
		{
			// The float is widened to double for Math.Ceiling. The integral result converts back
			// to float without loss.
			return (float)Math.Ceiling(value);
		}

		/// <summary>
		/// Returns the largest value.
		/// </summary>
		/// <param name="value">The argument.</param>
		public float Floor(float value)
		{
			// Widened to double and narrowed back, as in Ceiling. -1.5 gives -2.
			return (float)Math.Floor(value);
		}

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		/// <param name="value">The argument.</param>
		/// <param name="digits">The number of significant digits.</param>
		public float Round(float value, int digits)
		{
			// The float is widened to double first, so rounding sees its exact binary value, and
			// the result is narrowed to the nearest float. digits must be 0 to 15. Midpoints go to
			// even, so 2.5 gives 2.
			return (float)Math.Round(value, digits);
		}

		/// <summary>
		/// Returns the sign.
		/// </summary>
		/// <param name="value">The value.</param>
		public int Sign(float value)
		{
			// Throws ArithmeticException for NaN, otherwise -1, 0 or 1.
			return Math.Sign(value);
		}
	}
}
