// Stand-in for the editor-side language services of the editor controls library
// (ActiproSoftware.Windows.Controls.SyntaxEditor, .Outlining, .Adornments), written from the callers in 011 (the
// BimlScript language, indent provider, outliner, matching-tag behaviour and file-path adornments): document change
// sinks, service registration, outlining sources holding ranges, and adornment layers. The stand-in editor draws no
// outlining, highlights or adornments: view taggers and adornment managers are registered but not made.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Analysis;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    /// <summary>
    /// A document edited by a SyntaxEditor.
    /// </summary>
    public interface IEditorDocument : ICodeDocument
    {
    }

    /// <summary>
    /// Arguments of SyntaxEditor.DocumentTextChanging; setting Cancel stops the change.
    /// </summary>
    public class EditorSnapshotChangingEventArgs : TextSnapshotChangingEventArgs
    {
        public EditorSnapshotChangingEventArgs(TextSnapshotChangingEventArgs e)
            : base(e.OldSnapshot, e.TextChange)
        {
        }
    }

    /// <summary>
    /// Told by the editor about changes of its document's text; the editor tells each such service of the language.
    /// </summary>
    public interface IEditorDocumentTextChangeEventSink
    {
        void NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e);

        void NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e);
    }

    /// <summary>
    /// A line as laid out in a view.
    /// </summary>
    public interface ITextViewLine
    {
        TextSnapshotRange SnapshotRange { get; }
    }

    /// <summary>
    /// The bounds of text in a view.
    /// </summary>
    public struct TextBounds
    {
        public TextBounds(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public double Left { get; private set; }

        public double Top { get; private set; }

        public double Width { get; private set; }

        public double Height { get; private set; }

        public double Bottom
        {
            get { return Top + Height; }
        }
    }

    /// <summary>
    /// Makes a tagger of type <typeparamref name="T"/> for each view of the language's documents. The stand-in views
    /// draw no tags, so none is made.
    /// </summary>
    public class TextViewTaggerProvider<T> where T : class
    {
        public TextViewTaggerProvider(Type taggerType)
        {
            TaggerType = taggerType;
        }

        public Type TaggerType { get; private set; }
    }

    /// <summary>
    /// Highlights the structure matched at the caret (brackets, tags) in a view.
    /// </summary>
    public class DelimiterHighlightTagger : TaggerBase<IClassificationTag>
    {
        private readonly IEditorView _view;

        public DelimiterHighlightTagger(IEditorView view)
            : base("DelimiterHighlight", null, view.SyntaxEditor.Document, false)
        {
            _view = view;
        }

        /// <summary>
        /// The ranges the language's structure matcher gives for the caret.
        /// </summary>
        public override IEnumerable<TagSnapshotRange<IClassificationTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            var matcher = Document.Language == null ? null : Document.Language.GetService<IStructureMatcher>();
            var resultSet = matcher == null ? null : matcher.Match(new TextSnapshotOffset(Document.CurrentSnapshot, _view.SyntaxEditor.Caret.Offset), null);
            var classificationType = Highlighting.Implementation.AmbientHighlightingStyleRegistry.Instance["DelimiterMatching"];
            return resultSet == null ? Enumerable.Empty<TagSnapshotRange<IClassificationTag>>() : resultSet.Results.Select(result => new TagSnapshotRange<IClassificationTag>(result.SnapshotRange, new ClassificationTag(classificationType))).ToList();
        }
    }

    /// <summary>
    /// Registers the editor services of a language under their service types.
    /// </summary>
    public static class SyntaxLanguageExtensions
    {
        public static void RegisterOutliner(this SyntaxLanguage language, IOutliner outliner)
        {
            language.RegisterService(outliner);
        }

        public static void RegisterStructureMatcher(this SyntaxLanguage language, IStructureMatcher structureMatcher)
        {
            language.RegisterService(structureMatcher);
        }

        public static void RegisterIndentProvider(this SyntaxLanguage language, IIndentProvider indentProvider)
        {
            language.RegisterService(indentProvider);
        }

        public static void RegisterTextFormatter(this SyntaxLanguage language, ITextFormatter textFormatter)
        {
            language.RegisterService(textFormatter);
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    /// <summary>
    /// What makes an outliner rebuild its outlining.
    /// </summary>
    public enum AutomaticOutliningUpdateTrigger
    {
        TextChanged,
        ParseDataChanged
    }

    /// <summary>
    /// The outlining nodes of a snapshot.
    /// </summary>
    public interface IOutliningSource
    {
        ITextSnapshot Snapshot { get; }

        IEnumerable<IOutliningNode> Nodes { get; }
    }

    /// <summary>
    /// Gives the outlining source of a snapshot of a language's document.
    /// </summary>
    public interface IOutliner
    {
        AutomaticOutliningUpdateTrigger UpdateTrigger { get; }

        IOutliningSource GetOutliningSource(ITextSnapshot snapshot);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation
{
    /// <summary>
    /// An outlining source that holds the nodes added to it as ranges, in offset order.
    /// </summary>
    public class RangeOutliningSourceBase : IOutliningSource
    {
        private readonly List<IOutliningNode> _nodes = new List<IOutliningNode>();

        public RangeOutliningSourceBase(ITextSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public ITextSnapshot Snapshot { get; private set; }

        public IEnumerable<IOutliningNode> Nodes
        {
            get { return _nodes.OrderBy(node => node.SnapshotRange.StartOffset).ThenByDescending(node => node.SnapshotRange.EndOffset).ToList(); }
        }

        public IOutliningNode AddNode(TextRange textRange, IOutliningNodeDefinition definition)
        {
            var node = new OutliningNode(definition, new TextSnapshotRange(Snapshot, textRange));
            _nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Carries every node range to another snapshot of the document.
        /// </summary>
        public void TranslateTo(ITextSnapshot snapshot)
        {
            if (snapshot == null || snapshot == Snapshot)
            {
                return;
            }

            for (int i = 0; i < _nodes.Count; i++)
            {
                _nodes[i] = new OutliningNode(_nodes[i].Definition, _nodes[i].SnapshotRange.ToVersionRange(TextRangeTrackingModes.Default).Translate(snapshot));
            }

            Snapshot = snapshot;
        }

        private sealed class OutliningNode : IOutliningNode
        {
            public OutliningNode(IOutliningNodeDefinition definition, TextSnapshotRange snapshotRange)
            {
                Definition = definition;
                SnapshotRange = snapshotRange;
            }

            public IOutliningNodeDefinition Definition { get; private set; }

            public TextSnapshotRange SnapshotRange { get; private set; }
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments
{
    /// <summary>
    /// A layer of a view that shows elements over the text.
    /// </summary>
    public interface IAdornmentLayer
    {
        void AddAdornment(UIElement element, Point location, ITextViewLine viewLine, TextSnapshotRange snapshotRange, TextRangeTrackingModes trackingModes, object tag);

        void RemoveAllAdornments();
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments;

    /// <summary>
    /// The name and place (among other layers) of an adornment layer.
    /// </summary>
    public class AdornmentLayerDefinition
    {
        public AdornmentLayerDefinition(string key, params Ordering[] orderings)
        {
            Key = key;
            Orderings = orderings;
        }

        public string Key { get; private set; }

        public IEnumerable<Ordering> Orderings { get; private set; }
    }

    public static class AdornmentLayerDefinitions
    {
        public static readonly AdornmentLayerDefinition Caret = new AdornmentLayerDefinition("Caret");
    }

    /// <summary>
    /// Makes an adornment manager of type <typeparamref name="T"/> for each view. The stand-in views show no
    /// adornments, so none is made.
    /// </summary>
    public class AdornmentManagerProvider<T> where T : class
    {
        public AdornmentManagerProvider(Type managerType)
        {
            ManagerType = managerType;
        }

        public Type ManagerType { get; private set; }
    }

    /// <summary>
    /// Adorns the text of the tags of type <typeparamref name="TTag"/> in a view: a layer where the derived class adds
    /// its decorations. The stand-in layer keeps the elements without drawing them.
    /// </summary>
    public abstract class DecorationAdornmentManagerBase<TView, TTag> where TView : class where TTag : ITag
    {
        protected DecorationAdornmentManagerBase(TView view, AdornmentLayerDefinition layerDefinition)
        {
            View = view;
            AdornmentLayer = new ElementAdornmentLayer(layerDefinition);
        }

        public TView View { get; private set; }

        protected IAdornmentLayer AdornmentLayer { get; private set; }

        protected abstract void AddAdornment(ITextViewLine viewLine, TagSnapshotRange<TTag> tagRange, TextBounds bounds);

        protected virtual void OnClosed()
        {
        }

        public void Close()
        {
            OnClosed();
        }

        private sealed class ElementAdornmentLayer : IAdornmentLayer
        {
            private readonly List<UIElement> _elements = new List<UIElement>();

            public ElementAdornmentLayer(AdornmentLayerDefinition definition)
            {
                Definition = definition;
            }

            public AdornmentLayerDefinition Definition { get; private set; }

            public void AddAdornment(UIElement element, Point location, ITextViewLine viewLine, TextSnapshotRange snapshotRange, TextRangeTrackingModes trackingModes, object tag)
            {
                _elements.Add(element);
            }

            public void RemoveAllAdornments()
            {
                _elements.Clear();
            }
        }
    }
}
