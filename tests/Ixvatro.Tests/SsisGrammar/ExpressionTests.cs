/*
 * Exercises the expression evaluator end to end. Each test builds an Expression from source text
 * and then evaluates it, optionally against an EvaluationContext holding variables and columns, or
 * asks it for its identifiers or a rewritten form. Assertions check both the value and the
 * SsisDataType of the EvaluationResult, because the type rules (promotion, casts, typed nulls) are
 * part of the behavior under test. Failure cases expect specific exception types.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixvatro.Languages.SsisGrammar;
using Ixvatro.Utility.DataType;
using Xunit;

namespace Ixvatro.Tests.SsisGrammar
{
    public class ExpressionTests
    {
        [Fact]
        public void MultiplicationBindsTighterThanAddition()
        {
            var result = new Expression("1 + 2 * 3").Evaluate();

            // The result is 7 only if 2 * 3 is evaluated first; strict left-to-right evaluation
            // would give 9.
            Assert.Equal(7, result.Value);
            Assert.Equal(SsisDataType.DT_I4, result.SsisDataType);
        }

        /// <summary>
        /// Results are compared through ToString, so dates and numerics are checked in their text
        /// form. The date cases count boundaries crossed, not whole units elapsed. The day span
        /// covers a leap-year February, giving 31 + 29 = 60. The month span gives 12 + 2 = 14 even
        /// though the day of month falls from 15 to 1. The week span starts on a Saturday and ends
        /// on a Sunday, so two Sunday boundaries fall within only eight days.
        /// </summary>
        [Theory]
        [InlineData("(DT_WSTR, 10) 42", "42", SsisDataType.DT_WSTR)]
        [InlineData("(DT_NUMERIC, 10, 2) 0", "0", SsisDataType.DT_NUMERIC)]
        [InlineData("LEN(\"abc\")", "3", SsisDataType.DT_I4)]
        [InlineData("UPPER(\"abc\")", "ABC", SsisDataType.DT_WSTR)]
        [InlineData("SUBSTRING(\"abcdef\", 2, 3)", "bcd", SsisDataType.DT_WSTR)]
        [InlineData("DATEADD(\"day\", 1, (DT_DBTIMESTAMP)\"2020-01-31\")", "2020-02-01 00:00:00", SsisDataType.DT_DBTIMESTAMP)]
        [InlineData("(DT_FILETIME)\"2020-01-31 10:30:00\"", "2020-01-31 10:30:00", SsisDataType.DT_FILETIME)]
        [InlineData("DATEDIFF(\"dd\", (DT_DBTIMESTAMP)\"2020-01-01\", (DT_DBTIMESTAMP)\"2020-03-01\")", "60", SsisDataType.DT_I4)]
        [InlineData("DATEDIFF(\"mm\", (DT_DBTIMESTAMP)\"2020-01-15\", (DT_DBTIMESTAMP)\"2021-03-01\")", "14", SsisDataType.DT_I4)]
        [InlineData("DATEDIFF(\"wk\", (DT_DBTIMESTAMP)\"2019-12-28\", (DT_DBTIMESTAMP)\"2020-01-05\")", "2", SsisDataType.DT_I4)]
        public void CastsAndFunctionsGiveSsisResultsAndTypes(string text, string expected, SsisDataType expectedType)
        {
            var result = new Expression(text).Evaluate();

            Assert.Equal(expected, result.ToString());
            Assert.Equal(expectedType, result.SsisDataType);
        }

        /// <summary>
        /// A null argument does not make the whole result untyped: the null carries the function's
        /// own return type, DT_I4 for FINDSTRING and DT_WSTR for LEFT and REPLACE.
        /// </summary>
        [Theory]
        [InlineData("FINDSTRING(NULL(DT_WSTR, 5), \"a\", 1)", SsisDataType.DT_I4)]
        [InlineData("LEFT(NULL(DT_WSTR, 5), 1)", SsisDataType.DT_WSTR)]
        [InlineData("REPLACE(\"abc\", NULL(DT_WSTR, 5), \"x\")", SsisDataType.DT_WSTR)]
        public void StringFunctionsGiveATypedNullForANullArgument(string text, SsisDataType expectedType)
        {
            var result = new Expression(text).Evaluate();

            Assert.Null(result.Value);
            Assert.Equal(expectedType, result.SsisDataType);
        }

        /// <summary>
        /// In the last case, 200 + 100 = 300 would not fit in DT_UI1, so the byte operand must be
        /// widened to DT_I4 before adding.
        /// </summary>
        [Theory]
        [InlineData("1 + 1.5", "2.5", SsisDataType.DT_NUMERIC)]
        [InlineData("2 * 3L", "6", SsisDataType.DT_I8)]
        [InlineData("(DT_UI1)200 + 100", "300", SsisDataType.DT_I4)]
        public void MixedNumericOperandsArePromoted(string text, string expected, SsisDataType expectedType)
        {
            var result = new Expression(text).Evaluate();

            // InvariantCulture fixes the decimal separator, so "2.5" does not depend on the
            // machine's culture.
            Assert.Equal(expected, Convert.ToString(result.Value, CultureInfo.InvariantCulture));
            Assert.Equal(expectedType, result.SsisDataType);
        }

        [Theory]
        [InlineData(5, "big")]
        [InlineData(2, "small")]
        public void ConditionalReadsVariableFromContext(int count, string expected)
        {
            var context = new EvaluationContext();
            var variable = new SsisVariable("User", "Count", null, new EvaluationResult(count));
            // The variable is registered under its own Name, and the expression refers to it as
            // @[User::Count].
            context.Variables.Add(variable.Name, variable);

            var result = new Expression("@[User::Count] > 3 ? \"big\" : \"small\"").Evaluate(context);

            Assert.Equal(expected, result.Value);
        }

        [Fact]
        public void ColumnIsListedOnceAndReplacedByLineageId()
        {
            var context = new EvaluationContext();
            context.Columns.Add("[Src].[Amt]", new SsisColumn("Src", "Amt", "12", new EvaluationResult(7)));

            // The second reference differs only in case and still counts as the same column, so
            // Single succeeds and the first spelling is kept.
            var identifiers = new Expression("[Src].[Amt] * 2 + [src].[amt]").ParseIdentifiers();
            // With true, the column reference is replaced by #{...} wrapped around the "12" given
            // to SsisColumn, while the rest of the text stays as written.
            string rewritten = new Expression("[Src].[Amt] * 2").ParseExpressionWithReplacedIdentifiers(context, true);

            Assert.Equal("[Src].[Amt]", identifiers.Single().QualifiedName);
            Assert.Equal("#{12} * 2", rewritten);
        }

        /// <summary>
        /// An unbracketed name yields a null Component.
        /// </summary>
        [Theory]
        [InlineData("[Lookup].[Id]", "Lookup", "Id")]
        [InlineData("Id", null, "Id")]
        public void IdentifierStringGivesComponentAndName(string text, string component, string name)
        {
            var column = Expression.ParseIdentifierString(text);

            Assert.Equal(component, column.Component);
            Assert.Equal(name, column.Name);
        }

        [Fact]
        public void TruncatingCastThrows()
        {
            // A length of 2 cannot hold the three characters, so the cast throws instead of
            // cutting the value short.
            Assert.Throws<EvaluationTruncationException>(() => new Expression("(DT_WSTR, 2) \"abc\"").Evaluate());
        }

        /// <summary>
        /// The three cases are an incomplete operator, an unknown function and a stray character.
        /// Each must throw, and the exception's Data must carry at least one entry.
        /// </summary>
        [Theory]
        [InlineData("1 +")]
        [InlineData("FOO(1)")]
        [InlineData("1 + $2")]
        public void SyntaxErrorsAreCollectedInData(string text)
        {
            var exception = Assert.Throws<ExpressionSyntaxException>(() => new Expression(text).Evaluate());

            Assert.NotEmpty(exception.Data.Keys.Cast<object>());
        }
    }
}
