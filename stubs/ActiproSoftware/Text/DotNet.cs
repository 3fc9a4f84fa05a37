// Stand-in for the .NET languages of the editor controls library (ActiproSoftware.Text.Languages.DotNet, .Reflection,
// .Ast and ActiproSoftware.Text.Languages.CSharp.Implementation), written from the callers in 011 (the BimlScript
// language, parser, token tagger, completion, parameter-info and quick-info providers). The C# language is a whole
// engine (parser, resolver, member lists); the stand-in keeps its outer form only: a C# lexer for code blocks, a parser
// that builds no syntax tree, a project assembly that holds references and queued source files, and providers that
// find no members, so no C# list or tooltip opens.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Languages.DotNet.Ast.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;

namespace ActiproSoftware.Text.Languages.DotNet.Ast.Implementation
{
    /// <summary>
    /// A preprocessor directive (#region, #if...) of a .NET document.
    /// </summary>
    public class PreprocessorDirective
    {
        public TextRange TextRange { get; set; }
    }
}

namespace ActiproSoftware.Text.Languages.DotNet
{
    public enum DotNetContextKind
    {
        Self,
        Document,
        Member
    }

    /// <summary>
    /// What a .NET parser made of a snapshot.
    /// </summary>
    public interface IDotNetParseData : ILLParseData
    {
        IList<PreprocessorDirective> PreprocessorDirectives { get; }

        ITextSnapshot Snapshot { get; }
    }

    /// <summary>
    /// The code context at an offset: the offset, the identifier range there and the resolved location (a type or
    /// member), if any.
    /// </summary>
    public interface IDotNetContext
    {
        TextSnapshotOffset SnapshotOffset { get; }

        TextSnapshotRange? InitializationSnapshotRange { get; }

        object Location { get; }
    }
}

namespace ActiproSoftware.Text.Languages.DotNet.Reflection
{
    public interface INamespaceDefinition
    {
        string Name { get; }

        IEnumerable<INamespaceDefinition> Children { get; }
    }

    public interface IAssembly
    {
        INamespaceDefinition GlobalNamespace { get; }
    }

    public interface IProjectAssemblyReference
    {
        AssemblyName AssemblyName { get; }

        IAssembly Assembly { get; }
    }

    /// <summary>
    /// A source file of a project assembly.
    /// </summary>
    public interface ISourceFile
    {
        string Key { get; }
    }

    /// <summary>
    /// The code a .NET language resolves against: assembly references and source files.
    /// </summary>
    public interface IProjectAssembly : IAssembly
    {
        Implementation.AssemblyReferenceCollection AssemblyReferences { get; }

        Implementation.SourceFileCollection SourceFiles { get; }
    }
}

namespace ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation
{
    /// <summary>
    /// The namespaces of a set of type namespace names, as a tree.
    /// </summary>
    public class NamespaceDefinition : INamespaceDefinition
    {
        private readonly Dictionary<string, NamespaceDefinition> _children = new Dictionary<string, NamespaceDefinition>();

        public NamespaceDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IEnumerable<INamespaceDefinition> Children
        {
            get { return _children.Values; }
        }

        /// <summary>
        /// The global namespace of the namespaces of the assembly's exported types.
        /// </summary>
        public static NamespaceDefinition FromAssembly(Assembly assembly)
        {
            var root = new NamespaceDefinition(string.Empty);
            Type[] types;
            try
            {
                types = assembly.GetExportedTypes();
            }
            catch (Exception)
            {
                types = new Type[0];
            }

            foreach (string name in types.Select(type => type.Namespace).Where(name => name != null).Distinct())
            {
                NamespaceDefinition current = root;
                foreach (string segment in name.Split('.'))
                {
                    NamespaceDefinition child;
                    if (!current._children.TryGetValue(segment, out child))
                    {
                        child = new NamespaceDefinition(segment);
                        current._children[segment] = child;
                    }

                    current = child;
                }
            }

            return root;
        }
    }

    public class AssemblyReference : IProjectAssemblyReference, IAssembly
    {
        private readonly Assembly _assembly;
        private INamespaceDefinition _globalNamespace;

        public AssemblyReference(Assembly assembly)
        {
            _assembly = assembly;
            AssemblyName = assembly.GetName();
        }

        public AssemblyName AssemblyName { get; private set; }

        public IAssembly Assembly
        {
            get { return this; }
        }

        public INamespaceDefinition GlobalNamespace
        {
            get { return _globalNamespace ?? (_globalNamespace = NamespaceDefinition.FromAssembly(_assembly)); }
        }
    }

    public class AssemblyReferenceCollection : Collection<IProjectAssemblyReference>
    {
        public IProjectAssemblyReference Add(Assembly assembly)
        {
            var reference = new AssemblyReference(assembly);
            Add(reference);
            return reference;
        }

        public IProjectAssemblyReference AddMsCorLib()
        {
            return Add(typeof(object).Assembly);
        }
    }

    /// <summary>
    /// A source file queued by file name or with its code.
    /// </summary>
    public class SourceFile : ISourceFile
    {
        public SourceFile(string key, string code)
        {
            Key = key;
            Code = code;
        }

        public string Key { get; private set; }

        public string Code { get; private set; }
    }

    public class SourceFileCollection : Collection<ISourceFile>
    {
        /// <summary>
        /// Queues the file for parsing; the stand-in parses no C#, it keeps the file (read when it exists).
        /// </summary>
        public void QueueFile(SyntaxLanguage language, string fileName)
        {
            QueueCode(language, fileName, System.IO.File.Exists(fileName) ? System.IO.File.ReadAllText(fileName) : null);
        }

        public void QueueCode(SyntaxLanguage language, string key, string code)
        {
            var existing = this.FirstOrDefault(file => file.Key == key);
            if (existing != null)
            {
                Remove(existing);
            }

            Add(new SourceFile(key, code));
        }
    }

    public class ProjectAssembly : IProjectAssembly
    {
        public ProjectAssembly(string name)
        {
            Name = name;
            AssemblyReferences = new AssemblyReferenceCollection();
            SourceFiles = new SourceFileCollection();
            GlobalNamespace = new NamespaceDefinition(string.Empty);
        }

        public string Name { get; private set; }

        public AssemblyReferenceCollection AssemblyReferences { get; private set; }

        public SourceFileCollection SourceFiles { get; private set; }

        /// <summary>
        /// The namespaces of the source files; empty, as the stand-in parses no C#.
        /// </summary>
        public INamespaceDefinition GlobalNamespace { get; private set; }
    }
}

namespace ActiproSoftware.Text.Languages.DotNet.Implementation
{
    using ActiproSoftware.Text.Languages.DotNet.Reflection;
    using ActiproSoftware.Text.Parsing.Implementation;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;

    /// <summary>
    /// A .NET language; its project assembly is a registered service.
    /// </summary>
    public class DotNetSyntaxLanguageBase : SyntaxLanguage
    {
        public DotNetSyntaxLanguageBase(string key)
            : base(key)
        {
        }

        public IProjectAssembly GetProjectAssembly()
        {
            return GetService<IProjectAssembly>();
        }
    }

    public class DotNetParseData : IDotNetParseData
    {
        public IAstNode Ast { get; set; }

        public IEnumerable<IParseError> Errors { get; set; }

        public IList<PreprocessorDirective> PreprocessorDirectives { get; set; }

        public ITextSnapshot Snapshot { get; set; }
    }

    /// <summary>
    /// A .NET parser. The stand-in builds no syntax tree and finds no errors: its parse data holds the snapshot only.
    /// </summary>
    public class DotNetParserBase : IParser
    {
        public virtual IParseData Parse(IParseRequest request)
        {
            return new DotNetParseData { Snapshot = request.Snapshot, Errors = new IParseError[0], PreprocessorDirectives = new List<PreprocessorDirective>() };
        }
    }

    /// <summary>
    /// The .NET classification types (keyword, comment, string, number, identifier), in the ambient registry.
    /// </summary>
    public class DotNetClassificationTypeProvider
    {
        private readonly Dictionary<string, IClassificationType> _types = new Dictionary<string, IClassificationType>();

        /// <summary>
        /// Registers all types in the ambient registry, without a style of their own (types already registered are
        /// reused).
        /// </summary>
        public void RegisterAll()
        {
            foreach (var key in new[] { "Keyword", "Comment", "String", "Number", "Identifier" })
            {
                IHighlightingStyleRegistry registry = AmbientHighlightingStyleRegistry.Instance;
                lock (registry)
                {
                    IClassificationType type = registry[key];
                    if (type == null)
                    {
                        type = new ClassificationType(key);
                        registry.Register(type, null);
                    }

                    _types[key] = type;
                }
            }
        }

        public IClassificationType GetClassificationType(string key)
        {
            IClassificationType type;
            return _types.TryGetValue(key, out type) ? type : null;
        }
    }
}

namespace ActiproSoftware.Text.Languages.CSharp.Implementation
{
    using ActiproSoftware.Text.Languages.DotNet;
    using ActiproSoftware.Text.Languages.DotNet.Implementation;
    using ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation;
    using ActiproSoftware.Text.Lexing.Implementation;
    using ActiproSoftware.Text.Tagging.Implementation;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

    /// <summary>
    /// The C# lexer ("C#"): whitespace 10000, comments 10001, brackets {}()[] 10002..10007, identifiers 10008,
    /// keywords 10009, numbers 10010, other operators 10011, strings 10012, characters 10013.
    /// </summary>
    public class CSharpLexer : DynamicLexer
    {
        private static readonly string[] Keywords =
        {
            "abstract", "as", "base", "bool", "break", "case", "catch", "char", "class", "const", "continue", "default", "do", "double", "else", "enum",
            "false", "finally", "for", "foreach", "if", "in", "int", "interface", "is", "long", "namespace", "new", "null", "object", "out", "override",
            "private", "protected", "public", "ref", "return", "static", "string", "switch", "this", "throw", "true", "try", "typeof", "using", "var",
            "virtual", "void", "while"
        };

        public CSharpLexer()
        {
            Key = "C#";
            Add(DynamicLexicalPatternType.Regex, 10000, "Whitespace", @"{LineTerminatorWhitespace}+");
            Add(DynamicLexicalPatternType.Regex, 10001, "Comment", @"//[^\r\n]*", @"/\*([^*]|\*(?!/))*(\*/)?");
            string[] bracketKeys = { "OpenCurlyBrace", "CloseCurlyBrace", "OpenParenthesis", "CloseParenthesis", "OpenSquareBrace", "CloseSquareBrace" };
            for (int i = 0; i < bracketKeys.Length; i++)
            {
                Add(DynamicLexicalPatternType.Explicit, 10002 + i, bracketKeys[i], "{}()[]"[i].ToString());
            }

            var identifier = Add(DynamicLexicalPatternType.Regex, 10008, "Identifier", @"@?[A-Za-z_]\w*");
            var keyword = Add(DynamicLexicalPatternType.Explicit, 10009, "Keyword", Keywords);
            keyword.LookAheadPattern = @"{NonWord}|\z";
            DefaultLexicalState.LexicalPatternGroups.Remove(keyword);
            DefaultLexicalState.LexicalPatternGroups.Insert(DefaultLexicalState.LexicalPatternGroups.IndexOf(identifier), keyword);
            Add(DynamicLexicalPatternType.Regex, 10010, "Number", @"\d+(\.\d+)?[A-Za-z]*");
            Add(DynamicLexicalPatternType.Regex, 10011, "Operator", @"[^\w\s""'{}()\[\]]");
            Add(DynamicLexicalPatternType.Regex, 10012, "String", @"@""([^""]|"""")*""?", @"\$?""(\\.|[^""\\\r\n])*""?");
            Add(DynamicLexicalPatternType.Regex, 10013, "Character", @"'(\\.|[^'\\\r\n])*'?");
        }

        private DynamicLexicalPatternGroup Add(DynamicLexicalPatternType type, int id, string key, params string[] patterns)
        {
            var group = new DynamicLexicalPatternGroup(type, key, null) { TokenId = id };
            foreach (string pattern in patterns)
            {
                group.Patterns.Add(new DynamicLexicalPattern(pattern));
            }

            DefaultLexicalState.LexicalPatternGroups.Add(group);
            return group;
        }
    }

    /// <summary>
    /// The C# language: its lexer is the C# lexer.
    /// </summary>
    public class CSharpSyntaxLanguage : DotNetSyntaxLanguageBase
    {
        public CSharpSyntaxLanguage()
            : base("C#")
        {
            RegisterService<ILexer>(new CSharpLexer());
        }
    }

    public class CSharpParser : DotNetParserBase
    {
    }

    public class CSharpProjectAssembly : ProjectAssembly
    {
        public CSharpProjectAssembly(string name)
            : base(name)
        {
        }
    }

    /// <summary>
    /// Classifies C# tokens (by the C# lexer's ids) with the .NET classification types.
    /// </summary>
    public class CSharpTokenTagger : TokenTagger
    {
        private readonly DotNetClassificationTypeProvider _classificationTypeProvider;

        public CSharpTokenTagger(ICodeDocument document, DotNetClassificationTypeProvider classificationTypeProvider)
            : base(document)
        {
            _classificationTypeProvider = classificationTypeProvider;

            // Used through ClassifyToken by the language's own token tagger: it yields no tags of its own.
            Close();
        }

        /// <summary>
        /// The type of a C# comment, keyword, number, string or identifier token; null for other tokens.
        /// </summary>
        public override IClassificationType ClassifyToken(IToken token)
        {
            var mergableToken = token as IMergableToken;
            if (mergableToken == null || mergableToken.Lexer == null || mergableToken.Lexer.Key != "C#")
            {
                return null;
            }

            switch (token.Id)
            {
                case 10001:
                    return _classificationTypeProvider.GetClassificationType("Comment");
                case 10008:
                    return _classificationTypeProvider.GetClassificationType("Identifier");
                case 10009:
                    return _classificationTypeProvider.GetClassificationType("Keyword");
                case 10010:
                    return _classificationTypeProvider.GetClassificationType("Number");
                case 10012:
                case 10013:
                    return _classificationTypeProvider.GetClassificationType("String");
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// The context at an offset of a C# document: the offset moved into the document's parse data snapshot and the
    /// identifier there. There is no resolver, so Location stays null.
    /// </summary>
    public class CSharpContextFactory
    {
        public IDotNetContext CreateContext(TextSnapshotOffset snapshotOffset)
        {
            return CreateContext(snapshotOffset, DotNetContextKind.Self);
        }

        public IDotNetContext CreateContext(TextSnapshotOffset snapshotOffset, DotNetContextKind kind)
        {
            if (snapshotOffset.IsDeleted)
            {
                return null;
            }

            var document = snapshotOffset.Snapshot.Document as ICodeDocument;
            var parseData = document == null ? null : document.ParseData as IDotNetParseData;
            TextSnapshotOffset offset = parseData != null && parseData.Snapshot != null ? TranslateToParseDataSnapshot(parseData, snapshotOffset) : snapshotOffset;
            return offset.IsDeleted ? null : new DotNetContext(offset, kind);
        }

        /// <summary>
        /// Moves an offset of the document into the parse data's snapshot; by default the same offset there.
        /// </summary>
        protected virtual TextSnapshotOffset TranslateToParseDataSnapshot(IDotNetParseData parseData, TextSnapshotOffset snapshotOffset)
        {
            return new TextSnapshotOffset(parseData.Snapshot, Math.Min(snapshotOffset.Offset, parseData.Snapshot.Length));
        }

        /// <summary>
        /// The context. Its sixth instance field is the initialization range (callers set it by reflection).
        /// </summary>
        private sealed class DotNetContext : IDotNetContext
        {
            private readonly TextSnapshotOffset _snapshotOffset;
            private readonly DotNetContextKind _kind;
            private readonly object _location;
            private readonly string _identifier;
            private readonly int _identifierStart;
            private TextSnapshotRange? _initializationSnapshotRange;

            public DotNetContext(TextSnapshotOffset snapshotOffset, DotNetContextKind kind)
            {
                _snapshotOffset = snapshotOffset;
                _kind = kind;
                string text = snapshotOffset.Snapshot.Text;
                int start = snapshotOffset.Offset;
                while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                {
                    start--;
                }

                int end = snapshotOffset.Offset;
                while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
                {
                    end++;
                }

                _identifierStart = start;
                _identifier = text.Substring(start, end - start);
                _initializationSnapshotRange = new TextSnapshotRange(snapshotOffset.Snapshot, start, end);
                _location = null;
            }

            public TextSnapshotOffset SnapshotOffset
            {
                get { return _snapshotOffset; }
            }

            public TextSnapshotRange? InitializationSnapshotRange
            {
                get { return _initializationSnapshotRange; }
            }

            public object Location
            {
                get { return _location; }
            }

            public override string ToString()
            {
                return _kind + ": " + _identifier + " at " + _identifierStart;
            }
        }
    }

    /// <summary>
    /// Opens C# member lists. Without a resolver it finds no members, so a session never opens unless a derived class
    /// fills it.
    /// </summary>
    public class CSharpCompletionProvider : ICompletionProvider, IEditorDocumentTextChangeEventSink
    {
        public string Key
        {
            get { return "CSharpCompletionProvider"; }
        }

        public IEnumerable<ActiproSoftware.Text.Utility.Ordering> Orderings
        {
            get { return null; }
        }

        /// <summary>
        /// Gets or sets whether typing the start of a word may open a list.
        /// </summary>
        public bool CanShowOnTypedWordStart { get; set; } = true;

        protected virtual IDotNetContext CreateContext(IEditorView view)
        {
            return new CSharpContextFactory().CreateContext(view.Selection.EndSnapshotOffset);
        }

        /// <summary>
        /// Called with the filled session before it opens; it opens when this returns true (when it has items).
        /// </summary>
        protected virtual bool OnSessionOpening(ICompletionSession session)
        {
            var completionSession = session as CompletionSession;
            return completionSession != null && completionSession.Items.Count > 0;
        }

        /// <summary>
        /// Makes a session for the context at the caret, lets OnSessionOpening see it and opens it if allowed.
        /// </summary>
        public virtual bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
        {
            IDotNetContext context = CreateContext(view);
            var session = new CompletionSession { CanCommitWithoutPopup = canCommitWithoutPopup };
            if (OnSessionOpening(session))
            {
                if (context != null && context.InitializationSnapshotRange != null)
                {
                    session.Open(view, context.InitializationSnapshotRange.Value.TextRange);
                }
                else
                {
                    session.Open(view);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Whether a word start typed in the view may open a list: whenever CanShowOnTypedWordStart allows it.
        /// </summary>
        protected bool ShouldShowForTypedWordStart(IEditorView view)
        {
            return CanShowOnTypedWordStart && view != null;
        }

        /// <summary>
        /// After "." is typed, requests a member list.
        /// </summary>
        protected virtual void OnDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            if (e.TypedText == ".")
            {
                RequestSession(editor.ActiveView, false);
            }
        }

        protected virtual void OnDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
        {
        }

        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            OnDocumentTextChanged(editor, e);
        }

        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
        {
            OnDocumentTextChanging(editor, e);
        }
    }

    /// <summary>
    /// Shows the parameters of the method call at the caret. Without a resolver there is no method to show.
    /// </summary>
    public class CSharpParameterInfoProvider : IEditorDocumentTextChangeEventSink
    {
        protected virtual IDotNetContext CreateContext(IEditorView view)
        {
            return new CSharpContextFactory().CreateContext(view.Selection.EndSnapshotOffset, DotNetContextKind.Member);
        }

        /// <summary>
        /// Opens a session when the context resolves to a method; it never does here.
        /// </summary>
        public virtual bool RequestSession(IEditorView view)
        {
            IDotNetContext context = CreateContext(view);
            return context != null && context.Location != null;
        }

        /// <summary>
        /// After "(" or "," is typed, requests parameter info.
        /// </summary>
        protected virtual void OnDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            if (e.TypedText == "(" || e.TypedText == ",")
            {
                RequestSession(editor.ActiveView);
            }
        }

        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanged(SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            OnDocumentTextChanged(editor, e);
        }

        void IEditorDocumentTextChangeEventSink.NotifyDocumentTextChanging(SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
        {
        }
    }

    /// <summary>
    /// Shows a tooltip for the symbol of a context. Without a resolver a context has no symbol, so none opens.
    /// </summary>
    public class CSharpQuickInfoProvider
    {
        public bool RequestSession(IEditorView view, IDotNetContext context, bool canTrackMouse)
        {
            return context != null && context.Location != null;
        }
    }
}
