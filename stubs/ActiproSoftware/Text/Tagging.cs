// Stand-in for the tagging framework of the editor controls library (ActiproSoftware.Text.Tagging and
// .Implementation), written from the callers in 011 (selection highlight, file-path, code-block and parse-error
// taggers): a tagger attached to a document yields tags over ranges of a snapshot; an aggregator collects the tags of
// one type from the document's taggers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Tagging
{
    /// <summary>
    /// Data attached to a range of text.
    /// </summary>
    public interface ITag
    {
    }

    public interface IClassificationTag : ITag
    {
        IClassificationType ClassificationType { get; }
    }

    public interface ITokenTag : ITag
    {
        IToken Token { get; }
    }

    /// <summary>
    /// A tag and the snapshot range it covers.
    /// </summary>
    public class TagSnapshotRange<T> where T : ITag
    {
        public TagSnapshotRange(TextSnapshotRange snapshotRange, T tag)
        {
            SnapshotRange = snapshotRange;
            Tag = tag;
        }

        public TextSnapshotRange SnapshotRange { get; private set; }

        public T Tag { get; private set; }
    }

    /// <summary>
    /// Ranges of one snapshot in offset order, merged where they overlap.
    /// </summary>
    public class NormalizedTextSnapshotRangeCollection : ReadOnlyCollection<TextSnapshotRange>
    {
        public NormalizedTextSnapshotRangeCollection(IEnumerable<TextSnapshotRange> snapshotRanges)
            : base(Normalize(snapshotRanges))
        {
        }

        private static IList<TextSnapshotRange> Normalize(IEnumerable<TextSnapshotRange> snapshotRanges)
        {
            var result = new List<TextSnapshotRange>();
            foreach (TextSnapshotRange range in snapshotRanges.OrderBy(item => item.StartOffset))
            {
                if (result.Count > 0 && result[result.Count - 1].EndOffset >= range.StartOffset)
                {
                    TextSnapshotRange last = result[result.Count - 1];
                    result[result.Count - 1] = new TextSnapshotRange(last.Snapshot, last.StartOffset, Math.Max(last.EndOffset, range.EndOffset));
                }
                else
                {
                    result.Add(range);
                }
            }

            return result;
        }
    }

    public class TagsChangedEventArgs : EventArgs
    {
        public TagsChangedEventArgs(TextSnapshotRange snapshotRange)
        {
            SnapshotRange = snapshotRange;
        }

        public TextSnapshotRange SnapshotRange { get; private set; }
    }

    /// <summary>
    /// Yields tags of type <typeparamref name="T"/>.
    /// </summary>
    public interface ITagger<T> where T : ITag
    {
        event EventHandler<TagsChangedEventArgs> TagsChanged;

        IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);
    }

    /// <summary>
    /// Collects the tags of type <typeparamref name="T"/> over snapshot ranges.
    /// </summary>
    public interface ITagAggregator<T> where T : ITag
    {
        IEnumerable<TagSnapshotRange<T>> GetTags(TextSnapshotRange snapshotRange);

        IEnumerable<TagSnapshotRange<T>> GetTags(IEnumerable<TextSnapshotRange> snapshotRanges);
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    using ActiproSoftware.Text.Implementation;

    public class ClassificationTag : IClassificationTag
    {
        public ClassificationTag(IClassificationType classificationType)
        {
            ClassificationType = classificationType;
        }

        public IClassificationType ClassificationType { get; private set; }
    }

    /// <summary>
    /// Base of a tagger of a document. A tagger attaches itself to its document until it is closed, so the
    /// document's aggregators see its tags.
    /// </summary>
    public abstract class TaggerBase<T> : ITagger<T>, IClosableTagger where T : ITag
    {
        protected TaggerBase(string key, IEnumerable<Ordering> orderings, ICodeDocument document)
            : this(key, orderings, document, false)
        {
        }

        protected TaggerBase(string key, IEnumerable<Ordering> orderings, ICodeDocument document, bool isForLanguage)
        {
            Key = key;
            Orderings = orderings;
            Document = document;
            IsForLanguage = isForLanguage;
            TaggerRegistry.Attach(document, this);
        }

        public event EventHandler<TagsChangedEventArgs> TagsChanged;

        public string Key { get; private set; }

        public IEnumerable<Ordering> Orderings { get; private set; }

        public ICodeDocument Document { get; private set; }

        public bool IsForLanguage { get; private set; }

        public abstract IEnumerable<TagSnapshotRange<T>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter);

        /// <summary>
        /// Detaches the tagger from its document.
        /// </summary>
        public void Close()
        {
            TaggerRegistry.Detach(Document, this);
            OnClosed();
        }

        protected virtual void OnClosed()
        {
        }

        protected void OnTagsChanged(TagsChangedEventArgs e)
        {
            TagsChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A tagger that can be detached from its document.
    /// </summary>
    internal interface IClosableTagger
    {
        void Close();
    }

    /// <summary>
    /// The taggers attached to each document.
    /// </summary>
    public static class TaggerRegistry
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ICodeDocument, List<object>> Taggers = new System.Runtime.CompilerServices.ConditionalWeakTable<ICodeDocument, List<object>>();

        internal static void Attach(ICodeDocument document, object tagger)
        {
            if (document == null)
            {
                return;
            }

            List<object> taggers = Taggers.GetOrCreateValue(document);
            lock (taggers)
            {
                taggers.Add(tagger);
            }
        }

        internal static void Detach(ICodeDocument document, object tagger)
        {
            List<object> taggers;
            if (document != null && Taggers.TryGetValue(document, out taggers))
            {
                lock (taggers)
                {
                    taggers.Remove(tagger);
                }
            }
        }

        /// <summary>
        /// Returns an aggregator of the tags of type <typeparamref name="T"/> of the document's taggers.
        /// </summary>
        public static ITagAggregator<T> CreateTagAggregator<T>(this ICodeDocument document) where T : ITag
        {
            return new TagAggregator<T>(document);
        }

        private sealed class TagAggregator<T> : ITagAggregator<T> where T : ITag
        {
            private readonly ICodeDocument _document;

            public TagAggregator(ICodeDocument document)
            {
                _document = document;
            }

            public IEnumerable<TagSnapshotRange<T>> GetTags(TextSnapshotRange snapshotRange)
            {
                return GetTags(new[] { snapshotRange });
            }

            public IEnumerable<TagSnapshotRange<T>> GetTags(IEnumerable<TextSnapshotRange> snapshotRanges)
            {
                List<object> taggers;
                if (_document == null || !Taggers.TryGetValue(_document, out taggers))
                {
                    return Enumerable.Empty<TagSnapshotRange<T>>();
                }

                List<ITagger<T>> matching;
                lock (taggers)
                {
                    matching = taggers.OfType<ITagger<T>>().ToList();
                }

                var ranges = new NormalizedTextSnapshotRangeCollection(snapshotRanges);
                return matching.SelectMany(tagger => tagger.GetTags(ranges, null)).ToList();
            }
        }
    }
}
