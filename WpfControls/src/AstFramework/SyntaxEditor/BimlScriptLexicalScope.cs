/*
 * Names the three kinds of lexical scope used by the BimlScript editor: Biml, DotNet and
 * Directive.
 */
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Outlining;
using ActiproSoftware.Text.Outlining.Implementation;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Scopes;
using ActiproSoftware.Text.Scopes.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// The members take the implicit values 0, 1 and 2 in declaration order, so reordering them
    /// changes their numeric values.
    /// </summary>
    public enum BimlScriptLexicalScope
    {
        Biml, 
        DotNet, 
        Directive,
    }
}
