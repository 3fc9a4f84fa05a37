// Stand-in for the classification types and highlighting styles of the editor controls library
// (ActiproSoftware.Text, ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting), written from the callers in 011:
// the directive classification type provider and the BimlScript language register named classification types with a
// style in a shared registry and read them back by key.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;

namespace ActiproSoftware.Text
{
    /// <summary>
    /// A named kind of text (keyword, string, comment...) that a style can be given to.
    /// </summary>
    public interface IClassificationType
    {
        string Key { get; }

        string Description { get; }
    }

    /// <summary>
    /// Whether a lexical pattern matches case-sensitively.
    /// </summary>
    public enum CaseSensitivity
    {
        Sensitive,
        Insensitive,
        AutoCorrect
    }
}

namespace ActiproSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key)
            : this(key, key)
        {
        }

        public ClassificationType(string key, string description)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            Key = key;
            Description = description;
        }

        public string Key { get; private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            return Key;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting
{
    using ActiproSoftware.Text;

    public enum HighlightingStyleLineStyle
    {
        Default,
        Solid,
        Dot,
        Dash,
        Wave
    }

    /// <summary>
    /// How text of a classification type is drawn.
    /// </summary>
    public interface IHighlightingStyle
    {
        Brush Foreground { get; set; }

        Brush Background { get; set; }
    }

    /// <summary>
    /// Classification types and the styles registered for them.
    /// </summary>
    public interface IHighlightingStyleRegistry
    {
        IEnumerable<IClassificationType> ClassificationTypes { get; }

        IClassificationType this[string key] { get; }

        IHighlightingStyle this[IClassificationType classificationType] { get; }

        IClassificationType GetClassificationType(string key);

        void Register(IClassificationType classificationType, IHighlightingStyle style);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation
{
    using System.Linq;
    using ActiproSoftware.Text;

    public class HighlightingStyle : IHighlightingStyle
    {
        public HighlightingStyle()
        {
        }

        public HighlightingStyle(Brush foreground, Brush background)
        {
            Foreground = foreground;
            Background = background;
        }

        public HighlightingStyle(Brush foreground, Brush background, bool? bold, bool? italic, HighlightingStyleLineStyle underlineStyle, bool? strikethrough)
            : this(foreground, background)
        {
            Bold = bold;
            Italic = italic;
            UnderlineStyle = underlineStyle;
            Strikethrough = strikethrough;
        }

        public Brush Foreground { get; set; }

        public Brush Background { get; set; }

        public bool? Bold { get; set; }

        public bool? Italic { get; set; }

        public HighlightingStyleLineStyle UnderlineStyle { get; set; }

        public bool? Strikethrough { get; set; }
    }

    /// <summary>
    /// A registry of classification types and styles, kept in registration order.
    /// </summary>
    public class HighlightingStyleRegistry : IHighlightingStyleRegistry
    {
        private readonly object _syncRoot = new object();
        private readonly List<IClassificationType> _classificationTypes = new List<IClassificationType>();
        private readonly Dictionary<IClassificationType, IHighlightingStyle> _styles = new Dictionary<IClassificationType, IHighlightingStyle>();

        public IEnumerable<IClassificationType> ClassificationTypes
        {
            get
            {
                lock (_syncRoot)
                {
                    return _classificationTypes.ToList();
                }
            }
        }

        public IClassificationType this[string key]
        {
            get { return GetClassificationType(key); }
        }

        public IHighlightingStyle this[IClassificationType classificationType]
        {
            get
            {
                lock (_syncRoot)
                {
                    IHighlightingStyle style;
                    return classificationType != null && _styles.TryGetValue(classificationType, out style) ? style : null;
                }
            }
        }

        public IClassificationType GetClassificationType(string key)
        {
            lock (_syncRoot)
            {
                return _classificationTypes.FirstOrDefault(type => type.Key == key);
            }
        }

        /// <summary>
        /// Registers a classification type with its style; a type already registered under the same key gets the new
        /// style.
        /// </summary>
        public void Register(IClassificationType classificationType, IHighlightingStyle style)
        {
            if (classificationType == null)
            {
                throw new ArgumentNullException("classificationType");
            }

            lock (_syncRoot)
            {
                IClassificationType existing = _classificationTypes.FirstOrDefault(type => type.Key == classificationType.Key);
                if (existing != null)
                {
                    _classificationTypes.Remove(existing);
                    _styles.Remove(existing);
                }

                _classificationTypes.Add(classificationType);
                _styles[classificationType] = style;
            }
        }
    }

    /// <summary>
    /// The registry shared by every editor of the application.
    /// </summary>
    public static class AmbientHighlightingStyleRegistry
    {
        private static readonly HighlightingStyleRegistry InstanceValue = new HighlightingStyleRegistry();

        public static IHighlightingStyleRegistry Instance
        {
            get { return InstanceValue; }
        }
    }
}
