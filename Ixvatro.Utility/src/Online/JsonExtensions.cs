namespace Ixvatro.Utility.Online
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Escape all JSON control characters from input string
        /// </summary>
        public static string JsonEscape(this string input)
        {
            // Backslashes must be doubled first. Done later, this step would also double the
            // backslashes added by the other replacements.
            return input.Replace(@"\", @"\\")
                .Replace("\b", @"\b")
                .Replace("\f", @"\f")
                .Replace("\n", @"\n")
                .Replace("\r", @"\r")
                .Replace("\t", @"\t")
                .Replace(@"""", @"\""");
        }
    }
}
