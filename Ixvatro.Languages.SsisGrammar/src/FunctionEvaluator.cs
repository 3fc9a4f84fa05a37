/*
 * Evaluates the named built-in functions of an expression language. A node holds an upper-cased
 * function name and a list of argument evaluators, and Evaluate dispatches on the name to one
 * private method per function. Most of those methods start with CheckArguments2, which enforces an
 * exact argument count, evaluates every argument once and checks each against a set of allowed
 * result categories. It returns the evaluated values with a flag that is true when any of them is
 * null, and most functions then return a typed null instead of computing. ABS, CEILING, FLOOR and
 * ROUND hand their arithmetic to BinaryOperatorEvaluator, while the date functions share
 * ExtractDatePart and CountDatePartBoundaries, which recognise the same part-name aliases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ixvatro.Utility;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.GenericMath;

namespace Ixvatro.Languages.SsisGrammar
{
    /// <summary>
    /// Implements IEvaluator, so a FunctionEvaluator can itself sit in another node's Arguments.
    /// Nested calls such as UPPER(LEFT(x, 3)) then evaluate inside out: the inner call runs when
    /// CheckArguments2 evaluates the outer call's arguments.
    /// </summary>
    internal class FunctionEvaluator : IEvaluator
    {
        /// <summary>
        /// Allowed-category sets handed to CheckArguments2, one per argument position. An argument
        /// passes when its ResultCategory is in the set for its position. These are shared static
        /// instances, and the code here only reads them.
        /// </summary>
        private static readonly HashSet<EvaluationResultDataTypeCategory> IntegerHashSet = new HashSet<EvaluationResultDataTypeCategory>
        {
            EvaluationResultDataTypeCategory.Integer
        };

        /// <summary>
        /// Numeric positions accept the integer, floating and fixed categories. An argument of any
        /// of these passes, while a string argument throws ExpressionSyntaxException.
        /// </summary>
        private static readonly HashSet<EvaluationResultDataTypeCategory> NumericHashSet = new HashSet
            <EvaluationResultDataTypeCategory>
        {
            EvaluationResultDataTypeCategory.Integer,
            EvaluationResultDataTypeCategory.Floating,
            EvaluationResultDataTypeCategory.Fixed
        };

        private static readonly HashSet<EvaluationResultDataTypeCategory> StringHashSet = new HashSet
            <EvaluationResultDataTypeCategory>
        {
            EvaluationResultDataTypeCategory.String
        };

        /// <summary>
        /// Date positions accept both the DateTime and Time categories. Every date function then
        /// reads the value through ToDateTime.
        /// </summary>
        private static readonly HashSet<EvaluationResultDataTypeCategory> DateTimeHashSet = new HashSet
            <EvaluationResultDataTypeCategory>
        {
            EvaluationResultDataTypeCategory.DateTime,
            EvaluationResultDataTypeCategory.Time
        };

        /// <summary>
        /// The name is upper-cased with the invariant culture so the switch in Evaluate matches
        /// however the call was written, e.g. "findString" becomes "FINDSTRING". The argument list
        /// reference is kept as given, and its items are evaluated on every Evaluate call rather
        /// than at construction.
        /// </summary>
        public FunctionEvaluator(string functionName, IList<IEvaluator> arguments)
        {
            FunctionName = functionName.ToUpperInvariant();
            Arguments = arguments;
        }

        public IList<IEvaluator> Arguments { get; private set; }

        public string FunctionName { get; private set; }

        /// <summary>
        /// Dispatch happens on each evaluation, so an unknown name is reported, as
        /// NotSupportedException, only when the node is evaluated. DAY, MONTH and YEAR share
        /// SimplerDatePart and pass it a fixed part name instead of taking one from the arguments.
        /// </summary>
        public EvaluationResult Evaluate(EvaluationContext context)
        {
            switch (FunctionName)
            {
                case "ABS":
                    return Abs(context);
                case "CEILING":
                    return Ceiling(context);
                case "EXP":
                    return Exp(context);
                case "FLOOR":
                    return Floor(context);
                case "LN":
                    return Ln(context);
                case "LOG":
                    return Log(context);
                case "POWER":
                    return Power(context);
                case "ROUND":
                    return Round(context);
                case "SIGN":
                    return Sign(context);
                case "SQUARE":
                    return Square(context);
                case "SQRT":
                    return Sqrt(context);
                case "CODEPOINT":
                    return Codepoint(context);
                case "FINDSTRING":
                    return Findstring(context);
                case "HEX":
                    return Hex(context);
                case "LEFT":
                    return Left(context);
                case "LEN":
                    return Len(context);
                case "LOWER":
                    return Lower(context);
                case "LTRIM":
                    return Ltrim(context);
                case "REPLACE":
                    return Replace(context);
                case "REPLICATE":
                    return Replicate(context);
                case "REVERSE":
                    return Reverse(context);
                case "RIGHT":
                    return Right(context);
                case "RTRIM":
                    return Rtrim(context);
                case "SUBSTRING":
                    return Substring(context);
                case "TOKEN":
                    return Token(context);
                case "TOKENCOUNT":
                    return TokenCount(context);
                case "TRIM":
                    return Trim(context);
                case "UPPER":
                    return Upper(context);
                case "DATEADD":
                    return DateAdd(context);
                case "DATEDIFF":
                    return DateDiff(context);
                case "DATEPART":
                    return DatePart(context);
                case "DAY":
                    return SimplerDatePart("DAY", context);
                case "GETDATE":
                    return GetDate(context);
                case "GETUTCDATE":
                    return GetUtcDate(context);
                case "MONTH":
                    return SimplerDatePart("MONTH", context);
                case "YEAR":
                    return SimplerDatePart("YEAR", context);
                case "ISNULL":
                    return IsNull(context);
                case "REPLACENULL":
                    return ReplaceNull(context);
                case "NULL":
                    return Null(context);
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Function {0} is not supported.", FunctionName));
            }
        }

        /// <summary>
        /// Returns the absolute value by running BinaryOperatorEvaluator's ArithmeticAbsolute over
        /// the already evaluated argument, with no second operand. A null argument gives a null of
        /// the argument's own data type, so the result type follows the input.
        /// </summary>
        private EvaluationResult Abs(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                return new BinaryOperatorEvaluator(CalculatorOperation.ArithmeticAbsolute, args.Item2[0], null, true, 0).Evaluate(context);
            }

            return new EvaluationResult(null, args.Item2[0].SsisDataType);
        }

        /// <summary>
        /// Same pattern as Abs, using ArithmeticCeiling. Type errors are raised by CheckArguments2
        /// before any arithmetic runs.
        /// </summary>
        private EvaluationResult Ceiling(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                return new BinaryOperatorEvaluator(CalculatorOperation.ArithmeticCeiling, args.Item2[0], null, true, 0).Evaluate(context);
            }

            return new EvaluationResult(null, args.Item2[0].SsisDataType);
        }

        /// <summary>
        /// The number of category sets passed must equal Arguments.Count exactly, so a call with no
        /// sets, as in GETDATE, demands zero arguments. Every argument is evaluated before any type
        /// is checked, and the null flag covers all of them: one null anywhere makes Item1 true. A
        /// null argument is still type-checked by its category, and an empty set skips checking for
        /// its position.
        /// </summary>
        private Tuple<bool, IList<EvaluationResult>> CheckArguments2(EvaluationContext context, params HashSet<EvaluationResultDataTypeCategory>[] parameterTypeChecks)
        {
            if (parameterTypeChecks.Length == Arguments.Count)
            {
                // ToList fixes the evaluated results, so each argument is evaluated once here and
                // can then be indexed by position below.
                var evaluatedArguments = Arguments.Select(argument => argument.Evaluate(context)).ToList();

                var isResponseNull = evaluatedArguments.Any(argument => argument.IsNull);

                for (int i = 0; i < parameterTypeChecks.Length; i++)
                {
                    var valueType = parameterTypeChecks[i];
                    if (valueType.Count > 0)
                    {
                        // Positions are numbered from 1 in the message. For example, a non-integer
                        // length given to LEFT is reported as Argument 2, followed by the expected
                        // set and the actual category and data type.
                        if (!valueType.Contains(evaluatedArguments[i].ResultCategory))
                        {
                            throw new ExpressionSyntaxException(string.Format(CultureInfo.InvariantCulture, "Function {0}, Argument {1}, Expected {2} but called with {3} ({4}).", FunctionName, i + 1, string.Join(",", valueType.Select(item => item.ToString()).ToArray()), evaluatedArguments[i].ResultCategory, evaluatedArguments[i].SsisDataType));
                        }
                    }
                }
                return new Tuple<bool, IList<EvaluationResult>>(isResponseNull, evaluatedArguments);
            }

            // Reached only on a count mismatch. For example, SQRT(4, 2) reports that 1 argument is
            // required and 2 were provided.
            throw new ExpressionSyntaxException(string.Format(CultureInfo.InvariantCulture, "Function {0} requires {1} arguments, {2} were provided.", FunctionName, parameterTypeChecks.Length, Arguments.Count));
        }

        /// <summary>
        /// Returns the UTF-16 code of the first character as UInt16, e.g. CODEPOINT("Apple") is 65.
        /// A null argument maps to a null string, so both null and an empty string fail the
        /// IsNullOrEmpty test and end with a null UInt16 rather than an error.
        /// </summary>
        private EvaluationResult Codepoint(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);
            var response = args.Item1 ? null : args.Item2[0].ToString();

            if (!string.IsNullOrEmpty(response))
            {
                return new EvaluationResult(Convert.ToUInt16(response[0]));
            }

            return new EvaluationResult(null, SsisDataType.UInt16);
        }

        /// <summary>
        /// Computes e raised to the argument in double precision, e.g. EXP(1) is about 2.71828. A
        /// null argument yields a null Double.
        /// </summary>
        private EvaluationResult Exp(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                var argument = args.Item2[0];
                argument = argument.Evaluate(context);
                return new EvaluationResult(Math.Exp(argument.ToDouble()));
            }

            return new EvaluationResult(null, SsisDataType.Double);
        }

        /// <summary>
        /// Returns the 1-based position of the requested occurrence of a literal substring, or 0
        /// when there are fewer occurrences. The null check runs before the occurrence check, so a
        /// null argument returns a null Int32 even when the occurrence is 0.
        /// </summary>
        private EvaluationResult Findstring(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, StringHashSet, IntegerHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Int32);
            }

            var str = args.Item2[0].ToString();
            var toFind = args.Item2[1].ToString();
            var occurrence = args.Item2[2].ToInt32();

            if (occurrence <= 0)
            {
                throw new ExpressionSyntaxException("FINDSTRING: Occurrence must be greater than 0.");
            }

            // Escaping makes toFind match literally, so characters such as "." or "(" are not
            // treated as pattern syntax. Matches are found left to right without overlap:
            // FINDSTRING("aaaa", "aa", 2) finds matches at indexes 0 and 2 and returns 3.
            var regex = new Regex(Regex.Escape(toFind));
            var matches = regex.Matches(str);

            if (matches.Count > 0 && matches.Count >= occurrence)
            {
                // Match.Index is 0-based, hence the + 1. For FINDSTRING("abcabc", "bc", 2), the
                // second match is at index 4 and the result is 5.
                return new EvaluationResult(matches[occurrence - 1].Index + 1);
            }

            return new EvaluationResult(0);
        }

        /// <summary>
        /// Same pattern as Abs, using ArithmeticFloor.
        /// </summary>
        private EvaluationResult Floor(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                return new BinaryOperatorEvaluator(CalculatorOperation.ArithmeticFloor, args.Item2[0], null, true, 0).Evaluate(context);
            }

            return new EvaluationResult(null, args.Item2[0].SsisDataType);
        }

        /// <summary>
        /// Returns the current UTC time cut to whole milliseconds. It takes no arguments, because
        /// CheckArguments2 with no sets throws if any are given.
        /// </summary>
        private EvaluationResult GetUtcDate(EvaluationContext context)
        {
            CheckArguments2(context);

            var value = DateTime.UtcNow;
            // 10000000 / 10^3 is 10000, the number of ticks in one millisecond, so the remainder
            // is the sub-millisecond part of the time of day. A time-of-day tick count ending in
            // ...12345 loses 2345. The DateTime(long) constructor used next gives a value of
            // unspecified kind.
            var ticks = (long)(value.TimeOfDay.Ticks % (10000000 / Math.Pow(10, 3)));
            value = new DateTime(value.Ticks - ticks);
            return new EvaluationResult(value, SsisDataType.DbTimeStamp, 0,0,3);
        }

        /// <summary>
        /// Same as GetUtcDate, but reads the local clock, so the value depends on the machine's
        /// time zone.
        /// </summary>
        private EvaluationResult GetDate(EvaluationContext context)
        {
            CheckArguments2(context);

            var value = DateTime.Now;
            var ticks = (long)(value.TimeOfDay.Ticks % (10000000 / Math.Pow(10, 3)));
            value = new DateTime(value.Ticks - ticks);
            return new EvaluationResult(value, SsisDataType.DbTimeStamp, 0, 0, 3);
        }

        /// <summary>
        /// Formats an integer argument in upper-case hexadecimal with no prefix or padding, e.g.
        /// 255 becomes "FF". The value is formatted as its boxed type, so negative numbers follow
        /// that type's width: -1 as an Int32 gives "FFFFFFFF".
        /// </summary>
        private EvaluationResult Hex(EvaluationContext context)
        {
            var args = CheckArguments2(context, IntegerHashSet);

            if (!args.Item1)
            {
                return new EvaluationResult(string.Format(CultureInfo.InvariantCulture, "{0:X}", args.Item2[0].Value));
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Returns a boolean telling whether the single argument evaluated to null, and never
        /// returns null itself. The count check before CheckArguments2 gives a message worded for
        /// one argument. The empty set lets any category through.
        /// </summary>
        private EvaluationResult IsNull(EvaluationContext context)
        {
            if (Arguments.Count != 1)
            {
                throw new ExpressionSyntaxException(string.Format(CultureInfo.InvariantCulture, "Function {0} requires {1} argument, {2} were provided.", FunctionName, 1, Arguments.Count));
            }

            var args = CheckArguments2(context, new HashSet <EvaluationResultDataTypeCategory>());
            return new EvaluationResult(args.Item2[0].IsNull);
        }

        /// <summary>
        /// Returns the first argument's result unchanged when it is not null, otherwise the second,
        /// so the result keeps the data type of whichever argument it came from. Both arguments are
        /// always evaluated, and because the category sets are empty the two may have different
        /// types.
        /// </summary>
        private EvaluationResult ReplaceNull(EvaluationContext context)
        {
            if (Arguments.Count != 2)
            {
                throw new ExpressionSyntaxException(string.Format(CultureInfo.InvariantCulture, "Function {0} requires {1} arguments, {2} were provided.", FunctionName, 2, Arguments.Count));
            }
            var args = CheckArguments2(context, new HashSet<EvaluationResultDataTypeCategory>(), new HashSet<EvaluationResultDataTypeCategory>());
            if (!args.Item2[0].IsNull)
            {
                return args.Item2[0];
            }

            return args.Item2[1];
        }

        /// <summary>
        /// Returns the first length characters, or the whole string when length exceeds it:
        /// LEFT("abcdef", 3) is "abc" and LEFT("ab", 5) is "ab". The length must not be negative,
        /// as Substring throws ArgumentOutOfRangeException for it.
        /// </summary>
        private EvaluationResult Left(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, IntegerHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            var str = args.Item2[0].ToString();
            var length = args.Item2[1].ToInt32();

            if (length <= str.Length)
            {
                return new EvaluationResult(str.Substring(0, length));
            }

            return new EvaluationResult(str);
        }

        /// <summary>
        /// Accepts string or binary input, with the set built on each call. Returns the argument's
        /// Length, and a null argument gives a null Int32.
        /// </summary>
        private EvaluationResult Len(EvaluationContext context)
        {
            var hashset = new HashSet<EvaluationResultDataTypeCategory>
              {
                EvaluationResultDataTypeCategory.String, EvaluationResultDataTypeCategory.Binary
              };
            var args = CheckArguments2(context, hashset);

            if (!args.Item1)
            {
                return new EvaluationResult(args.Item2[0].Length);
            }

            return new EvaluationResult(null, SsisDataType.Int32);
        }

        /// <summary>
        /// Natural logarithm in double precision. Following Math.Log, 0 gives negative infinity and
        /// a negative input gives NaN rather than an error.
        /// </summary>
        private EvaluationResult Ln(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                var argument = args.Item2[0];
                argument = argument.Evaluate(context);
                return new EvaluationResult(Math.Log(argument.ToDouble()));
            }

            return new EvaluationResult(null, SsisDataType.Double);
        }

        /// <summary>
        /// Base-10 logarithm through Math.Log10, e.g. LOG(1000) is 3. Zero and negative inputs
        /// follow the same infinity and NaN rules as LN.
        /// </summary>
        private EvaluationResult Log(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                var result = args.Item2[0];
                result = result.Evaluate(context);
                return new EvaluationResult(Math.Log10(result.ToDouble()));
            }

            return new EvaluationResult(null, SsisDataType.Double);
        }

        /// <summary>
        /// Lower-cases with invariant culture rules, so the result does not depend on the machine's
        /// culture.
        /// </summary>
        private EvaluationResult Lower(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);

            if (!args.Item1)
            {
                return new EvaluationResult(args.Item2[0].ToString().ToLowerInvariant());
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// TrimStart with no arguments removes every leading Unicode white-space character, not
        /// just spaces.
        /// </summary>
        private EvaluationResult Ltrim(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);

            if (!args.Item1)
            {
                return new EvaluationResult(args.Item2[0].ToString().TrimStart());
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Produces a typed null: the first argument names the data type, and the remaining
        /// arguments are only checked, never used, so the result carries just the type. The count
        /// check comes first because Arguments[0] is read before CheckArguments2 runs. That first
        /// argument is evaluated again inside CheckArguments2.
        /// </summary>
        private EvaluationResult Null(EvaluationContext context)
        {
            if (Arguments.Count < 1)
            {
                throw new ExpressionSyntaxException(string.Format(CultureInfo.InvariantCulture, "Function {0} requires at least {1} arguments, {2} were provided.", FunctionName, 1, Arguments.Count));
            }

            // The type name is evaluated, upper-cased and parsed by Enum.Parse, which throws
            // ArgumentException when the text cannot be parsed as an SsisDataType.
            SsisDataType result = (SsisDataType)Enum.Parse(typeof(SsisDataType), Arguments[0].Evaluate(context).ToString().ToUpperInvariant());

            // The parsed type decides how many arguments follow the name. String and Numeric need
            // two numeric arguments, Unicodestring, Bytes, Decimal and NText need one, and any
            // other type needs none.
            switch (result)
            {
                case SsisDataType.String:
                    CheckArguments2(context, StringHashSet, NumericHashSet, NumericHashSet);
                    break;
                case SsisDataType.Unicodestring:
                    CheckArguments2(context, StringHashSet, NumericHashSet);
                    break;
                case SsisDataType.Bytes:
                    CheckArguments2(context, StringHashSet, NumericHashSet);
                    break;
                case SsisDataType.Decimal:
                    CheckArguments2(context, StringHashSet, NumericHashSet);
                    break;
                case SsisDataType.Numeric:
                    CheckArguments2(context, StringHashSet, NumericHashSet, NumericHashSet);
                    break;
                case SsisDataType.NText:
                    CheckArguments2(context, StringHashSet, NumericHashSet);
                    break;
                default:
                    CheckArguments2(context, StringHashSet);
                    break;
            }

            return new EvaluationResult(null, result);
        }

        /// <summary>
        /// Raises the first argument to the power of the second through Math.Pow in double
        /// precision, e.g. POWER(2, 10) is 1024. A null in either argument gives a null Double.
        /// </summary>
        private EvaluationResult Power(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet, NumericHashSet);

            if (!args.Item1)
            {
                var argument1 = args.Item2[0];
                argument1 = argument1.Evaluate(context);
                var evaluatedArgOne = argument1.ToDouble();
                var argument2 = args.Item2[1];
                argument2 = argument2.Evaluate(context);
                return new EvaluationResult(Math.Pow(evaluatedArgOne, argument2.ToDouble()));
            }

            return new EvaluationResult(null, SsisDataType.Double);
        }

        /// <summary>
        /// Replaces every occurrence of the search string using String.Replace, which matches
        /// ordinally and case-sensitively. An empty search string makes String.Replace throw
        /// ArgumentException.
        /// </summary>
        private EvaluationResult Replace(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, StringHashSet, StringHashSet);

            if (!args.Item1)
            {
                var text = args.Item2[0].ToString();
                var searchString = args.Item2[1].ToString();
                var replacementString = args.Item2[2].ToString();
                return new EvaluationResult(text.Replace(searchString, replacementString));
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Concatenates the text repeatCount times, e.g. REPLICATE("ab", 3) is "ababab". A count of
        /// 0 gives an empty string.
        /// </summary>
        private EvaluationResult Replicate(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, IntegerHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            var text = args.Item2[0].ToString();
            var repeatCount = args.Item2[1].ToUInt32();

            StringBuilder result = new StringBuilder();
            // The int counter is compared with the uint count after both are widened to long.
            for (int i = 0; i < repeatCount; i++)
            {
                result.Append(text);
            }

            return new EvaluationResult(result.ToString());
        }

        /// <summary>
        /// Reverses the string by UTF-16 code units, e.g. "abc" becomes "cba". A null Value yields
        /// a null Unicodestring.
        /// </summary>
        private EvaluationResult Reverse(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);

            if (args.Item2[0].Value != null)
            {
                var charArray = args.Item2[0].ToString().ToCharArray();
                Array.Reverse(charArray);
                return new EvaluationResult(new string(charArray));
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Returns the last length characters: RIGHT("abcdef", 2) starts at index 4 and gives "ef".
        /// A length beyond the string returns the whole string.
        /// </summary>
        private EvaluationResult Right(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, IntegerHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            var str = args.Item2[0].ToString();
            var length = args.Item2[1].ToInt32();

            if (length <= str.Length)
            {
                return new EvaluationResult(str.Substring(str.Length - length, length));
            }

            return new EvaluationResult(str);
        }

        /// <summary>
        /// Rounds the first argument to the number of digits given by the second, which must be an
        /// integer. That count goes into the last BinaryOperatorEvaluator argument, the slot that
        /// ABS, CEILING and FLOOR fill with 0. A null in either argument returns a null of the
        /// first argument's type.
        /// </summary>
        private EvaluationResult Round(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet, IntegerHashSet);

            if (!args.Item1)
            {
                var argument = args.Item2[1];
                argument = argument.Evaluate(context);
                return new BinaryOperatorEvaluator(CalculatorOperation.ArithmeticRound, args.Item2[0], null, true, argument.ToInt32()).Evaluate(context);
            }

            return new EvaluationResult(null, args.Item2[0].SsisDataType);
        }

        /// <summary>
        /// TrimEnd with no arguments removes all trailing Unicode white space.
        /// </summary>
        private EvaluationResult Rtrim(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);

            if (!args.Item1)
            {
                return new EvaluationResult(args.Item2[0].ToString().TrimEnd());
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Returns -1, 0 or 1 from Math.Sign applied to the value as a double. A NaN input makes
        /// Math.Sign throw ArithmeticException.
        /// </summary>
        private EvaluationResult Sign(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                var argument = args.Item2[0];
                argument = argument.Evaluate(context);
                return new EvaluationResult(Math.Sign(argument.ToDouble()));
            }

            return new EvaluationResult(null, SsisDataType.Int32);
        }

        /// <summary>
        /// Square root in double precision. Math.Sqrt returns NaN for a negative input rather than
        /// throwing.
        /// </summary>
        private EvaluationResult Sqrt(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                var argument = args.Item2[0];
                argument = argument.Evaluate(context);
                return new EvaluationResult(Math.Sqrt(argument.ToDouble()));
            }

            return new EvaluationResult(null, SsisDataType.Double);
        }

        /// <summary>
        /// Squares through Math.Pow(x, 2), so even an integer input gives a double, e.g. SQUARE(3)
        /// is 9.0.
        /// </summary>
        private EvaluationResult Square(EvaluationContext context)
        {
            var args = CheckArguments2(context, NumericHashSet);

            if (!args.Item1)
            {
                var argument = args.Item2[0];
                argument = argument.Evaluate(context);
                return new EvaluationResult(Math.Pow(argument.ToDouble(), 2));
            }

            return new EvaluationResult(null, SsisDataType.Double);
        }

        /// <summary>
        /// Returns up to length characters starting at a 1-based position. A start past the end
        /// gives an empty string, and a length past the end is cut to what remains.
        /// </summary>
        private EvaluationResult Substring(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, IntegerHashSet, IntegerHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            var text = args.Item2[0].ToString();
            // Converts the 1-based start to a 0-based index, so the start must be at least 1: a
            // start of 0 gives -1, which String.Substring rejects.
            var start = args.Item2[1].ToInt32() - 1;
            var length = args.Item2[2].ToInt32();

            // Only a start beyond Length + 1 takes this branch. SUBSTRING("abc", 4, 2) has a
            // 0-based start of 3 and fails the test; the clamp below then cuts its length to 0,
            // which also yields "".
            if (start > text.Length)
            {
                return new EvaluationResult(string.Empty);
            }

            // Clamp example: SUBSTRING("abcdef", 3, 10) has a 0-based start of 2 with 4 characters
            // left, so length becomes 4 and the result is "cdef".
            length = length > text.Length - start ? (text.Length - start) : length;

            return new EvaluationResult(text.Substring(start, length));
        }

        /// <summary>
        /// Returns the token at a 1-based position, where every character of the delimiter string
        /// separates tokens on its own. An occurrence below 1 or past the last token gives a null
        /// Unicodestring rather than an error.
        /// </summary>
        private EvaluationResult Token(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, StringHashSet, IntegerHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            var text = args.Item2[0].ToString();
            var delimiter = args.Item2[1].ToString();
            var occurrence = args.Item2[2].ToInt32();

            var delimiterChars = delimiter.ToCharArray();
            // Leading delimiters are trimmed before splitting so they do not create empty first
            // tokens, but runs inside the text or at its end still do. TOKEN("a,,b", ",", 3)
            // splits into "a", "" and "b" and returns "b", while ",,a" yields "a" as token 1.
            var tokens = text.TrimStart(delimiterChars).Split(delimiterChars);

            if (occurrence < 1 || occurrence > tokens.Length)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            return new EvaluationResult(tokens[occurrence - 1]);
        }

        /// <summary>
        /// Counts tokens with the same trim and split as Token, so the count matches the positions
        /// Token accepts: "a,b," gives 3, and an empty text gives 1.
        /// </summary>
        private EvaluationResult TokenCount(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, StringHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Unicodestring);
            }

            var text = args.Item2[0].ToString();
            var delimiter = args.Item2[1].ToString();

            var delimiterChars = delimiter.ToCharArray();
            var tokens = text.TrimStart(delimiterChars).Split(delimiterChars);

            return new EvaluationResult(tokens.Length);
        }

        /// <summary>
        /// Trim with no arguments removes leading and trailing Unicode white space.
        /// </summary>
        private EvaluationResult Trim(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);

            if (!args.Item1)
            {
                return new EvaluationResult(args.Item2[0].ToString().Trim());
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Upper-cases with invariant culture rules.
        /// </summary>
        private EvaluationResult Upper(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet);

            if (!args.Item1)
            {
                return new EvaluationResult(args.Item2[0].ToString().ToUpperInvariant());
            }

            return new EvaluationResult(null, SsisDataType.Unicodestring);
        }

        /// <summary>
        /// Adds an integer amount of the named part to a date or time value, matching the part name
        /// case-insensitively against the same aliases ExtractDatePart accepts. Any null argument
        /// returns a null DbTimeStamp before the part name is examined, so an unknown name throws
        /// only for non-null input.
        /// </summary>
        private EvaluationResult DateAdd(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, IntegerHashSet, DateTimeHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.DbTimeStamp);
            }

            var datePart = args.Item2[0].ToString();
            var amount = args.Item2[1].ToInt32();
            var date = args.Item2[2].ToDateTime();

            switch (datePart.ToUpperInvariant())
            {
                case "YEAR":
                case "YY":
                case "YYYY":
                    date = date.AddYears(amount);
                    break;

                case "QUARTER":
                case "QQ":
                case "Q":
                    // A quarter is three months. AddMonths keeps the day unless the target month
                    // is shorter, so 30 Nov plus one quarter gives 28 Feb, or 29 Feb in a leap
                    // year.
                    date = date.AddMonths(amount * 3);
                    break;
                
                case "MONTH":
                case "MM":
                case "M":
                    date = date.AddMonths(amount);
                    break;

                // Day-of-year and weekday have no unit of their own when adding, so they add whole
                // days like DAY.
                case "DAYOFYEAR":
                case "DY":
                case "Y":
                case "DAY":
                case "DD":
                case "D":
                case "WEEKDAY":
                case "DW":
                case "W":
                    date = date.AddDays(amount);
                    break;

                case "WEEK":
                case "WK":
                case "WW":
                    date = date.AddDays(7 * amount);
                    break;

                case "HOUR":
                case "HH":
                    date = date.AddHours(amount);
                    break;

                case "MINUTE":
                case "MI":
                case "N":
                    date = date.AddMinutes(amount);
                    break;

                case "SECOND":
                case "SS":
                case "S":
                    date = date.AddSeconds(amount);
                    break;

                case "MILLISECOND":
                case "MS":
                    date = date.AddMilliseconds(amount);
                    break;

                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "DatePart {0} is not a supported DatePart", datePart));
            }

            // The result is always typed DbTimeStamp, even when the input was in the Time
            // category.
            return new EvaluationResult(date, SsisDataType.DbTimeStamp);
        }

        /// <summary>
        /// Returns one numeric component of a date, named by the first argument and computed by
        /// ExtractDatePart. A null in either argument gives a null Int32.
        /// </summary>
        private EvaluationResult DatePart(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, DateTimeHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Int32);
            }

            var datePart = args.Item2[0].ToString();
            var date = args.Item2[1].ToDateTime();

            return new EvaluationResult(ExtractDatePart(datePart, date), SsisDataType.Int32);
        }

        /// <summary>
        /// Backs DAY, MONTH and YEAR. The part name comes from Evaluate, so the call takes exactly
        /// one date argument: MONTH(date) gives the same value as DATEPART("MONTH", date).
        /// </summary>
        private EvaluationResult SimplerDatePart(string datePart, EvaluationContext context)
        {
            var args = CheckArguments2(context, DateTimeHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Int32);
            }
            var date = args.Item2[0].ToDateTime();
            return new EvaluationResult(ExtractDatePart(datePart, date), SsisDataType.Int32);
        }

        /// <summary>
        /// Returns the signed count of part boundaries between two dates through
        /// CountDatePartBoundaries. A null in any argument gives a null Int32.
        /// </summary>
        private EvaluationResult DateDiff(EvaluationContext context)
        {
            var args = CheckArguments2(context, StringHashSet, DateTimeHashSet, DateTimeHashSet);

            if (args.Item1)
            {
                return new EvaluationResult(null, SsisDataType.Int32);
            }

            var datePart = args.Item2[0].ToString();
            var startDate = args.Item2[1].ToDateTime();
            var endDate = args.Item2[2].ToDateTime();

            return new EvaluationResult(CountDatePartBoundaries(datePart, startDate, endDate), SsisDataType.Int32);
        }

        /// <summary>
        /// Counts the part's boundaries crossed from startDate to endDate, negative when endDate is
        /// earlier. For example, DATEDIFF("MONTH", 31 Jan 2020, 1 Mar 2021) is 14 and
        /// DATEDIFF("DAY", 1 Jan 23:59, 2 Jan 00:01) is 1. A week starts on Sunday; day-of-year and
        /// weekday count days.
        /// </summary>
        private static int CountDatePartBoundaries(string datePart, DateTime startDate, DateTime endDate)
        {
            // Assigned only by the time-based cases. Calendar parts return straight from the
            // switch, while day, hour, minute, second and millisecond parts pick a tick size and
            // share the division at the end.
            long unit;
            switch (datePart.ToUpperInvariant())
            {
                case "YEAR":
                case "YY":
                case "YYYY":
                    // Only the year numbers are compared, so 31 Dec 2020 to 1 Jan 2021 counts as 1
                    // year, while 1 Jan to 31 Dec of the same year counts as 0.
                    return endDate.Year - startDate.Year;

                case "QUARTER":
                case "QQ":
                case "Q":
                    // Quarter numbers come from ExtractDatePart. From 15 Nov 2020 (quarter 4) to 2
                    // Feb 2021 (quarter 1), the result is 1 * 4 + 1 - 4 = 1.
                    return (endDate.Year - startDate.Year) * 4 + ExtractDatePart(datePart, endDate) - ExtractDatePart(datePart, startDate);

                case "MONTH":
                case "MM":
                case "M":
                    // Days are ignored, so 15 Dec 2020 to 1 Jan 2021 gives 1 * 12 + 1 - 12 = 1.
                    return (endDate.Year - startDate.Year) * 12 + endDate.Month - startDate.Month;

                case "WEEK":
                case "WK":
                case "WW":
                    // Day 0 of the ticks (1 Jan 0001) is a Monday, so day + 1 counts whole weeks
                    // from the Sunday before it.
                    return (int)((endDate.Ticks / TimeSpan.TicksPerDay + 1) / 7 - (startDate.Ticks / TimeSpan.TicksPerDay + 1) / 7);

                case "DAYOFYEAR":
                case "DY":
                case "Y":
                case "DAY":
                case "DD":
                case "D":
                case "WEEKDAY":
                case "DW":
                case "W":
                    unit = TimeSpan.TicksPerDay;
                    break;

                case "HOUR":
                case "HH":
                    unit = TimeSpan.TicksPerHour;
                    break;

                case "MINUTE":
                case "MI":
                case "N":
                    unit = TimeSpan.TicksPerMinute;
                    break;

                case "SECOND":
                case "SS":
                case "S":
                    unit = TimeSpan.TicksPerSecond;
                    break;

                case "MILLISECOND":
                case "MS":
                    unit = TimeSpan.TicksPerMillisecond;
                    break;

                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "DatePart {0} is not a supported DatePart", datePart));
            }

            // Dividing each tick count by the unit before subtracting counts crossed boundaries
            // rather than elapsed time. For HOUR, 10:59 to 11:01 gives 11 - 10 = 1, while 10:00 to
            // 10:59 gives 0.
            return (int)(endDate.Ticks / unit - startDate.Ticks / unit);
        }

        /// <summary>
        /// Returns one numeric component of a date for a case-insensitive part name. An unknown
        /// name throws NotSupportedException.
        /// </summary>
        private static int ExtractDatePart(string datePart, DateTime date)
        {
            switch (datePart.ToUpperInvariant())
            {
                case "YEAR":
                case "YY":
                case "YYYY":
                    return date.Year;

                case "QUARTER":
                case "QQ":
                case "Q":
                    // Months 1 to 3 give quarter 1, and so on; November gives (11 - 1) / 3 + 1 =
                    // 4.
                    return (date.Month - 1) / 3 + 1;

                case "MONTH":
                case "MM":
                case "M":
                    return date.Month;

                case "DAYOFYEAR":
                case "DY":
                case "Y":
                    return date.DayOfYear;

                case "DAY":
                case "DD":
                case "D":
                    return date.Day;

                case "WEEKDAY":
                case "DW":
                case "W":
                    // DayOfWeek numbers Sunday as 0, so the result runs from 1 for Sunday to 7 for
                    // Saturday.
                    return (int)date.DayOfWeek + 1;

                case "WEEK":
                case "WK":
                case "WW":
                    // With CalendarWeekRule.FirstDay and Sunday as the first day, week 1 starts on
                    // 1 January and each later week starts on a Sunday. If 1 January is a
                    // Saturday, 2 January is already week 2.
                    return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

                case "HOUR":
                case "HH":
                    return date.Hour;

                case "MINUTE":
                case "MI":
                case "N":
                    return date.Minute;

                case "SECOND":
                case "SS":
                case "S":
                    return date.Second;

                case "MILLISECOND":
                case "MS":
                    return date.Millisecond;

                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "DatePart {0} is not a supported DatePart", datePart));
            }
        }
    }
}
