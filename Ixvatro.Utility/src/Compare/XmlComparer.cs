/*
 * Compares two XML texts as plain strings after whitespace normalization and returns a
 * ComparisonSummary holding at most one mismatch. File inputs are read in full and sent to the
 * same private Compare as raw strings. Raw strings get placeholder names in place of file names.
 * The options object is stored but not consulted; normalization is controlled only by
 * IgnoreWhiteSpace.
 */
using Ixvatro.Utility.Compare.Engine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Ixvatro.Utility.Compare
{
    public class XmlComparer : IComparer
    {
        private static CompareOptions _defaultCompareOptions;
        public static CompareOptions DefaultCompareOptions
        {
            get
            {
                // Created on first access and shared by every comparer built with the
                // parameterless constructor.
                return _defaultCompareOptions ?? (_defaultCompareOptions = new CompareOptions());
            }
        }

        public CompareOptions CompareOptions { get; set; }

        /// <summary>
        /// Fixed to true, so the normalization in Compare always runs.
        /// </summary>
        bool IgnoreWhiteSpace { get { return true; } }

        public XmlComparer() : this(DefaultCompareOptions) { }

        public XmlComparer(CompareOptions compareOptions)
        {
            CompareOptions = compareOptions;
        }

        public bool CanCompare(FileSystemInfo left, FileSystemInfo right)
        {
            // The comparison is case-sensitive and includes the dot, so a file named "a.XML" does
            // not qualify.
            return left.Extension == ".xml" && right.Extension == ".xml";
        }

        public bool CanCompare(string left, string right)
        {
            return false;
        }

        public ComparisonSummary Compare(FileSystemInfo left, FileSystemInfo right)
        {
            var leftText = File.ReadAllText(left.FullName);
            var rightText = File.ReadAllText(right.FullName);

            return Compare(left.FullName, right.FullName, leftText, rightText);
        }

        public ComparisonSummary Compare(string left, string right)
        {
            return Compare("Left - Unknown", "Right - Unknown", left, right);
        }

        private ComparisonSummary Compare(string leftFilename, string rightFilename, string left, string right)
        {
            ComparisonSummary comparisonSummary = new ComparisonSummary();

            string sanitizedLeft = left;
            string sanitizedRight = right;

            if (IgnoreWhiteSpace)
            {
                // Putting a space between adjacent tags first makes "<a><b>" and "<a>\n  <b>" both
                // end up as "<a> <b>" after the collapse below.
                sanitizedLeft = Regex.Replace(sanitizedLeft, @"><", @"> <");
                sanitizedRight = Regex.Replace(sanitizedRight, @"><", @"> <");

                // Turns every run of spaces, tabs and line breaks into one space, including
                // whitespace inside text values and attribute values.
                sanitizedLeft = Regex.Replace(sanitizedLeft, @"\s+", @" ");
                sanitizedRight = Regex.Replace(sanitizedRight, @"\s+", @" ");
            }

            if(sanitizedLeft != sanitizedRight)
            {
                // Records the untouched inputs as original data and the normalized strings as
                // scrubbed data, with no context.
                comparisonSummary.Report(
                    leftFilename,
                    rightFilename,
                    null,
                    left,
                    right,
                    sanitizedLeft,
                    sanitizedRight,
                    "Text contents do not match."
                );
            }
            
            return comparisonSummary;
        }
    }
}
