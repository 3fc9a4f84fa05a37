/*
 * Checks the rewriting of ? marks into numbered parameters, and the result for null.
 */
using Ixvatro.Utility.Database;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class DatabaseHelpersTests
    {
        [Fact]
        public void QuestionMarksOutsideQuotingBecomeNumberedParameters()
        {
            // Only the bare marks after b and f count, numbered from 0 left to right; marks in
            // brackets, in single or double quotes, or after a backslash stay.
            string query = DatabaseHelpers.ParseAndReplaceQuestionMarksInSqlQuery("SELECT [a?] FROM t WHERE b = ? AND c = 'x?''y?' AND d = \"?\" AND e = \\? AND f = ?");

            Assert.Equal("SELECT [a?] FROM t WHERE b = @Param0 AND c = 'x?''y?' AND d = \"?\" AND e = \\? AND f = @Param1", query);
        }

        [Fact]
        public void ANullQueryGivesAnEmptyString()
        {
            Assert.Equal(string.Empty, DatabaseHelpers.ParseAndReplaceQuestionMarksInSqlQuery(null));
        }
    }
}
