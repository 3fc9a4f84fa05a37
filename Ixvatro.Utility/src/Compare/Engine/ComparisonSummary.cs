/*
 * Collects the results of a comparison. Each mismatch records both file names, a context, the raw
 * and scrubbed data from each side, and a message. The Report overloads append mismatches built
 * from parts, prebuilt ones, or those copied from another summary. ToString lists every mismatch
 * message one per line, then any OtherErrors under a heading.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Ixvatro.Utility.Compare.Engine
{
    public class ComparisonMismatch
    {
        public string LeftFile { get; private set; }
        public string RightFile { get; private set; }
        /// <summary>
        /// Typed as object, although the constructor only accepts a string for it.
        /// </summary>
        public object Context { get; private set; }
        public object OriginalLeftData { get; private set; }
        public object OriginalRightData { get; private set; }
        public object ScrubbedLeftData { get; private set; }
        public object ScrubbedRightData { get; private set; }
        public string Message { get; private set; }

        public ComparisonMismatch(string leftFile, string rightFile, string context, object originalLeftData, object originalRightData, object scrubbedLeftData, object scrubbedRightData, string message)
        {
            LeftFile = leftFile;
            RightFile = rightFile;
            Context = context;
            OriginalLeftData = originalLeftData;
            OriginalRightData = originalRightData;
            ScrubbedLeftData = scrubbedLeftData;
            ScrubbedRightData = scrubbedRightData;
            Message = message;
        }
    }

    public class ComparisonSummary
    {
        public IList<ComparisonMismatch> ComparisonMismatches { get; private set; }
        public IList<string> OtherErrors { get; private set; }

        public ComparisonSummary()
        {
            ComparisonMismatches = new List<ComparisonMismatch>();
            OtherErrors = new List<string>();
        }
        
        /// <summary>
        /// Formats with the invariant culture, so the text does not depend on the machine's locale;
        /// e.g. message "{0} rows" with args 3 stores "3 rows".
        /// </summary>
        public void Report(string leftFile, string rightFile, string context, object originalLeftData, object originalRightData, object scrubbedLeftData, object scrubbedRightData, string message, params object[] args)
        {
            ComparisonMismatches.Add(
                new ComparisonMismatch(leftFile, rightFile, context, originalLeftData, originalRightData, scrubbedLeftData, scrubbedRightData, string.Format(CultureInfo.InvariantCulture, message, args))
            );
        }

        /// <summary>
        /// When no format arguments are passed, this overload is chosen over the params one, so the
        /// message is stored as given and braces in it are not read as placeholders.
        /// </summary>
        public void Report(string leftFile, string rightFile, string context, object originalLeftData, object originalRightData, object scrubbedLeftData, object scrubbedRightData, string message)
        {
            ComparisonMismatches.Add(
                new ComparisonMismatch(leftFile, rightFile, context, originalLeftData, originalRightData, scrubbedLeftData, scrubbedRightData, message)
            );
        }

        public void Report(ComparisonMismatch comparisonMismatch)
        {
            ComparisonMismatches.Add(comparisonMismatch);
        }

        /// <summary>
        /// Copies only the other summary's mismatches; its OtherErrors are not carried over.
        /// Passing a summary to itself makes the foreach add to the list it is enumerating, which
        /// throws InvalidOperationException.
        /// </summary>
        public void Report(ComparisonSummary comparisonSummary)
        {
            foreach (var comparisonMismatch in comparisonSummary.ComparisonMismatches)
            {
                Report(comparisonMismatch);
            }
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            foreach (var comparisonMismatch in ComparisonMismatches)
            {
                stringBuilder.AppendLine(comparisonMismatch.Message);
            }

            // The blank line and heading appear only when there is at least one other error, so a
            // summary with nothing recorded renders as an empty string.
            if (OtherErrors.Count > 0)
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("Other Errors:");

                foreach (var otherError in OtherErrors)
                {
                    stringBuilder.AppendLine(otherError);
                }
            }

            return stringBuilder.ToString();
        }
    }
}
