namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public partial class BimlScriptSyntaxLanguage
    {
        /// <summary>
        /// Ids of the BimlScript tokens that the completion provider looks for around the caret: the end delimiters of
        /// C# code blocks, expressions and directives, and the name and trigger text of a directive completion. The
        /// ids are taken apart from those of the XML (12000..), C# (10000..) and directive (990000..) lexers.
        /// </summary>
        public enum BimlScriptTokenId
        {
            EmbeddedCsEnd = 13000,
            CSharpBlockEnd,
            CSharpExpressionEnd,
            CSharpDirectiveBlockEnd,
            CSharpDirectiveExpressionEnd,
            DirectiveIntellipromptName,
            DirectiveIntellipromptTriggerText
        }
    }
}
