/*
 * Describes an expected validation item as optional regex patterns plus a severity, a line and an
 * offset, and scores a real ValidationItem against it. The public CheckRegexMatch passes each
 * field to one of two private helpers, and both update the same pair of counters by ref. The regex
 * helper counts a field only when its pattern is set, while the exact helper counts every time it
 * is called. The result is a Tuple of expected and matched counts, and a full match shows as two
 * equal numbers. ToString writes the same populated fields as a semicolon-separated summary.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Extensions;
namespace Ixvatro.Flow.FlowFramework.Compare
{
    public class ValidationItemRegexTemplate
    {
        public ValidationItemRegexTemplate()
        {
        }

        /// <summary>
        /// Passes RegexOptions.IgnoreCase, so patterns match without regard to letter case unless
        /// the longer overload is used.
        /// </summary>
        public ValidationItemRegexTemplate(string invalidItemNamePattern, string propertyNamePattern, string messagePattern, string recommendationPattern, Severity severity, string fileNamePattern, string filePathPattern, int? line, int? offset)
            : this(invalidItemNamePattern, propertyNamePattern, messagePattern, recommendationPattern, severity, fileNamePattern, filePathPattern, line, offset, RegexOptions.IgnoreCase)
        {
        }

        /// <summary>
        /// Stores every argument as given. A null or whitespace pattern is kept and later means
        /// that field is not checked at all.
        /// </summary>
        public ValidationItemRegexTemplate(string invalidItemNamePattern, string propertyNamePattern, string messagePattern, string recommendationPattern, Severity severity,  string fileNamePattern, string filePathPattern, int? line, int? offset, RegexOptions regexOptions)
        {
            FileNamePattern = fileNamePattern;
            FilePathPattern = filePathPattern;
            InvalidItemNamePattern = invalidItemNamePattern;
            Line = line;
            MessagePattern = messagePattern;
            Offset = offset;
            RegexOptions = regexOptions;
            PropertyNamePattern = propertyNamePattern;
            RecommendationPattern = recommendationPattern;
            Severity = severity;
        }
        
        public string FileNamePattern { get; set; }
        
        public string FilePathPattern { get; set; }
        
        public string InvalidItemNamePattern { get; set; }
        
        /// <summary>
        /// Only a value above zero takes part in matching and in ToString. Null, zero or a negative
        /// value means the line is not checked.
        /// </summary>
        public int? Line { get; set; }
        
        public string MessagePattern { get; set; }
        
        /// <summary>
        /// Same rule as Line: a value must be above zero to be checked or printed.
        /// </summary>
        public int? Offset { get; set; }
        
        public string PropertyNamePattern { get; set; }
        
        public string RecommendationPattern { get; set; }
        
        /// <summary>
        /// Used by every Regex.IsMatch call in the private CheckRegexMatch.
        /// </summary>
        public RegexOptions RegexOptions { get; set; }
        
        /// <summary>
        /// Unlike the pattern fields, Severity is compared on every check and always adds one to
        /// the expected count.
        /// </summary>
        public Severity Severity { get; set; }

        /// <summary>
        /// Example: only MessagePattern is set, Severity is Error and Line is 0. The message adds 1
        /// expected and the severity adds 1, while the line is skipped, so expected is 2. If the
        /// message matches but the target's severity is Warning, the result is (2, 1).
        /// </summary>
        public Tuple<int, int> CheckRegexMatch(ValidationItem target)
        {
            // Both counters are updated by ref in each helper call below, so the order of the
            // calls does not change the totals.
            var expectedCount = 0;
            var matchCount = 0;

            CheckRegexMatch(target.InvalidItem, InvalidItemNamePattern, ref expectedCount, ref matchCount);
            CheckRegexMatch(target.PropertyName, PropertyNamePattern, ref expectedCount, ref matchCount);
            CheckRegexMatch(target.Message, MessagePattern, ref expectedCount, ref matchCount);
            CheckRegexMatch(target.Recommendation, RecommendationPattern, ref expectedCount, ref matchCount);
            CheckRegexMatch(target.FileName, FileNamePattern, ref expectedCount, ref matchCount);
            CheckRegexMatch(target.FilePath, FilePathPattern, ref expectedCount, ref matchCount);
            CheckExactMatch(target.Severity, Severity, ref expectedCount, ref matchCount);
            // A zero or negative Line is treated as unset here, just as ToString leaves it out.
            if (Line.HasValue && Line.Value > 0)
            {
                CheckExactMatch(target.Line, Line.Value, ref expectedCount, ref matchCount);
            }
            if (Offset.HasValue && Offset.Value > 0)
            {
                CheckExactMatch(target.Offset, Offset.Value, ref expectedCount, ref matchCount);
            }

            return new Tuple<int, int>(expectedCount, matchCount);
        }

        /// <summary>
        /// Severity always comes first; each other part appears only when set and ends in a
        /// semicolon, for example "Severity=Error;Message=not found;Line=3;".
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Severity={0};{1}{2}{3}{4}{5}{6}{7}{8}",
                Severity,
                InvalidItemNamePattern.IsNullOrWhiteSpace() ? 
                    string.Empty : 
                    string.Format(CultureInfo.InvariantCulture, "InvalidItemName={0};", InvalidItemNamePattern),
                PropertyNamePattern.IsNullOrWhiteSpace() ?
                    string.Empty :
                    string.Format(CultureInfo.InvariantCulture, "PropertyName={0};", PropertyNamePattern),
                MessagePattern.IsNullOrWhiteSpace() ?
                    string.Empty :
                    string.Format(CultureInfo.InvariantCulture, "Message={0};", MessagePattern),
                RecommendationPattern.IsNullOrWhiteSpace() ?
                    string.Empty :
                    string.Format(CultureInfo.InvariantCulture, "Recommendation={0};", RecommendationPattern),
                FileNamePattern.IsNullOrWhiteSpace() ?
                    string.Empty :
                    string.Format(CultureInfo.InvariantCulture, "FileName={0};", FileNamePattern),
                FilePathPattern.IsNullOrWhiteSpace() ?
                    string.Empty :
                    string.Format(CultureInfo.InvariantCulture, "FilePath={0};", FilePathPattern),
                !Line.HasValue || Line.Value <= 0 ? 
                    string.Empty: 
                    string.Format(CultureInfo.InvariantCulture, "Line={0};", Line),
                !Offset.HasValue || Offset.Value <= 0 ?
                    string.Empty :
                    string.Format(CultureInfo.InvariantCulture, "Offset={0};", Offset));
        }

        /// <summary>
        /// Adds one expected slot whatever the inputs are. A null on either side scores no match
        /// instead of throwing, so two nulls do not count as equal.
        /// </summary>
        private static void CheckExactMatch(object leftData, object rightData, ref int expectedCount, ref int matchCount)
        {
            expectedCount++;
            if (leftData != null && rightData != null)
            {
                matchCount += leftData.Equals(rightData) ? 1 : 0;
            }
        }

        /// <summary>
        /// A pattern that is null or whitespace is skipped entirely and changes neither count. Null
        /// data still counts as expected but stays unmatched. Non-string data is matched through
        /// its ToString text, and an invalid pattern makes Regex.IsMatch throw.
        /// </summary>
        private void CheckRegexMatch(object data, string pattern, ref int expectedCount, ref int matchCount)
        {
            if (!pattern.IsNullOrWhiteSpace())
            {
                expectedCount++;
                matchCount += data != null && Regex.IsMatch(data.ToString(), pattern, RegexOptions) ? 1 : 0;
            }
        }
    }
}
