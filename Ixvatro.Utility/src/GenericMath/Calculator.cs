using System;
using System.Globalization;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// Performs arthemetic operations on numeric types.
	/// </summary>
	/// <typeparam name="T">The type of the left and right arguments.</typeparam>
	public struct Calculator<T>
	{
		/// <summary>
		/// Null in default(Calculator&lt;T&gt;), so Operate on such a value throws
		/// NullReferenceException.
		/// </summary>
		public ICalculator<T> CalculatorInstance
		{
            get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the Calculator class.
		/// </summary>
		/// <param name="calculator">The calculator to use.</param>
		public Calculator(ICalculator<T> calculator)
		{
			// A struct constructor must assign every field before a property setter may use this.
			// Zeroing the whole struct first covers the auto-property's backing field.
			this = new Calculator<T>();
			this.CalculatorInstance = calculator;
		}

		/// <summary>
		/// Determines what function to call based on the values passed in.
		/// </summary>
		/// <param name="calculatorOperation">The calculator operation.</param>
		/// <param name="left">The left operand.</param>
		/// <param name="right">The right operand.</param>
		/// <param name="argument">An argument for the operator.</param>
		/// <returns>The result of the operation.</returns>
		public T Operate(CalculatorOperation calculatorOperation, T left, T right, int argument)
		{
			// right is ignored by Negate, Absolute, Ceiling, Floor and Round. argument is read
			// only by Round, as its digit count.
			switch (calculatorOperation)
			{
				case CalculatorOperation.Negate: return CalculatorInstance.Negate(left);
				case CalculatorOperation.Add: return CalculatorInstance.Add(left, right);
				case CalculatorOperation.Subtract: return CalculatorInstance.Subtract(left, right);
				case CalculatorOperation.Multiply: return CalculatorInstance.Multiply(left, right);
				case CalculatorOperation.Divide: return CalculatorInstance.Divide(left, right);
				case CalculatorOperation.Modulus: return CalculatorInstance.Remainder(left, right);
				case CalculatorOperation.Absolute: return CalculatorInstance.Absolute(left);
				case CalculatorOperation.Ceiling: return CalculatorInstance.Ceiling(left);
				case CalculatorOperation.Floor: return CalculatorInstance.Floor(left);
				case CalculatorOperation.Round: return CalculatorInstance.Round(left, argument);
				// Any other value, including one outside the enum, throws NotSupportedException,
				// whatever the wrapped calculator supports.
				default:
					throw new NotSupportedException(
						string.Format(
							System.Globalization.CultureInfo.InvariantCulture,
							"Operator {0} is not supported for this data type.",
							calculatorOperation));
			}
		}
	}
}
