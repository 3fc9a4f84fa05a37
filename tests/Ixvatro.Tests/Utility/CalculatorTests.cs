/*
 * Checks Calculator<T>.Operate for int and double, with Int32Calc and DoubleCalc supplying the
 * arithmetic: adding, rounding, remainder sign and an undefined operation.
 */
using System;
using Ixvatro.Utility.GenericMath;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class CalculatorTests
    {
        [Fact]
        public void OperateAdds()
        {
            var calculator = new Calculator<int>(default(Int32Calc));

            Assert.Equal(5, calculator.Operate(CalculatorOperation.Add, 2, 3, 0));
        }

        [Fact]
        public void OperateRoundsToTheArgumentDigits()
        {
            var calculator = new Calculator<double>(default(DoubleCalc));

            // The last argument gives the digits, so 2.346 to 2 digits is 2.35, compared to 10
            // decimal places.
            Assert.Equal(2.35, calculator.Operate(CalculatorOperation.Round, 2.346, 0, 2), 10);
        }

        [Fact]
        public void OperateModuloFollowsTheLeftSign()
        {
            var calculator = new Calculator<int>(default(Int32Calc));

            // -7 modulo 3 is -1, not 2, because the result keeps the sign of the left operand.
            Assert.Equal(-1, calculator.Operate(CalculatorOperation.Modulo, -7, 3, 0));
        }

        [Fact]
        public void OperateRejectsAValueOutsideTheEnum()
        {
            var calculator = new Calculator<int>(default(Int32Calc));

            Assert.Throws<NotSupportedException>(() => calculator.Operate((CalculatorOperation)99, 1, 1, 0));
        }
    }
}
