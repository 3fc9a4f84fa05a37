// Stand-in for the lexer definitions of the editor controls library (ActiproSoftware.Text.Lexing and
// ActiproSoftware.Text.Lexing.Implementation), written from the callers in 011: the generated directive lexer and the
// BimlScript language build a dynamic lexer as lexical states holding scopes, pattern groups and child states. The
// stand-in keeps that definition; it does not run it over text.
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
