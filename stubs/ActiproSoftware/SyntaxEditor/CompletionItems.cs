// Stand-in for the completion items, filters and matchers of the editor controls library
// (ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt and .Implementation), written from the callers in 011
// (file-path and directive completion, item comparer, contains-text matcher).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>
    /// Supplies an item's image.
    /// </summary>
    public interface IImageSourceProvider
    {
        ImageSource GetImageSource();
    }

    /// <summary>
    /// Supplies an item's description.
    /// </summary>
    public interface IContentProvider
    {
        object GetContent();
    }

    public interface ICompletionItem
    {
        string Text { get; }

        object Tag { get; }
    }

    /// <summary>
    /// Matches typed text against completion items.
    /// </summary>
    public interface ICompletionItemMatcher
    {
        string Key { get; }

        bool IsMatch(ICompletionItem item, string typedText);
    }

    /// <summary>
    /// Which items a filter affects when active.
    /// </summary>
    public enum CompletionFilterDisplayMode
    {
        Affected,
        Always
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    /// <summary>
    /// Images common to completion lists.
    /// </summary>
    public enum CommonImage
    {
        FolderClosed,
        FolderOpened,
        Document,
        Enumeration,
        Namespace,
        ProcessInstruction,
        PropertyPublic
    }

    public class CompletionItem : ICompletionItem
    {
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider)
            : this(text, imageSourceProvider, null, null, null, null)
        {
        }

        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider)
            : this(text, imageSourceProvider, descriptionProvider, null, null, null)
        {
        }

        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText)
            : this(text, imageSourceProvider, descriptionProvider, autoCompletePreText, autoCompletePostText, null)
        {
        }

        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider, string autoCompletePreText, string autoCompletePostText, object tag)
        {
            Text = text;
            ImageSourceProvider = imageSourceProvider;
            DescriptionProvider = descriptionProvider;
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
            Tag = tag;
        }

        public string Text { get; set; }

        public IImageSourceProvider ImageSourceProvider { get; set; }

        public IContentProvider DescriptionProvider { get; set; }

        /// <summary>
        /// The text inserted before the caret when the item is committed.
        /// </summary>
        public string AutoCompletePreText { get; set; }

        /// <summary>
        /// The text inserted after the caret when the item is committed.
        /// </summary>
        public string AutoCompletePostText { get; set; }

        public object Tag { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Gives a plain text as content.
    /// </summary>
    public class PlainTextContentProvider : IContentProvider
    {
        private readonly string _text;

        public PlainTextContentProvider(string text)
        {
            _text = text;
        }

        public object GetContent()
        {
            return _text;
        }
    }

    /// <summary>
    /// Gives one of the common images. The stand-in ships no image library, so it gives none.
    /// </summary>
    public class CommonImageSourceProvider : IImageSourceProvider
    {
        public CommonImageSourceProvider(CommonImage image)
        {
            Image = image;
        }

        public CommonImage Image { get; private set; }

        public ImageSource GetImageSource()
        {
            return null;
        }
    }

    /// <summary>
    /// A toggle in the completion list that shows or hides the items its predicate picks.
    /// </summary>
    public class CompletionFilter
    {
        public CompletionFilter(string label, Func<CompletionSession, ICompletionItem, bool> predicate)
        {
            Label = label;
            Predicate = predicate;
            IsActive = true;
        }

        public string Label { get; private set; }

        public Func<CompletionSession, ICompletionItem, bool> Predicate { get; private set; }

        public CompletionFilterDisplayMode DisplayMode { get; set; }

        public string GroupName { get; set; }

        public object ToolTip { get; set; }

        public bool IsActive { get; set; }

        public object Content { get; set; }
    }

    /// <summary>
    /// A matcher whose test is a regular expression built from the typed text.
    /// </summary>
    public abstract class RegexCompletionItemMatcherBase : ICompletionItemMatcher
    {
        public abstract string Key { get; }

        protected abstract Regex GetRegex(string text);

        public bool IsMatch(ICompletionItem item, string typedText)
        {
            return item != null && item.Text != null && GetRegex(typedText ?? string.Empty).IsMatch(item.Text);
        }
    }

    public partial class CompletionSession
    {
        private readonly List<CompletionFilter> _filters = new List<CompletionFilter>();
        private readonly List<CompletionItem> _items = new List<CompletionItem>();

        public IList<CompletionFilter> Filters
        {
            get { return _filters; }
        }

        public IList<CompletionItem> Items
        {
            get { return _items; }
        }
    }
}
