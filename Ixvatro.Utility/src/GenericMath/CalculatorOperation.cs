using System;

namespace Ixvatro.Utility.GenericMath
{
	/// <summary>
	/// The operations that <see cref="Calculator{T}"/> performs. The SSIS expression evaluator
	/// names them after its operators (Addition, Minus, ...); those names are aliases of the
	/// calculator's own names and reach the same operations.
	/// </summary>
	public enum CalculatorOperation
	{
		Negate,
		Add,
		Subtract,
		Multiply,
		Divide,
		Modulus,
		Absolute,
		Ceiling,
		Floor,
		Round,

		Negation = Negate,
		Addition = Add,
		Minus = Subtract,
		Multiplication = Multiply,
		Division = Divide,
		Modulo = Modulus,
		ArithmeticAbsolute = Absolute,
		ArithmeticCeiling = Ceiling,
		ArithmeticFloor = Floor,
		ArithmeticRound = Round,
	}
}
