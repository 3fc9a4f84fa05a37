/*
 * Gives the XML parser a token reader built on BimlScriptXmlTokenReader, which receives the text
 * reader together with the lexer kept from construction.
 */
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Languages.Xml.Implementation;
using ActiproSoftware.Text;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public class BimlScriptXmlParser : XmlParser
    {
        private readonly IMergableLexer _mergableLexer;

        public BimlScriptXmlParser(ILexer lexer)
        {
            // The "as" cast leaves this field null when the supplied lexer does not implement
            // IMergableLexer.
            _mergableLexer = lexer as IMergableLexer;
        }

        public override ITokenReader CreateTokenReader(ITextBufferReader reader)
        {
            return new BimlScriptXmlTokenReader(reader, _mergableLexer);
        }
    }
}
