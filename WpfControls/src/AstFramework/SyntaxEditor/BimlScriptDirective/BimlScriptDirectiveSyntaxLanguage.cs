using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective
{
    /// <summary>
    /// The language of BimlScript directives (&lt;#@ ... #&gt;) and comments: its lexer is the directive lexer over the
    /// directive classification types.
    /// </summary>
    public class BimlScriptDirectiveSyntaxLanguage : SyntaxLanguage
    {
        public BimlScriptDirectiveSyntaxLanguage()
            : base("BimlScriptDirective")
        {
            RegisterService<ILexer>(new BimlScriptDirectiveLexer(new BimlScriptDirectiveClassificationTypeProvider()));
        }
    }
}
