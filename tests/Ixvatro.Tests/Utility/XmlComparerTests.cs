/*
 * Checks that XmlComparer finds no mismatch between documents that differ only in whitespace
 * between elements, and exactly one mismatch when a single attribute value differs.
 */
using Ixvatro.Utility.Compare;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class XmlComparerTests
    {
        [Fact]
        public void CompareIgnoresWhiteSpaceBetweenElements()
        {
            var summary = new XmlComparer().Compare("<a><b x=\"1\">t</b></a>", "<a>\n  <b x=\"1\">t</b>\n</a>");

            Assert.Empty(summary.ComparisonMismatches);
        }

        [Fact]
        public void CompareReportsADifferentValue()
        {
            // Only attribute x differs (1 against 2); text and structure match, so exactly one
            // mismatch is expected.
            var summary = new XmlComparer().Compare("<a><b x=\"1\">t</b></a>", "<a><b x=\"2\">t</b></a>");

            Assert.Single(summary.ComparisonMismatches);
        }
    }
}
