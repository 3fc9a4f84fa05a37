/*
 * Tests three editor services for Biml markup: the text formatter, the outliner and the structure
 * matcher. CreateDocument gives each test a code document whose language has an XML lexer
 * registered, since all three services work from its tokens. The outliner also needs parse data
 * stored on the document, so that test parses first and attaches the result to the current
 * snapshot.
 */
namespace Ixvatro.Tests.WindowsControls
{
    using System.Linq;

    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Implementation;
    using ActiproSoftware.Text.Languages.Xml.Implementation;
    using ActiproSoftware.Text.Lexing;
    using ActiproSoftware.Text.Parsing.Implementation;

    using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

    using Xunit;

    /// <summary>
    /// The BimlScript editor formats Biml markup and folds its elements, reading the markup's XML tokens.
    /// </summary>
    public class BimlScriptEditorLanguageTests
    {
        private static CodeDocument CreateDocument(string text)
        {
            var language = new SyntaxLanguage("Biml");
            language.RegisterService<ILexer>(new XmlLexer(new XmlClassificationTypeProvider()));
            // The formatter's output is compared against indentation made of spaces, four per
            // level.
            var document = new CodeDocument { Language = language, AutoConvertTabsToSpaces = true };
            document.SetText(text);
            return document;
        }

        [Fact]
        public void FormatterPutsNestedElementsOnIndentedLines()
        {
            var document = CreateDocument("<Biml><Packages><Package /></Packages></Biml>");

            new BimlScriptTextFormatter().Format(new TextSnapshotRange(document.CurrentSnapshot, document.CurrentSnapshot.TextRange));

            // Each nesting level adds four spaces, lines are split with '\n', and the self-closing
            // Package stays on one line.
            Assert.Equal("<Biml>\n    <Packages>\n        <Package />\n    </Packages>\n</Biml>", document.CurrentSnapshot.Text);
        }

        [Fact]
        public void OutlinerFoldsElementsThatHaveChildElements()
        {
            var document = CreateDocument("<Biml>\n<Packages>\n<Package />\n</Packages>\n</Biml>");
            // The outliner reads the document's ParseData, so the text is parsed here and stored
            // with the snapshot it came from before folds are requested.
            var xmlParser = new BimlScriptXmlParser(document.Language.GetLexer());
            document.ParseData = new BimlScriptParseData
            {
                Snapshot = document.CurrentSnapshot,
                BimlParseData = xmlParser.Parse(new ParseRequest("test", new StringTextBufferReader(document.CurrentSnapshot.Text), xmlParser, document))
            };

            var folds = new BimlScriptOutliner().GetOutliningSource(document.CurrentSnapshot).Nodes
                .Select(node => node.SnapshotRange.Text).ToList();

            // Only Biml and Packages have child elements, so there are two folds and the
            // self-closing Package has none. Each fold runs from the start tag's '>' to just
            // before the end tag's '>'.
            Assert.Equal(new[] { ">\n<Packages>\n<Package />\n</Packages>\n</Biml", ">\n<Package />\n</Packages" }, folds);
        }

        [Theory]
        [InlineData("<Packages>")]
        [InlineData("</Packages>")]
        public void StructureMatcherPairsStartAndEndTagFromEitherSide(string caretAt)
        {
            const string text = "<Biml><Packages><Package /></Packages></Biml>";
            var snapshot = CreateDocument(text).CurrentSnapshot;

            // The offset is the '<' of the chosen tag. The same three ranges are expected whether
            // the caret sits on the start tag or the end tag.
            var results = new BimlScriptStructureMatcher().Match(new TextSnapshotOffset(snapshot, text.IndexOf(caretAt)), null).Results
                .Select(result => result.SnapshotRange.Text).ToList();

            // The match gives the start tag's name part, its closing '>', and the whole end tag.
            Assert.Equal(new[] { "<Packages", ">", "</Packages>" }, results);
        }
    }
}
