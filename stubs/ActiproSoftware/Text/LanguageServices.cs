// Stand-in for the language services of the editor controls library (ActiproSoftware.Text, .Analysis, .Tagging and
// .Utility), written from the callers in 011 (the BimlScript indent provider, text formatter, structure matcher,
// token tagger and parse-error tagger): indent and format services, bracket matching over token ids, a token tagger
// that tags each token with its classification, and a tagger over a collection of tracked tags.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

namespace ActiproSoftware.Text
{
    public enum IndentMode
    {
        None,
        Block,
        Smart
    }

    /// <summary>
    /// Gives the indent of a new line.
    /// </summary>
    public interface IIndentProvider
    {
        IndentMode Mode { get; }

        int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount);
    }

    /// <summary>
    /// Reformats a range of a document.
    /// </summary>
    public interface ITextFormatter
    {
        void Format(TextSnapshotRange snapshotRange);
    }
}

namespace ActiproSoftware.Text.Utility
{
    public static class StringHelper
    {
        /// <summary>
        /// The whitespace that indents to a column: spaces only, or tabs then spaces.
        /// </summary>
        public static string GetIndentText(bool autoConvertTabsToSpaces, int tabSize, int indentAmount)
        {
            if (autoConvertTabsToSpaces || tabSize <= 0)
            {
                return new string(' ', Math.Max(0, indentAmount));
            }

            return new string('\t', indentAmount / tabSize) + new string(' ', indentAmount % tabSize);
        }
    }
}

namespace ActiproSoftware.Text.Analysis
{
    [Flags]
    public enum StructureMatchEdges
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = Start | End
    }

    public interface IStructureMatchOptions
    {
    }

    /// <summary>
    /// The ranges that belong together with the one at an offset (e.g. a bracket and its partner).
    /// </summary>
    public interface IStructureMatchResultSet
    {
        IList<Implementation.StructureMatchResult> Results { get; }
    }

    public interface IStructureMatcher
    {
        IStructureMatchResultSet Match(TextSnapshotOffset snapshotOffset, IStructureMatchOptions options);
    }
}

namespace ActiproSoftware.Text.Analysis.Implementation
{
    public class StructureMatchResult
    {
        public StructureMatchResult(TextSnapshotRange snapshotRange)
        {
            SnapshotRange = snapshotRange;
            MatchEdges = StructureMatchEdges.Both;
        }

        public TextSnapshotRange SnapshotRange { get; private set; }

        /// <summary>
        /// Gets or sets whether this is the range the match started from.
        /// </summary>
        public bool IsSource { get; set; }

        public StructureMatchEdges MatchEdges { get; set; }

        /// <summary>
        /// Gets or sets where the caret goes to jump to this range.
        /// </summary>
        public TextSnapshotOffset NavigationSnapshotOffset { get; set; }
    }

    public class StructureMatchResultCollection : Collection<StructureMatchResult>
    {
    }

    public class StructureMatchResultSet : IStructureMatchResultSet
    {
        public StructureMatchResultSet(StructureMatchResultCollection results)
        {
            Results = results;
        }

        public IList<StructureMatchResult> Results { get; private set; }
    }

    /// <summary>
    /// Matches brackets by token id: from an open bracket at (or a close bracket just before) the offset, the partner
    /// at the same nesting depth.
    /// </summary>
    public class StructureMatcher : IStructureMatcher
    {
        public int OpenCurlyBraceTokenId { get; set; }

        public int CloseCurlyBraceTokenId { get; set; }

        public int OpenParenthesisTokenId { get; set; }

        public int CloseParenthesisTokenId { get; set; }

        public int OpenSquareBraceTokenId { get; set; }

        public int CloseSquareBraceTokenId { get; set; }

        public virtual IStructureMatchResultSet Match(TextSnapshotOffset snapshotOffset, IStructureMatchOptions options)
        {
            var pairs = new[] { Tuple.Create(OpenCurlyBraceTokenId, CloseCurlyBraceTokenId), Tuple.Create(OpenParenthesisTokenId, CloseParenthesisTokenId), Tuple.Create(OpenSquareBraceTokenId, CloseSquareBraceTokenId) };
            ITextSnapshotReader reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
            IToken token = reader.Token;
            if (token != null && !pairs.Any(pair => pair.Item1 == token.Id) && reader.IsAtTokenStart)
            {
                token = reader.ReadTokenReverse();
            }

            var match = token == null ? null : pairs.FirstOrDefault(pair => pair.Item1 == token.Id || pair.Item2 == token.Id);
            if (match == null)
            {
                return null;
            }

            bool forward = match.Item1 == token.Id;
            int depth = 0;
            while (forward ? reader.GoToNextToken() : reader.GoToPreviousToken())
            {
                if (reader.Token.Id == token.Id)
                {
                    depth++;
                }
                else if (reader.Token.Id == (forward ? match.Item2 : match.Item1) && depth-- == 0)
                {
                    return new StructureMatchResultSet(new StructureMatchResultCollection
                    {
                        new StructureMatchResult(new TextSnapshotRange(reader.Snapshot, token.TextRange)) { IsSource = true, NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.StartOffset) },
                        new StructureMatchResult(new TextSnapshotRange(reader.Snapshot, reader.Token.TextRange)) { NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, reader.Token.StartOffset) }
                    });
                }
            }

            return null;
        }
    }
}

namespace ActiproSoftware.Text.Tagging
{
    /// <summary>
    /// A wavy underline with a tooltip (e.g. a parse error).
    /// </summary>
    public interface ISquiggleTag : IClassificationTag
    {
        IContentProvider ContentProvider { get; }
    }

    /// <summary>
    /// A tag over a range that follows later edits.
    /// </summary>
    public class TagVersionRange<T> where T : ITag
    {
        public TagVersionRange(ITextVersionRange versionRange, T tag)
        {
            VersionRange = versionRange;
            Tag = tag;
        }

        public ITextVersionRange VersionRange { get; private set; }

        public T Tag { get; private set; }
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    using ActiproSoftware.Text.Utility;

    public class SquiggleTag : ISquiggleTag
    {
        public SquiggleTag(IClassificationType classificationType, IContentProvider contentProvider)
        {
            ClassificationType = classificationType;
            ContentProvider = contentProvider;
        }

        public IClassificationType ClassificationType { get; private set; }

        public IContentProvider ContentProvider { get; private set; }
    }

    /// <summary>
    /// Tags a token with itself and its classification.
    /// </summary>
    public class TokenTag : ITokenTag, IClassificationTag
    {
        public TokenTag(IToken token, IClassificationType classificationType)
        {
            Token = token;
            ClassificationType = classificationType;
        }

        public IToken Token { get; private set; }

        public IClassificationType ClassificationType { get; private set; }
    }

    /// <summary>
    /// Tags the tokens of the document's snapshots; derived taggers choose each token's classification.
    /// </summary>
    public class TokenTagger : TaggerBase<ITokenTag>
    {
        public TokenTagger(ICodeDocument document)
            : base("Token", null, document, true)
        {
        }

        /// <summary>
        /// The token's own classification, when its lexer gave it one.
        /// </summary>
        public virtual IClassificationType ClassifyToken(IToken token)
        {
            var mergableToken = token as IMergableToken;
            return mergableToken == null ? null : mergableToken.ClassificationType;
        }

        public override IEnumerable<TagSnapshotRange<ITokenTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            foreach (TextSnapshotRange snapshotRange in snapshotRanges)
            {
                ITextSnapshotReader reader = snapshotRange.Snapshot.GetReader(snapshotRange.StartOffset);
                while (reader.Token != null && reader.Token.StartOffset < Math.Max(snapshotRange.EndOffset, snapshotRange.StartOffset + 1))
                {
                    yield return new TagSnapshotRange<ITokenTag>(new TextSnapshotRange(snapshotRange.Snapshot, reader.Token.TextRange), new TokenTag(reader.Token, ClassifyToken(reader.Token)));
                    reader.GoToNextToken();
                }
            }
        }
    }

    /// <summary>
    /// A tagger over a collection of tags added by the derived class.
    /// </summary>
    public class CollectionTagger<T> : TaggerBase<T> where T : ITag
    {
        private readonly List<TagVersionRange<T>> _tags = new List<TagVersionRange<T>>();
        private int _batchLevel;

        public CollectionTagger(string key, IEnumerable<Ordering> orderings, ICodeDocument document, bool isForLanguage)
            : base(key, orderings, document, isForLanguage)
        {
        }

        public void Add(TagVersionRange<T> tagRange)
        {
            lock (_tags)
            {
                _tags.Add(tagRange);
            }

            NotifyChanged();
        }

        public void Clear()
        {
            lock (_tags)
            {
                _tags.Clear();
            }

            NotifyChanged();
        }

        /// <summary>
        /// Holds back TagsChanged until the returned object is disposed.
        /// </summary>
        public IDisposable CreateBatch()
        {
            _batchLevel++;
            return new Batch(this);
        }

        /// <summary>
        /// The tags whose ranges, carried to the requested snapshot, overlap a requested range.
        /// </summary>
        public override IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            List<TagVersionRange<T>> tags;
            lock (_tags)
            {
                tags = _tags.ToList();
            }

            foreach (TextSnapshotRange snapshotRange in snapshotRanges)
            {
                foreach (TagVersionRange<T> tag in tags)
                {
                    TextSnapshotRange range = tag.VersionRange.Translate(snapshotRange.Snapshot);
                    if (range.StartOffset <= snapshotRange.EndOffset && snapshotRange.StartOffset <= range.EndOffset)
                    {
                        yield return new TagSnapshotRange<T>(range, tag.Tag);
                    }
                }
            }
        }

        private void NotifyChanged()
        {
            if (_batchLevel == 0 && Document != null)
            {
                OnTagsChanged(new TagsChangedEventArgs(new TextSnapshotRange(Document.CurrentSnapshot, Document.CurrentSnapshot.TextRange)));
            }
        }

        private sealed class Batch : IDisposable
        {
            private CollectionTagger<T> _tagger;

            public Batch(CollectionTagger<T> tagger)
            {
                _tagger = tagger;
            }

            public void Dispose()
            {
                if (_tagger != null)
                {
                    _tagger._batchLevel--;
                    _tagger.NotifyChanged();
                    _tagger = null;
                }
            }
        }
    }

    /// <summary>
    /// Makes the tagger of a document that a language's documents get.
    /// </summary>
    public interface ICodeDocumentTaggerProvider
    {
        object GetTagger(ICodeDocument document);
    }

    /// <summary>
    /// Makes a <typeparamref name="T"/> (a tagger with a constructor taking the document) for each document of the
    /// language.
    /// </summary>
    public class CodeDocumentTaggerProvider<T> : ICodeDocumentTaggerProvider where T : class
    {
        private readonly Type _taggerType;

        public CodeDocumentTaggerProvider(Type taggerType)
        {
            _taggerType = taggerType;
        }

        public object GetTagger(ICodeDocument document)
        {
            return Activator.CreateInstance(_taggerType, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, new object[] { document }, null);
        }
    }

    /// <summary>
    /// Makes the language's token tagger for each of its documents.
    /// </summary>
    public class TokenTaggerProvider<T> : CodeDocumentTaggerProvider<T> where T : TokenTagger
    {
        public TokenTaggerProvider()
            : base(typeof(T))
        {
        }
    }
}
