// Stand-in for the lexer definitions of the editor controls library (ActiproSoftware.Text.Lexing and
// ActiproSoftware.Text.Lexing.Implementation), written from the callers in 011: the generated directive lexer and the
// BimlScript language build a dynamic lexer as lexical states holding scopes, pattern groups and child states, and
// hand text between lexers; the stand-in runs that definition over a snapshot's text (DynamicLexer.Tokenize).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ActiproSoftware.Text.Implementation;

namespace ActiproSoftware.Text.Lexing
{
    /// <summary>
    /// A lexer of a language.
    /// </summary>
    public interface ILexer
    {
        string Key { get; }
    }

    /// <summary>
    /// A lexical state: a mode of the lexer with its own patterns.
    /// </summary>
    public interface ILexicalState
    {
        int Id { get; }

        string Key { get; }
    }

    /// <summary>
    /// A lexer that can hand text over to another language's lexer and take it back.
    /// </summary>
    public interface IMergableLexer : ILexer
    {
        ILexicalState DefaultLexicalState { get; }
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    public enum DynamicLexicalPatternType
    {
        /// <summary>The patterns are literal text.</summary>
        Explicit,

        /// <summary>The patterns are regular expressions.</summary>
        Regex
    }

    /// <summary>
    /// One pattern of a pattern group.
    /// </summary>
    public class DynamicLexicalPattern
    {
        public DynamicLexicalPattern(string pattern)
        {
            Pattern = pattern;
        }

        public string Pattern { get; set; }
    }

    /// <summary>
    /// Patterns that produce one kind of token.
    /// </summary>
    public class DynamicLexicalPatternGroup
    {
        public DynamicLexicalPatternGroup(DynamicLexicalPatternType type, string tokenKey, IClassificationType classificationType)
        {
            Type = type;
            TokenKey = tokenKey;
            ClassificationType = classificationType;
            Patterns = new Collection<DynamicLexicalPattern>();
        }

        public DynamicLexicalPatternType Type { get; private set; }

        public string TokenKey { get; set; }

        public int TokenId { get; set; }

        public IClassificationType ClassificationType { get; set; }

        public CaseSensitivity CaseSensitivity { get; set; }

        public string LookAheadPattern { get; set; }

        public string LookBehindPattern { get; set; }

        public IList<DynamicLexicalPattern> Patterns { get; private set; }
    }

    /// <summary>
    /// Where a child lexical state starts and ends.
    /// </summary>
    public class DynamicLexicalScope
    {
        public DynamicLexicalScope()
        {
            IsAncestorEndScopeCheckEnabled = true;
        }

        public DynamicLexicalPatternGroup StartLexicalPatternGroup { get; set; }

        public DynamicLexicalPatternGroup EndLexicalPatternGroup { get; set; }

        public bool IsAncestorEndScopeCheckEnabled { get; set; }
    }

    /// <summary>
    /// Hands the text of a lexical state to another language's lexer, starting in one of its states.
    /// </summary>
    public class LexicalStateTransition
    {
        public LexicalStateTransition(SyntaxLanguage language, ILexicalState lexicalState, DynamicLexicalScope lexicalScope)
        {
            Language = language;
            LexicalState = lexicalState;
            LexicalScope = lexicalScope;
        }

        public SyntaxLanguage Language { get; private set; }

        public ILexicalState LexicalState { get; private set; }

        public DynamicLexicalScope LexicalScope { get; private set; }
    }

    public class DynamicLexicalState : ILexicalState
    {
        public DynamicLexicalState(int id, string key)
        {
            Id = id;
            Key = key;
            ChildLexicalStates = new Collection<DynamicLexicalState>();
            LexicalScopes = new Collection<DynamicLexicalScope>();
            LexicalPatternGroups = new Collection<DynamicLexicalPatternGroup>();
        }

        public int Id { get; set; }

        public string Key { get; set; }

        public IClassificationType DefaultClassificationType { get; set; }

        public int DefaultTokenId { get; set; }

        public string DefaultTokenKey { get; set; }

        public IList<DynamicLexicalState> ChildLexicalStates { get; private set; }

        public IList<DynamicLexicalScope> LexicalScopes { get; private set; }

        public IList<DynamicLexicalPatternGroup> LexicalPatternGroups { get; private set; }

        public LexicalStateTransition Transition { get; set; }

        public override string ToString()
        {
            return Key;
        }
    }

    /// <summary>
    /// The lexical states of a dynamic lexer, reachable by key.
    /// </summary>
    public class DynamicLexicalStateCollection : Collection<DynamicLexicalState>
    {
        public DynamicLexicalState this[string key]
        {
            get { return this.FirstOrDefault(state => state.Key == key); }
        }
    }

    /// <summary>
    /// A lexer defined by lexical states. It starts with a "Default" state.
    /// </summary>
    public class DynamicLexer : IMergableLexer
    {
        private int _changeBatchLevel;

        public DynamicLexer()
        {
            LexicalStates = new DynamicLexicalStateCollection();
            DefaultLexicalState = new DynamicLexicalState(0, "Default");
            LexicalStates.Add(DefaultLexicalState);
        }

        public string Key { get; set; }

        public DynamicLexicalStateCollection LexicalStates { get; private set; }

        public DynamicLexicalState DefaultLexicalState { get; private set; }

        ILexicalState IMergableLexer.DefaultLexicalState
        {
            get { return DefaultLexicalState; }
        }

        /// <summary>
        /// Gets whether a change batch is open.
        /// </summary>
        public bool IsChangeBatchActive
        {
            get { return _changeBatchLevel > 0; }
        }

        /// <summary>
        /// Groups changes to the definition until the returned object is disposed.
        /// </summary>
        public IDisposable CreateChangeBatch()
        {
            _changeBatchLevel++;
            return new ChangeBatch(this);
        }

        /// <summary>
        /// Reads the tokens of a snapshot, starting in the default state. Within a state, at each offset the lexer tries,
        /// in order: the end pattern of the scope it entered the state by; the start patterns of its child states
        /// (entering the first that matches, or handing the text up to the scope's end pattern to the transition's
        /// lexer); its own pattern groups (the longest match wins). Text no pattern matches forms the state's default
        /// token. Ancestor end patterns are not checked.
        /// </summary>
        public IList<IToken> Tokenize(ITextSnapshot snapshot)
        {
            var run = new LexerRun(snapshot);
            int offset = 0;
            Lex(run, DefaultLexicalState, null, ref offset, run.Text.Length);
            return run.Tokens;
        }

        private void Lex(LexerRun run, DynamicLexicalState state, DynamicLexicalScope enteredScope, ref int offset, int limit)
        {
            int defaultStart = -1;
            while (offset < limit)
            {
                int length;
                DynamicLexicalPatternGroup group;
                if (enteredScope != null && (length = Match(enteredScope.EndLexicalPatternGroup, run.Text, offset, limit)) > 0)
                {
                    Flush(run, state, ref defaultStart, offset);
                    offset = Emit(run, state, enteredScope.EndLexicalPatternGroup, offset, length);
                    return;
                }

                if (EnterChildState(run, state, ref defaultStart, ref offset, limit))
                {
                    continue;
                }

                if ((group = MatchGroup(state, run.Text, offset, limit, out length)) != null)
                {
                    Flush(run, state, ref defaultStart, offset);
                    offset = Emit(run, state, group, offset, length);
                    continue;
                }

                if (defaultStart < 0)
                {
                    defaultStart = offset;
                }

                offset++;
            }

            Flush(run, state, ref defaultStart, offset);
        }

        private bool EnterChildState(LexerRun run, DynamicLexicalState state, ref int defaultStart, ref int offset, int limit)
        {
            foreach (DynamicLexicalState child in state.ChildLexicalStates)
            {
                foreach (DynamicLexicalScope scope in child.LexicalScopes)
                {
                    int length = Match(scope.StartLexicalPatternGroup, run.Text, offset, limit);
                    if (length <= 0)
                    {
                        continue;
                    }

                    Flush(run, state, ref defaultStart, offset);
                    offset = Emit(run, child, scope.StartLexicalPatternGroup, offset, length);
                    if (child.Transition == null)
                    {
                        Lex(run, child, scope, ref offset, limit);
                        return true;
                    }

                    int end = offset;
                    int endLength = 0;
                    while (end < limit && (endLength = Match(scope.EndLexicalPatternGroup, run.Text, end, limit)) <= 0)
                    {
                        end++;
                    }

                    var lexer = child.Transition.Language == null ? null : child.Transition.Language.GetLexer() as DynamicLexer;
                    var transitionState = child.Transition.LexicalState as DynamicLexicalState;
                    if (lexer != null && transitionState != null)
                    {
                        lexer.Lex(run, transitionState, null, ref offset, end);
                    }

                    offset = end;
                    if (endLength > 0)
                    {
                        offset = Emit(run, child, scope.EndLexicalPatternGroup, offset, endLength);
                    }

                    return true;
                }
            }

            return false;
        }

        private static DynamicLexicalPatternGroup MatchGroup(DynamicLexicalState state, string text, int offset, int limit, out int length)
        {
            DynamicLexicalPatternGroup best = null;
            length = 0;
            foreach (DynamicLexicalPatternGroup group in state.LexicalPatternGroups)
            {
                int groupLength = Match(group, text, offset, limit);
                if (groupLength > length)
                {
                    best = group;
                    length = groupLength;
                }
            }

            return best;
        }

        /// <summary>
        /// The length of the longest pattern of the group matching at the offset (within the limit, and followed by the
        /// look-ahead and preceded by the look-behind pattern when given), or 0.
        /// </summary>
        private static int Match(DynamicLexicalPatternGroup group, string text, int offset, int limit)
        {
            if (group == null)
            {
                return 0;
            }

            if (group.LookBehindPattern != null && !GetRegex(@"\G(?<=" + group.LookBehindPattern + ")", group.CaseSensitivity).IsMatch(text, offset))
            {
                return 0;
            }

            int best = 0;
            foreach (DynamicLexicalPattern pattern in group.Patterns)
            {
                int length = 0;
                if (group.Type == DynamicLexicalPatternType.Explicit)
                {
                    if (pattern.Pattern.Length <= limit - offset && string.Compare(text, offset, pattern.Pattern, 0, pattern.Pattern.Length, group.CaseSensitivity == CaseSensitivity.Sensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        length = pattern.Pattern.Length;
                    }
                }
                else
                {
                    System.Text.RegularExpressions.Match match = GetRegex(@"\G(?:" + pattern.Pattern + ")", group.CaseSensitivity).Match(text, offset, limit - offset);
                    length = match.Success ? match.Length : 0;
                }

                if (length > best && (group.LookAheadPattern == null || GetRegex(@"\G(?:" + group.LookAheadPattern + ")", group.CaseSensitivity).IsMatch(text.Substring(0, limit), offset + length)))
                {
                    best = length;
                }
            }

            return best;
        }

        private static readonly Dictionary<string, System.Text.RegularExpressions.Regex> RegexCache = new Dictionary<string, System.Text.RegularExpressions.Regex>();

        /// <summary>
        /// A regular expression for a lexer pattern, with the macros {Whitespace}, {LineTerminator},
        /// {LineTerminatorWhitespace}, {Word}, {NonWord}, {Digit} and {Alpha} expanded.
        /// </summary>
        private static System.Text.RegularExpressions.Regex GetRegex(string pattern, CaseSensitivity caseSensitivity)
        {
            string key = caseSensitivity + pattern;
            lock (RegexCache)
            {
                System.Text.RegularExpressions.Regex regex;
                if (!RegexCache.TryGetValue(key, out regex))
                {
                    string expanded = pattern.Replace("{LineTerminatorWhitespace}", @"\s").Replace("{Whitespace}", @"[ \t]").Replace("{LineTerminator}", @"(?:\r\n|\n|\r)")
                        .Replace("{NonWord}", @"\W").Replace("{Word}", @"\w").Replace("{Digit}", @"\d").Replace("{Alpha}", "[A-Za-z]");
                    regex = new System.Text.RegularExpressions.Regex(expanded, caseSensitivity == CaseSensitivity.Sensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    RegexCache[key] = regex;
                }

                return regex;
            }
        }

        private int Emit(LexerRun run, DynamicLexicalState state, DynamicLexicalPatternGroup group, int offset, int length)
        {
            run.Add(this, group.TokenId, group.TokenKey, group.ClassificationType ?? state.DefaultClassificationType, state.Id, offset, length);
            return offset + length;
        }

        private void Flush(LexerRun run, DynamicLexicalState state, ref int defaultStart, int offset)
        {
            if (defaultStart >= 0 && offset > defaultStart)
            {
                run.Add(this, state.DefaultTokenId, state.DefaultTokenKey, state.DefaultClassificationType, state.Id, defaultStart, offset - defaultStart);
            }

            defaultStart = -1;
        }

        private sealed class LexerRun
        {
            private readonly ITextSnapshot _snapshot;

            public LexerRun(ITextSnapshot snapshot)
            {
                _snapshot = snapshot;
                Text = snapshot.Text;
                Tokens = new List<IToken>();
            }

            public string Text { get; private set; }

            public List<IToken> Tokens { get; private set; }

            public void Add(IMergableLexer lexer, int id, string key, IClassificationType classificationType, int lexicalStateId, int offset, int length)
            {
                Tokens.Add(new MergableToken(lexer, id, key, classificationType, lexicalStateId, offset, length, _snapshot.OffsetToPosition(offset), _snapshot.OffsetToPosition(offset + length)));
            }
        }

        private sealed class ChangeBatch : IDisposable
        {
            private DynamicLexer _lexer;

            public ChangeBatch(DynamicLexer lexer)
            {
                _lexer = lexer;
            }

            public void Dispose()
            {
                if (_lexer != null)
                {
                    _lexer._changeBatchLevel--;
                    _lexer = null;
                }
            }
        }
    }
}

namespace ActiproSoftware.Text.Implementation
{
    using ActiproSoftware.Text.Lexing;

    /// <summary>
    /// A language: a key and the services (lexer, parser, taggers, providers) registered on it.
    /// </summary>
    public class SyntaxLanguage
    {
        private readonly object _syncRoot = new object();
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public SyntaxLanguage(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        /// <summary>
        /// Registers <paramref name="service"/> under <typeparamref name="T"/>, replacing a service registered there.
        /// </summary>
        public void RegisterService<T>(T service) where T : class
        {
            lock (_syncRoot)
            {
                if (service == null)
                {
                    _services.Remove(typeof(T));
                }
                else
                {
                    _services[typeof(T)] = service;
                }
            }
        }

        /// <summary>
        /// Returns the service registered under <typeparamref name="T"/>, or else the first registered service that is
        /// a <typeparamref name="T"/>, or null.
        /// </summary>
        public T GetService<T>() where T : class
        {
            lock (_syncRoot)
            {
                object service;
                if (_services.TryGetValue(typeof(T), out service))
                {
                    return (T)service;
                }

                return _services.Values.OfType<T>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns every registered service that is a <typeparamref name="T"/>.
        /// </summary>
        public IEnumerable<T> GetServices<T>() where T : class
        {
            lock (_syncRoot)
            {
                return _services.Values.OfType<T>().Distinct().ToList();
            }
        }

        /// <summary>
        /// Returns the language's lexer.
        /// </summary>
        public ILexer GetLexer()
        {
            return GetService<ILexer>();
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
