// Stand-in for the parsing framework of the editor controls library (ActiproSoftware.Text.Parsing, .Implementation and
// .LLParser), written from the callers in 011 (the BimlScript parser, parse data and parse-error tagger): a parser turns
// a request (a snapshot of a document in a language) into parse data: a syntax tree and errors.
using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Implementation;

namespace ActiproSoftware.Text
{
    /// <summary>
    /// A range of positions; the end is exclusive.
    /// </summary>
    public struct TextPositionRange
    {
        public TextPositionRange(TextPosition startPosition, TextPosition endPosition)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public TextPosition StartPosition { get; private set; }

        public TextPosition EndPosition { get; private set; }
    }

    /// <summary>
    /// Text handed to a parser or token reader.
    /// </summary>
    public interface ITextBufferReader
    {
        string Text { get; }
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class StringTextBufferReader : ITextBufferReader
    {
        public StringTextBufferReader(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; private set; }
    }
}

namespace ActiproSoftware.Text.Utility
{
    /// <summary>
    /// An object known by a key.
    /// </summary>
    public interface IKeyedObject
    {
        string Key { get; }
    }
}

namespace ActiproSoftware.Text.Parsing
{
    /// <summary>
    /// What to parse: the text of a snapshot of a document in a language.
    /// </summary>
    public interface IParseRequest
    {
        string Key { get; }

        ITextBufferReader TextBufferReader { get; }

        IParser Parser { get; }

        ICodeDocument Document { get; }

        SyntaxLanguage Language { get; }

        ITextSnapshot Snapshot { get; }
    }

    /// <summary>
    /// Turns a request into parse data.
    /// </summary>
    public interface IParser
    {
        IParseData Parse(IParseRequest request);
    }

    /// <summary>
    /// An error found by a parser.
    /// </summary>
    public interface IParseError
    {
        TextPositionRange PositionRange { get; }

        string Description { get; }

        IClassificationType ClassificationType { get; }
    }

    /// <summary>
    /// Parse data that carries errors found in a snapshot.
    /// </summary>
    public interface IParseErrorProvider
    {
        ITextSnapshot Snapshot { get; }

        IEnumerable<IParseError> Errors { get; }
    }

    /// <summary>
    /// A node of a syntax tree: an id saying its kind, its offsets and its children.
    /// </summary>
    public interface IAstNode
    {
        int Id { get; }

        int? StartOffset { get; }

        int? EndOffset { get; }

        IEnumerable<IAstNode> Children { get; }
    }

    public class ParseDataPropertyChangedEventArgs : EventArgs
    {
        public ParseDataPropertyChangedEventArgs(IParseData oldValue, IParseData newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IParseData OldValue { get; private set; }

        public IParseData NewValue { get; private set; }
    }
}

namespace ActiproSoftware.Text.Parsing.Implementation
{
    public class ParseRequest : IParseRequest
    {
        public ParseRequest(string key, ITextBufferReader textBufferReader, IParser parser, ICodeDocument document)
        {
            Key = key;
            TextBufferReader = textBufferReader;
            Parser = parser;
            Document = document;
            Snapshot = document == null ? null : document.CurrentSnapshot;
        }

        public string Key { get; private set; }

        public ITextBufferReader TextBufferReader { get; private set; }

        public IParser Parser { get; private set; }

        public ICodeDocument Document { get; private set; }

        public SyntaxLanguage Language
        {
            get { return Document == null ? null : Document.Language; }
        }

        public ITextSnapshot Snapshot { get; set; }
    }

    public class ParseError : IParseError
    {
        public ParseError(TextPositionRange positionRange, string description)
        {
            PositionRange = positionRange;
            Description = description;
        }

        public TextPositionRange PositionRange { get; private set; }

        public string Description { get; private set; }

        public IClassificationType ClassificationType { get; set; }
    }
}

namespace ActiproSoftware.Text.Parsing.LLParser
{
    /// <summary>
    /// Parse data of a grammar-based parser: a syntax tree and errors.
    /// </summary>
    public interface ILLParseData : IParseData
    {
        IAstNode Ast { get; }

        IEnumerable<IParseError> Errors { get; }
    }
}
