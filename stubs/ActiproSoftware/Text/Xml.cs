// Stand-in for the XML language of the editor controls library (ActiproSoftware.Text.Languages.Xml, .Implementation,
// .Ast and .Ast.Implementation), written from the callers in 011 (the BimlScript language, XML token reader and parser,
// outliner, completion and quick info): an XML lexer defined as lexical states, a token reader and parser that build
// elements and comments from its tokens, and the XML context (element, attribute, ancestors) at an offset.
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Languages.Xml.Ast.Implementation;
using Attribute = ActiproSoftware.Text.Languages.Xml.Ast.Implementation.Attribute;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;

namespace ActiproSoftware.Text.Languages.Xml
{
    /// <summary>
    /// Where in the XML the caret is.
    /// </summary>
    public enum XmlContextType
    {
        None,
        ElementName,
        ElementAttributeName,
        AttributeValue,
        Text,
        CData
    }

    /// <summary>
    /// The XML context of an offset: its element, attribute and the ancestors of the element.
    /// </summary>
    public interface IXmlContext
    {
        XmlContextType Type { get; }

        TextSnapshotOffset SnapshotOffset { get; }

        /// <summary>
        /// The range of the name or value the offset is in, if any.
        /// </summary>
        TextSnapshotRange? InitializationSnapshotRange { get; }

        Element TargetElement { get; }

        Ast.Implementation.Attribute TargetAttribute { get; }

        /// <summary>
        /// The ancestors of the target element, outermost first.
        /// </summary>
        IList<Element> ElementHierarchy { get; }
    }
}

namespace ActiproSoftware.Text.Languages.Xml.Ast
{
    /// <summary>
    /// Ids of the XML syntax tree nodes.
    /// </summary>
    public static class XmlAstNodeId
    {
        public const int Document = 15000;
        public const int Attribute = 15001;
        public const int Comment = 15002;
        public const int ElementContent = 15003;
        public const int Element = 15004;
        public const int EndTag = 15005;
    }
}

namespace ActiproSoftware.Text.Languages.Xml.Ast.Implementation
{
    using ActiproSoftware.Text.Languages.Xml.Ast;

    public abstract class XmlAstNodeBase : IAstNode
    {
        public abstract int Id { get; }

        public int? StartOffset { get; set; }

        public int? EndOffset { get; set; }

        public virtual IEnumerable<IAstNode> Children
        {
            get { return Enumerable.Empty<IAstNode>(); }
        }
    }

    /// <summary>
    /// The root of an XML syntax tree; its children are the top-level elements and comments.
    /// </summary>
    public class XmlDocument : XmlAstNodeBase
    {
        public XmlDocument()
        {
            Nodes = new List<IAstNode>();
        }

        public override int Id
        {
            get { return XmlAstNodeId.Document; }
        }

        public IList<IAstNode> Nodes { get; private set; }

        public override IEnumerable<IAstNode> Children
        {
            get { return Nodes; }
        }
    }

    public class Comment : XmlAstNodeBase
    {
        public override int Id
        {
            get { return XmlAstNodeId.Comment; }
        }
    }

    public class EndTag : XmlAstNodeBase
    {
        public override int Id
        {
            get { return XmlAstNodeId.EndTag; }
        }
    }

    /// <summary>
    /// The child elements and comments of an element.
    /// </summary>
    public class ElementContent : XmlAstNodeBase
    {
        public ElementContent()
        {
            Nodes = new List<IAstNode>();
        }

        public override int Id
        {
            get { return XmlAstNodeId.ElementContent; }
        }

        public IList<IAstNode> Nodes { get; private set; }

        public bool HasNodes
        {
            get { return Nodes.Count > 0; }
        }

        public override IEnumerable<IAstNode> Children
        {
            get { return Nodes; }
        }
    }

    public class Attribute : XmlAstNodeBase
    {
        public override int Id
        {
            get { return XmlAstNodeId.Attribute; }
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public Element Element { get; set; }

        /// <summary>
        /// Gets or sets the range of the value between the quotes.
        /// </summary>
        public TextRange? ValueTextRange { get; set; }
    }

    public class Element : XmlAstNodeBase
    {
        public Element()
        {
            Attributes = new Dictionary<System.Xml.XmlQualifiedName, Attribute>();
        }

        public override int Id
        {
            get { return XmlAstNodeId.Element; }
        }

        public string Name { get; set; }

        public TextRange? NameTextRange { get; set; }

        /// <summary>
        /// Gets the attributes by name.
        /// </summary>
        public IDictionary<System.Xml.XmlQualifiedName, Attribute> Attributes { get; private set; }

        /// <summary>
        /// Gets or sets the children; null for an empty (self-closed) element.
        /// </summary>
        public ElementContent Content { get; set; }

        public EndTag EndTag { get; set; }

        /// <summary>
        /// Gets or sets the offset after the start tag's closing "&gt;" or "/&gt;", null while it is open.
        /// </summary>
        public int? StartTagEndOffset { get; set; }

        public override IEnumerable<IAstNode> Children
        {
            get
            {
                var children = new List<IAstNode>(Attributes.Values);
                if (Content != null)
                {
                    children.Add(Content);
                }

                if (EndTag != null)
                {
                    children.Add(EndTag);
                }

                return children;
            }
        }
    }
}

namespace ActiproSoftware.Text.Languages.Xml.Implementation
{
    using ActiproSoftware.Text.Lexing.Implementation;
    using ActiproSoftware.Text.Parsing.Implementation;
    using ActiproSoftware.Text.Parsing.LLParser;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

    /// <summary>
    /// The token ids of the XML lexer.
    /// </summary>
    public class XmlTokenId
    {
        public const int Text = 12000;
        public const int NameStartChar = 12001;
        public const int NameChar = 12002;
        public const int Whitespace = 12003;
        public const int EqualSign = 12006;
        public const int StartTagStartDelimiter = 12007;
        public const int StartTagEndDelimiter = 12008;
        public const int StartTagName = 12009;
        public const int StartTagAttributeName = 12010;
        public const int AttributeValueText = 12012;
        public const int AttributeValueStartDelimiter = 12013;
        public const int AttributeValueEndDelimiter = 12014;
        public const int EndTagName = 12015;
        public const int EndTagStartDelimiter = 12016;
        public const int EndTagEndDelimiter = 12017;
        public const int ProcessingInstructionText = 12018;
        public const int ProcessingInstructionStartDelimiter = 12019;
        public const int ProcessingInstructionEndDelimiter = 12020;
        public const int CommentStartDelimiter = 12021;
        public const int CommentEndDelimiter = 12022;
        public const int CommentText = 12023;
        public const int CDataStartDelimiter = 12024;
        public const int CDataEndDelimiter = 12025;
        public const int CDataText = 12026;

        /// <summary>
        /// Returns whether the id is one of the XML lexer's token ids.
        /// </summary>
        public bool ContainsId(int id)
        {
            return id >= Text && id <= CDataText;
        }
    }

    /// <summary>
    /// The XML classification types, shared through a highlighting style registry.
    /// </summary>
    public class XmlClassificationTypeProvider
    {
        private readonly IHighlightingStyleRegistry _registry;

        public XmlClassificationTypeProvider()
            : this(AmbientHighlightingStyleRegistry.Instance)
        {
        }

        public XmlClassificationTypeProvider(IHighlightingStyleRegistry registry)
        {
            _registry = registry;
        }

        public IClassificationType XmlAttribute
        {
            get { return Get("XmlAttribute", "XML Attribute"); }
        }

        public IClassificationType XmlAttributeValue
        {
            get { return Get("XmlAttributeValue", "XML Attribute Value"); }
        }

        public IClassificationType XmlComment
        {
            get { return Get("XmlComment", "XML Comment"); }
        }

        public IClassificationType XmlDelimiter
        {
            get { return Get("XmlDelimiter", "XML Delimiter"); }
        }

        public IClassificationType XmlName
        {
            get { return Get("XmlName", "XML Name"); }
        }

        public IClassificationType XmlProcessingInstruction
        {
            get { return Get("XmlProcessingInstruction", "XML Processing Instruction"); }
        }

        /// <summary>
        /// The type registered under the key, registered on first use without a style of its own (the editor stand-in
        /// draws no colours).
        /// </summary>
        private IClassificationType Get(string key, string description)
        {
            lock (_registry)
            {
                IClassificationType type = _registry[key];
                if (type == null)
                {
                    type = new ClassificationType(key, description);
                    _registry.Register(type, null);
                }

                return type;
            }
        }
    }

    /// <summary>
    /// The XML lexer: text and whitespace, start tags (name, attributes, quoted values), end tags, comments, CDATA and
    /// processing instructions.
    /// </summary>
    public class XmlLexer : DynamicLexer
    {
        public XmlLexer(XmlClassificationTypeProvider classificationTypeProvider)
        {
            Key = "Xml";
            DefaultLexicalState.Id = 1;
            DefaultLexicalState.DefaultTokenId = XmlTokenId.Text;
            DefaultLexicalState.DefaultTokenKey = "Text";
            DefaultLexicalState.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Regex, XmlTokenId.Whitespace, "Whitespace", null, @"{LineTerminatorWhitespace}+"));

            var comment = State(5, "Comment", classificationTypeProvider.XmlComment, XmlTokenId.CommentText, XmlTokenId.CommentStartDelimiter, "<!--", XmlTokenId.CommentEndDelimiter, "-->", classificationTypeProvider.XmlDelimiter);
            var cdata = State(6, "CData", null, XmlTokenId.CDataText, XmlTokenId.CDataStartDelimiter, "<![CDATA[", XmlTokenId.CDataEndDelimiter, "]]>", classificationTypeProvider.XmlDelimiter);
            var processingInstruction = State(7, "ProcessingInstruction", classificationTypeProvider.XmlProcessingInstruction, XmlTokenId.ProcessingInstructionText, XmlTokenId.ProcessingInstructionStartDelimiter, "<?", XmlTokenId.ProcessingInstructionEndDelimiter, "?>", classificationTypeProvider.XmlDelimiter);

            var endTag = State(4, "EndTag", null, XmlTokenId.Text, XmlTokenId.EndTagStartDelimiter, "</", XmlTokenId.EndTagEndDelimiter, ">", classificationTypeProvider.XmlDelimiter);
            endTag.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Regex, XmlTokenId.EndTagName, "EndTagName", classificationTypeProvider.XmlName, @"[^\s<>/=""']+"));
            endTag.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Regex, XmlTokenId.Whitespace, "Whitespace", null, @"{LineTerminatorWhitespace}+"));

            var startTag = State(2, "StartTag", null, XmlTokenId.Text, XmlTokenId.StartTagStartDelimiter, "<", XmlTokenId.StartTagEndDelimiter, ">", classificationTypeProvider.XmlDelimiter);
            startTag.LexicalScopes[0].EndLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern("/>"));
            var name = Group(DynamicLexicalPatternType.Regex, XmlTokenId.StartTagName, "StartTagName", classificationTypeProvider.XmlName, @"[^\s<>/=""']+");
            name.LookBehindPattern = "<";
            startTag.LexicalPatternGroups.Add(name);
            startTag.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Regex, XmlTokenId.StartTagAttributeName, "StartTagAttributeName", classificationTypeProvider.XmlAttribute, @"[^\s<>/=""']+"));
            startTag.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Explicit, XmlTokenId.EqualSign, "EqualSign", classificationTypeProvider.XmlDelimiter, "="));
            startTag.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Regex, XmlTokenId.Whitespace, "Whitespace", null, @"{LineTerminatorWhitespace}+"));
            foreach (var quote in new[] { "Double", "Single" })
            {
                string character = quote == "Double" ? "\"" : "'";
                var value = State(quote == "Double" ? 8 : 9, "StartTagAttribute" + quote + "QuoteValue", classificationTypeProvider.XmlAttributeValue, XmlTokenId.AttributeValueText, XmlTokenId.AttributeValueStartDelimiter, character, XmlTokenId.AttributeValueEndDelimiter, character, classificationTypeProvider.XmlAttributeValue);
                value.LexicalPatternGroups.Add(Group(DynamicLexicalPatternType.Regex, XmlTokenId.AttributeValueText, "AttributeValueText", classificationTypeProvider.XmlAttributeValue, "[^" + character + "]+"));
                startTag.ChildLexicalStates.Add(value);
            }

            foreach (var child in new[] { comment, cdata, processingInstruction, endTag, startTag })
            {
                DefaultLexicalState.ChildLexicalStates.Add(child);
            }
        }

        private DynamicLexicalState State(int id, string key, IClassificationType classificationType, int defaultTokenId, int startTokenId, string start, int endTokenId, string end, IClassificationType delimiterClassificationType)
        {
            var state = new DynamicLexicalState(id, key) { DefaultClassificationType = classificationType, DefaultTokenId = defaultTokenId, DefaultTokenKey = key + "Text" };
            state.LexicalScopes.Add(new DynamicLexicalScope
            {
                StartLexicalPatternGroup = Group(DynamicLexicalPatternType.Explicit, startTokenId, key + "StartDelimiter", delimiterClassificationType, start),
                EndLexicalPatternGroup = Group(DynamicLexicalPatternType.Explicit, endTokenId, key + "EndDelimiter", delimiterClassificationType, end)
            });
            LexicalStates.Add(state);
            return state;
        }

        private static DynamicLexicalPatternGroup Group(DynamicLexicalPatternType type, int tokenId, string tokenKey, IClassificationType classificationType, string pattern)
        {
            var group = new DynamicLexicalPatternGroup(type, tokenKey, classificationType) { TokenId = tokenId };
            group.Patterns.Add(new DynamicLexicalPattern(pattern));
            return group;
        }
    }

    /// <summary>
    /// Reads the tokens of a text with a lexer (the XML lexer, or a lexer merging it with others); derived readers
    /// filter or merge them in GetNextToken.
    /// </summary>
    public class XmlTokenReader : ITokenReader
    {
        private readonly IList<IToken> _tokens;
        private int _index;

        public XmlTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
        {
            // A root lexer that is not a DynamicLexer is replaced here by a new XML lexer, unlike
            // the library's reader, which reads with the root lexer it is given.
            var lexer = rootLexer as DynamicLexer ?? new XmlLexer(new XmlClassificationTypeProvider());
            _tokens = lexer.Tokenize(new TextSnapshot(null, reader.Text));
        }

        /// <summary>
        /// Gets whether the last token was read.
        /// </summary>
        public bool IsAtEnd
        {
            get { return _index >= _tokens.Count; }
        }

        public IToken ReadToken()
        {
            return IsAtEnd ? null : GetNextToken();
        }

        /// <summary>
        /// Returns the next token of the lexer, or null past the last.
        /// </summary>
        protected virtual IToken GetNextToken()
        {
            return _index < _tokens.Count ? _tokens[_index++] : null;
        }
    }

    /// <summary>
    /// The result of an XML parse: the document node and the errors.
    /// </summary>
    public class XmlParseData : ILLParseData, IParseErrorProvider
    {
        public IAstNode Ast { get; set; }

        public IEnumerable<IParseError> Errors { get; set; }

        public ITextSnapshot Snapshot { get; set; }
    }

    /// <summary>
    /// Builds elements, attributes and comments from the tokens of a token reader. An end tag closes the nearest open
    /// element of its name; elements it skips, and elements left open, are reported as errors.
    /// </summary>
    public class XmlParser : IParser
    {
        public virtual ITokenReader CreateTokenReader(ITextBufferReader reader)
        {
            return new XmlTokenReader(reader, null);
        }

        public IParseData Parse(IParseRequest request)
        {
            var snapshot = request.Snapshot ?? new TextSnapshot(null, request.TextBufferReader.Text);
            string text = snapshot.Text;
            var errors = new List<IParseError>();
            var document = new XmlDocument { StartOffset = 0, EndOffset = text.Length };
            var open = new List<Element>();
            Element startTag = null;
            Attribute attribute = null;
            int endTagStart = -1;
            string endTagName = null;

            ITokenReader tokenReader = CreateTokenReader(new StringTextBufferReader(text));
            IToken token;
            while ((token = tokenReader.ReadToken()) != null)
            {
                IList<IAstNode> siblings = open.Count == 0 ? document.Nodes : open[open.Count - 1].Content.Nodes;
                string tokenText = text.Substring(token.StartOffset, token.Length);
                switch (token.Id)
                {
                    case XmlTokenId.CommentStartDelimiter:
                        siblings.Add(new Comment { StartOffset = token.StartOffset });
                        break;
                    case XmlTokenId.CommentEndDelimiter:
                        var comment = siblings.LastOrDefault() as Comment;
                        if (comment != null)
                        {
                            comment.EndOffset = token.EndOffset;
                        }

                        break;
                    case XmlTokenId.StartTagStartDelimiter:
                        startTag = new Element { StartOffset = token.StartOffset, Content = new ElementContent() };
                        siblings.Add(startTag);
                        open.Add(startTag);
                        break;
                    case XmlTokenId.StartTagName:
                        if (startTag != null)
                        {
                            startTag.Name = tokenText;
                            startTag.NameTextRange = token.TextRange;
                        }

                        break;
                    case XmlTokenId.StartTagAttributeName:
                        if (startTag != null)
                        {
                            attribute = new Attribute { Name = tokenText, Element = startTag, StartOffset = token.StartOffset, EndOffset = token.EndOffset };
                            startTag.Attributes[new System.Xml.XmlQualifiedName(tokenText)] = attribute;
                        }

                        break;
                    case XmlTokenId.AttributeValueText:
                        if (attribute != null)
                        {
                            attribute.Value = tokenText;
                            attribute.ValueTextRange = token.TextRange;
                        }

                        break;
                    case XmlTokenId.AttributeValueEndDelimiter:
                        if (attribute != null)
                        {
                            attribute.EndOffset = token.EndOffset;
                            attribute.Value = attribute.Value ?? string.Empty;
                        }

                        attribute = null;
                        break;
                    case XmlTokenId.StartTagEndDelimiter:
                        if (startTag != null)
                        {
                            startTag.StartTagEndOffset = token.EndOffset;
                            if (tokenText == "/>")
                            {
                                startTag.EndOffset = token.EndOffset;
                                startTag.Content = null;
                                open.Remove(startTag);
                            }
                        }

                        startTag = null;
                        attribute = null;
                        break;
                    case XmlTokenId.EndTagStartDelimiter:
                        endTagStart = token.StartOffset;
                        endTagName = null;
                        break;
                    case XmlTokenId.EndTagName:
                        endTagName = tokenText;
                        break;
                    case XmlTokenId.EndTagEndDelimiter:
                        int index = open.FindLastIndex(element => element.Name == endTagName);
                        if (index < 0)
                        {
                            errors.Add(Error(snapshot, endTagStart, token.EndOffset, "Unexpected end tag '" + endTagName + "'."));
                            break;
                        }

                        for (int i = open.Count - 1; i > index; i--)
                        {
                            errors.Add(Error(snapshot, open[i].StartOffset.Value, open[i].StartOffset.Value + 1, "Element '" + open[i].Name + "' is not closed."));
                        }

                        Element closed = open[index];
                        closed.EndTag = new EndTag { StartOffset = endTagStart, EndOffset = token.EndOffset };
                        closed.EndOffset = token.EndOffset;
                        open.RemoveRange(index, open.Count - index);
                        break;
                }
            }

            foreach (Element element in open)
            {
                errors.Add(Error(snapshot, element.StartOffset.Value, element.StartOffset.Value + 1, "Element '" + element.Name + "' is not closed."));
            }

            return new XmlParseData { Ast = document, Errors = errors, Snapshot = snapshot };
        }

        private static IParseError Error(ITextSnapshot snapshot, int startOffset, int endOffset, string description)
        {
            return new ParseError(new TextPositionRange(snapshot.OffsetToPosition(startOffset), snapshot.OffsetToPosition(endOffset)), description);
        }
    }

    /// <summary>
    /// Finds the XML context of an offset from the XML parse data of its document.
    /// </summary>
    public class XmlContextFactory
    {
        public IXmlContext CreateContext(TextSnapshotOffset snapshotOffset)
        {
            var document = snapshotOffset.Snapshot.Document as ICodeDocument;
            var parseData = document == null ? null : document.ParseData as XmlParseData;
            var context = new XmlContext { SnapshotOffset = snapshotOffset, ElementHierarchy = new List<Element>() };
            IEnumerable<IAstNode> nodes = parseData == null || parseData.Ast == null ? Enumerable.Empty<IAstNode>() : parseData.Ast.Children;
            int offset = snapshotOffset.Offset;

            while (true)
            {
                Element element = nodes.OfType<Element>().FirstOrDefault(item => item.StartOffset < offset && (item.EndOffset == null || offset <= item.EndOffset));
                if (element == null)
                {
                    break;
                }

                if (element.StartTagEndOffset == null || offset < element.StartTagEndOffset)
                {
                    context.TargetElement = element;
                    context.Type = XmlContextType.ElementName;
                    if (element.NameTextRange != null && element.NameTextRange.Value.StartOffset <= offset && offset <= element.NameTextRange.Value.EndOffset)
                    {
                        context.InitializationSnapshotRange = new TextSnapshotRange(snapshotOffset.Snapshot, element.NameTextRange.Value);
                    }

                    foreach (Attribute attribute in element.Attributes.Values)
                    {
                        if (attribute.StartOffset <= offset && offset <= (attribute.EndOffset ?? int.MaxValue))
                        {
                            context.TargetAttribute = attribute;
                            bool inValue = attribute.ValueTextRange != null && attribute.ValueTextRange.Value.StartOffset <= offset;
                            context.Type = inValue ? XmlContextType.AttributeValue : XmlContextType.ElementAttributeName;
                            context.InitializationSnapshotRange = new TextSnapshotRange(snapshotOffset.Snapshot, inValue ? attribute.ValueTextRange.Value : new TextRange(attribute.StartOffset.Value, attribute.StartOffset.Value + attribute.Name.Length));
                        }
                    }

                    return context;
                }

                if (element.EndTag != null && offset > element.EndTag.StartOffset)
                {
                    context.TargetElement = element;
                    context.Type = XmlContextType.ElementName;
                    return context;
                }

                context.ElementHierarchy.Add(element);
                context.Type = XmlContextType.Text;
                nodes = element.Content == null ? Enumerable.Empty<IAstNode>() : element.Content.Nodes;
            }

            return context;
        }

        private sealed class XmlContext : IXmlContext
        {
            public XmlContextType Type { get; set; }

            public TextSnapshotOffset SnapshotOffset { get; set; }

            public TextSnapshotRange? InitializationSnapshotRange { get; set; }

            public Element TargetElement { get; set; }

            public Attribute TargetAttribute { get; set; }

            public IList<Element> ElementHierarchy { get; set; }
        }
    }
}
