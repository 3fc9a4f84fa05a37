/*
 * Token whose id is fixed by the caller, used to return a merged span of attribute-value text as a
 * single token.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public class BimlScriptXmlToken : TokenBase
    {
        private readonly int _id;

        public BimlScriptXmlToken(int id, int startOffset, int length, TextPosition startPosition, TextPosition endPosition)
            : base(startOffset, length, startPosition, endPosition)
        {
            _id = id;
        }

        public override int Id
        {
            get { return _id; }
        }
    }
}
