using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Defines the arithmetic operations that a calculator performs on values of one type.
	/// </summary>
	/// <typeparam name="T">The type of the operands.</typeparam>
	public interface ICalculator<T>
	{
		/// <summary>
		/// Negates the specified value.
		/// </summary>
		T Negate(T value);

		/// <summary>
		/// Adds the specified values.
		/// </summary>
		T Add(T left, T right);

		/// <summary>
		/// Subtracts the specified values.
		/// </summary>
		T Subtract(T left, T right);

		/// <summary>
		/// Multiplies the specified values.
		/// </summary>
		T Multiply(T left, T right);

		/// <summary>
		/// Divides the specified values.
		/// </summary>
		T Divide(T left, T right);

		/// <summary>
		/// Remainder operator.
		/// </summary>
		T Remainder(T left, T right);

		/// <summary>
		/// Returns the absolute value.
		/// </summary>
		T Absolute(T value);

		/// <summary>
		/// Returns the smallest integral value not less than the argument.
		/// </summary>
		T Ceiling(T value);

		/// <summary>
		/// Returns the largest integral value not greater than the argument.
		/// </summary>
		T Floor(T value);

		/// <summary>
		/// Rounds to the specified decimals.
		/// </summary>
		T Round(T value, int digits);
	}
}
