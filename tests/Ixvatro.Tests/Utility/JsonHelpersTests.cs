/*
 * Checks that NormalizeJson sorts keys, indents, keeps date-like strings as written and returns
 * error text for bad input.
 */
using Ixvatro.Utility.Json;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class JsonHelpersTests
    {
        [Fact]
        public void NormalizeJsonSortsKeysAtEveryLevelAndIndents()
        {
            string normalized = JsonHelpers.NormalizeJson("{\"b\":1,\"a\":[{\"d\":2,\"c\":3}]}");

            // Line endings are turned into line feeds before comparing, so the check holds
            // whichever ending is written.
            Assert.Equal("{\n  \"a\": [\n    {\n      \"c\": 3,\n      \"d\": 2\n    }\n  ],\n  \"b\": 1\n}", normalized.Replace("\r\n", "\n"));
        }

        [Fact]
        public void NormalizeJsonKeepsADateLikeStringAsWritten()
        {
            string normalized = JsonHelpers.NormalizeJson("{\"at\":\"2020-01-01T10:00:00+02:00\"}");

            Assert.Equal("{\n  \"at\": \"2020-01-01T10:00:00+02:00\"\n}", normalized.Replace("\r\n", "\n"));
        }

        [Fact]
        public void NormalizeJsonReturnsAnErrorTextForInvalidJson()
        {
            // Truncated JSON gives back text beginning "error: " instead of an exception.
            Assert.StartsWith("error: ", JsonHelpers.NormalizeJson("{\"a\":"));
        }
    }
}
