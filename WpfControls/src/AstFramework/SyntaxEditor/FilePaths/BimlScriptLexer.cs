namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths
{
    /// <summary>
    /// Ids of the BimlScript code tokens that the file-path tagger reads around a CallBimlScript("path") call: string
    /// and tick (back-quoted) literals, trivia (whitespace), the opening parenthesis and the macro name. All but the
    /// tick are the C# lexer's ids of code blocks (whitespace, "(", identifier, string); no lexer reads tick literals,
    /// so their id is taken apart from the XML (12000..), C# (10000..) and directive (990000..) lexers.
    /// </summary>
    internal static class BimlScriptLexer
    {
        public const int Trivia = 10000;
        public const int LParen = 10004;
        public const int BimlScriptMacroName = 10008;
        public const int String = 10012;
        public const int Tick = 13101;
    }
}
