/*
 * Defines one shared BimlScript syntax language that lexes XML and splices in C# code nuggets
 * delimited by "<#" and "#>" and directive states. It also registers taggers, outlining, structure
 * matching, indenting, formatting and file-path hyperlink services. The private constructor
 * registers the fixed services and then rewires the XML lexer's states, and GetInstance creates
 * the instance on its first call. UpdateIntelliprompt lets an editor push its enhancer's root item
 * into the completion, parser and quick-info services, creating each one when it is first needed.
 * The static scope helpers classify a reader or caret position as Biml, .NET code or directive,
 * based on the token just before it.
 */
using System;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Analysis;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet.Implementation;
using ActiproSoftware.Text.Languages.Xml.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Tagging.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Highlighting.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.BimlScriptDirective;
using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public partial class BimlScriptSyntaxLanguage : SyntaxLanguage
    {
        /// <summary>
        /// Registered as the language's lexer. SetupLexicalTransitions later adds BimlScript states
        /// to this same instance, so the registered lexer carries them.
        /// </summary>
        private readonly ILexer _xmlLexer;
        /// <summary>
        /// C# language whose lexer handles the text inside code nuggets; it is also handed to the
        /// parser.
        /// </summary>
        private readonly DotNetSyntaxLanguageBase _dotNetSyntaxLanguageBase;
        /// <summary>
        /// Used here only as a source of directive lexer states to merge into the XML lexer.
        /// </summary>
        private readonly BimlScriptDirectiveSyntaxLanguage _bimlScriptDirectiveSyntaxLanguage;
        /// <summary>
        /// Kept in a field so that UpdateRootItem can give it the current document handling
        /// provider on every call.
        /// </summary>
        private readonly FilePathHyperlinkEditorViewMouseInputEventSink _filePathHyperlinkEditorViewMouseInputEventSink;
        /// <summary>
        /// Lazily created shared instance returned by GetInstance.
        /// </summary>
        private static BimlScriptSyntaxLanguage _bimlscriptSyntaxLanguage;
        /// <summary>
        /// Root item last pushed to the intelliprompt services. IRootItem is an interface, so ==
        /// compares references.
        /// </summary>
        private Ixvatro.Flow.FlowFramework.Model.IRootItem _currentRootItem;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards, so every
        /// caller shares one set of services and one lexer configuration.
        /// </summary>
        public static BimlScriptSyntaxLanguage GetInstance()
        {
            if (_bimlscriptSyntaxLanguage == null)
            {
                _bimlscriptSyntaxLanguage = new BimlScriptSyntaxLanguage();
            }
            return _bimlscriptSyntaxLanguage;
        }

        /// <summary>
        /// Lets an editor point the shared language at its own root item and document handling
        /// provider, creating the language first if needed.
        /// </summary>
        public static void UpdateIntelliprompt(IIntellipromptEnhancer intellipromptEnhancer)
        {
            var bimlScriptSyntaxLanguage = GetInstance();
            bimlScriptSyntaxLanguage.UpdateRootItem(intellipromptEnhancer);
        }

        /// <summary>
        /// The three lexer and language fields must be set before SetupLexicalTransitions runs at
        /// the end, because it reads all of them. Completion, parser, parameter-info and quick-info
        /// services are not registered here; they are registered by the first UpdateRootItem call.
        /// </summary>
        private BimlScriptSyntaxLanguage() : base("BimlScript")
        {
            _dotNetSyntaxLanguageBase = new CSharpSyntaxLanguage();

            // XML classifications are taken from the shared ambient registry, the same registry
            // whose DelimiterMatching style is changed below.
            var xmlClassificationTypeProvider = new XmlClassificationTypeProvider(AmbientHighlightingStyleRegistry.Instance);
            _xmlLexer = new XmlLexer(xmlClassificationTypeProvider);
            _bimlScriptDirectiveSyntaxLanguage = new BimlScriptDirectiveSyntaxLanguage();

            RegisterService(_xmlLexer);

            // Token classification, a background for .NET code blocks, and selection highlighting.
            RegisterService(new TokenTaggerProvider<BimlScriptTokenTagger>());
            RegisterService(new CodeDocumentTaggerProvider<BimlScriptDotNetCodeBlockBackgroundClassificationTagger>(typeof(BimlScriptDotNetCodeBlockBackgroundClassificationTagger)));
            RegisterService(new TextViewTaggerProvider<SelectionHighlightTagger>(typeof(SelectionHighlightTagger)));

            // The hyperlink tagger, the adornment manager and the mouse sink work together to make
            // file paths clickable. The sink also needs a document handling provider, which only
            // arrives through UpdateRootItem.
            RegisterService(new CodeDocumentTaggerProvider<FilePathHyperlinkTagger>(typeof(FilePathHyperlinkTagger)));
            RegisterService(new AdornmentManagerProvider<FilePathHyperlinkAdornmentManager>(typeof(FilePathHyperlinkAdornmentManager)));
            _filePathHyperlinkEditorViewMouseInputEventSink = new FilePathHyperlinkEditorViewMouseInputEventSink();
            RegisterService(_filePathHyperlinkEditorViewMouseInputEventSink);

            // Parse errors become squiggles, and the squiggle quick-info provider registered next
            // shows their text on hover.
            RegisterService(new CodeDocumentTaggerProvider<BimlScriptParseErrorTagger>(typeof(BimlScriptParseErrorTagger)));
            RegisterService(new SquiggleTagQuickInfoProvider()); //show mouse-hover tooltips for squiggle points
            this.RegisterOutliner(new BimlScriptOutliner());
            RegisterService(new CollapsedRegionQuickInfoProvider());
            this.RegisterStructureMatcher(new BimlScriptStructureMatcher());

            RegisterService(new TextViewTaggerProvider<DelimiterHighlightTagger>(typeof(DelimiterHighlightTagger)));

            this.RegisterIndentProvider(new BimlScriptIndentProvider());
            this.RegisterTextFormatter(new BimlScriptTextFormatter());

            // This edits the shared DelimiterMatching style, so the new background applies to
            // everything styled through the ambient registry. If that classification is not
            // registered yet, the style is left as it is.
            var classificationType = AmbientHighlightingStyleRegistry.Instance.ClassificationTypes
                .FirstOrDefault(i => i.Key == "DelimiterMatching");

            if (classificationType != null)
            {
                AmbientHighlightingStyleRegistry.Instance[classificationType].Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xAF, 0xE6, 0xD6));
            }

            // Runs last because it needs _xmlLexer, _dotNetSyntaxLanguageBase and
            // _bimlScriptDirectiveSyntaxLanguage to exist already.
            SetupLexicalTransitions();
        }

        /// <summary>
        /// The document handling provider is replaced on every call. The services that depend on
        /// the root item are refreshed only when the root item differs by reference, or when it is
        /// null, because a null root item never takes the early return. Each service is updated in
        /// place if already registered; otherwise it is created with the enhancer and registered.
        /// </summary>
        private void UpdateRootItem(IIntellipromptEnhancer intellipromptEnhancer)
        {
            Ixvatro.Flow.FlowFramework.Model.IRootItem rootItem = intellipromptEnhancer.RootItem;

            _filePathHyperlinkEditorViewMouseInputEventSink.DocumentHandlingProvider = intellipromptEnhancer.DocumentHandlingProvider;

            //only change intelliprompt things if the root item has changed
            if (rootItem != null && rootItem == _currentRootItem)
            {
                return;
            }

            _currentRootItem = rootItem;

            BimlScriptCompletionProvider provider = GetService<BimlScriptCompletionProvider>();
            if (provider != null)
            {
                provider.UpdateRootItem(intellipromptEnhancer);
            }
            else
            {
                RegisterService(new BimlScriptCompletionProvider(intellipromptEnhancer));
            }

            // If a different IParser is registered, the cast gives null and a BimlScriptParser is
            // registered in its place.
            BimlScriptParser parser = GetService<IParser>() as BimlScriptParser;
            if (parser != null)
            {
                parser.UpdateRootItem(intellipromptEnhancer);
            }
            else
            {
                RegisterService<IParser>(BimlScriptParser.GetInstance(_dotNetSyntaxLanguageBase, intellipromptEnhancer));
            }

            // The parameter-info provider takes no enhancer, so it is created once and never
            // updated afterwards.
            if (GetService<BimlScriptParameterInfoProvider>() == null)
            {
                var _bimlScriptParameterInfoProvider = new BimlScriptParameterInfoProvider();
                RegisterService(_bimlScriptParameterInfoProvider);
            }

            BimlScriptQuickInfoProvider quickInfo = GetService<BimlScriptQuickInfoProvider>();
            if (quickInfo != null)
            {
                quickInfo.UpdateRootItem(intellipromptEnhancer);
            }
            else
            {
                quickInfo = new BimlScriptQuickInfoProvider(intellipromptEnhancer);
                RegisterService(quickInfo);
            }

        }

        /// <summary>
        /// If the C# lexer is not mergeable, or the XML or directive lexer is not dynamic, nothing
        /// is added and only plain XML lexing remains.
        /// </summary>
        private void SetupLexicalTransitions()
        {
            var classificationType = CreateBimlScriptClassificationType();

            var mergableLexer = _dotNetSyntaxLanguageBase.GetLexer() as IMergableLexer;
            var dynamicLexer = _xmlLexer as DynamicLexer;
            var bimlSchriptDirectiveDynamicLexer = _bimlScriptDirectiveSyntaxLanguage.GetLexer() as DynamicLexer;

            if (dynamicLexer != null && mergableLexer != null && bimlSchriptDirectiveDynamicLexer != null)
            {
                // The key is set before the directive states are merged into the XML lexer.
                bimlSchriptDirectiveDynamicLexer.Key = "BimlScriptDirective";

                // The change batch groups all of the state edits below into one lexer update.
                using (dynamicLexer.CreateChangeBatch())
                {
                    // <# ... #>
                    var codeNuggetDynamicLexicalState = new DynamicLexicalState(0, "BimlScriptCodeNugget")
                    {
                        DefaultTokenKey = "BimlScriptCodeNuggetText"
                    };
                    // The nugget state is added to the lexer and placed first among the default
                    // state's children. InsertBimlScriptLexicalState then adds it to the
                    // attribute-value states and the start tag state, so nuggets are recognised in
                    // element content, inside tags and inside quoted values.
                    dynamicLexer.LexicalStates.Add(codeNuggetDynamicLexicalState);
                    dynamicLexer.DefaultLexicalState.ChildLexicalStates.Insert(0, codeNuggetDynamicLexicalState);
                    InsertBimlScriptLexicalState(dynamicLexer, codeNuggetDynamicLexicalState, true);

                    DynamicLexicalScope codeNuggetDynamicLexicalScope = new DynamicLexicalScope();
                    // With ancestor end-scope checks turned off, an end pattern belonging to an
                    // enclosing scope, such as the quote that closes an attribute value, is not
                    // checked while inside the nugget.
                    codeNuggetDynamicLexicalScope.IsAncestorEndScopeCheckEnabled = false;
                    codeNuggetDynamicLexicalState.LexicalScopes.Add(codeNuggetDynamicLexicalScope);

                    // Both delimiter groups use the BimlScript classification and so get its
                    // highlight style. The start key "BimlScriptStartDelimiter" is also what
                    // GetBimlScriptLexicalScope and the formatter look for.
                    codeNuggetDynamicLexicalScope.StartLexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "BimlScriptStartDelimiter", classificationType);
                    codeNuggetDynamicLexicalScope.StartLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern("<#="));
                    codeNuggetDynamicLexicalScope.StartLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern("<#+"));
                    codeNuggetDynamicLexicalScope.StartLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern("<#"));

                    codeNuggetDynamicLexicalScope.EndLexicalPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, "BimlScriptEndDelimiter", classificationType);
                    codeNuggetDynamicLexicalScope.EndLexicalPatternGroup.Patterns.Add(new DynamicLexicalPattern("#>"));

                    // Text between the delimiters is handed to the C# lexer, starting in its
                    // default state.
                    codeNuggetDynamicLexicalState.Transition = new LexicalStateTransition(_dotNetSyntaxLanguageBase, mergableLexer.DefaultLexicalState, null);


                    // <# ... #> as the child state of comment
                    dynamicLexer.LexicalStates.Add(bimlSchriptDirectiveDynamicLexer.LexicalStates["Comment"]);
                    // Each Insert(0) pushes the earlier children back. The default state's
                    // children therefore end up ordered as directive default state, directive
                    // Comment state, then the code nugget state, all ahead of the XML lexer's own
                    // children.
                    dynamicLexer.DefaultLexicalState.ChildLexicalStates.Insert(0, bimlSchriptDirectiveDynamicLexer.LexicalStates["Comment"]);

                    dynamicLexer.LexicalStates.Add(bimlSchriptDirectiveDynamicLexer.DefaultLexicalState);

                    dynamicLexer.DefaultLexicalState.ChildLexicalStates.Insert(0, bimlSchriptDirectiveDynamicLexer.DefaultLexicalState);
                }
            }
        }

        /// <summary>
        /// Looks up "BimlScript" in the ambient registry. It registers the classification only when
        /// it is missing, with a black foreground and a fixed background, so later calls reuse the
        /// registered type.
        /// </summary>
        private static IClassificationType CreateBimlScriptClassificationType()
        {
            const string key = "BimlScript";

            IClassificationType classificationType = AmbientHighlightingStyleRegistry.Instance[key];

            if (classificationType == null)
            {
                classificationType = new ClassificationType(key, "Biml Script");

                AmbientHighlightingStyleRegistry.Instance.Register(classificationType, new HighlightingStyle
                {
                    Foreground = System.Windows.Media.Brushes.Black,
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xFF, 0xEE, 0x62))
                });
            }

            return classificationType;
        }

        /// <summary>
        /// Walks every state of the XML lexer. It inserts the given state as the first child of
        /// each state whose default classification is the XML attribute value, and also of the
        /// "StartTag" state when isCodeNugget is true.
        /// </summary>
        private static void InsertBimlScriptLexicalState(DynamicLexer bimlLexer, DynamicLexicalState dynamicLexicalState, bool isCodeNugget)
        {
            foreach (var dynamicLexicalStateChild in bimlLexer.LexicalStates)
            {
                var isMeetExpectation1 = dynamicLexicalStateChild.DefaultClassificationType == new XmlClassificationTypeProvider().XmlAttributeValue;

                var isMeetExpectation2 = isCodeNugget && dynamicLexicalStateChild.Key == "StartTag";

                if (isMeetExpectation1 || isMeetExpectation2)
                {
                    dynamicLexicalStateChild.ChildLexicalStates.Insert(0, dynamicLexicalState);

                    // Only attribute-value states have their first pattern rewritten; the start
                    // tag state only receives the child state.
                    if (isMeetExpectation1 && dynamicLexicalStateChild.LexicalPatternGroups != null
                        && dynamicLexicalStateChild.LexicalPatternGroups.Count > 0)
                    {
                        var dynamicLexicalPatternGroup = dynamicLexicalStateChild.LexicalPatternGroups[0];

                        if (dynamicLexicalPatternGroup.Patterns != null
                            && dynamicLexicalPatternGroup.Patterns.Count > 0)
                        {
                            var dynamicLexicalPattern = dynamicLexicalPatternGroup.Patterns[0];

                            // Insert a new pattern to filter out angle brackets like in data conversion transformation
                            // In this case data conversion is a pipeline component, and inside a link tag in 
                            // StartTagAttributeSingleQuoteValue or StartTagAttributeDoubleQuoteValue, 
                            // angle brackets ('<' and '>') are not allowed
                            // Here change [*]+ to [^\"\>\<]+ and [^\'\>\<]+ to handle this issue
                            if (dynamicLexicalPattern != null)
                            {
                                // Any other attribute-value state keeps its pattern. Excluding '<'
                                // from the text run means a '<' inside a value stops that run.
                                if (dynamicLexicalStateChild.Key == "StartTagAttributeDoubleQuoteValue")
                                {
                                    dynamicLexicalPattern.Pattern = "[^\\\"\\>\\<]+";
                                }
                                else if (dynamicLexicalStateChild.Key == "StartTagAttributeSingleQuoteValue")
                                {
                                    dynamicLexicalPattern.Pattern = "[^\\'\\>\\<]+";
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the reader to the previous token and classifies by that token, checking in order.
        /// A token from the "C#" or "VB" lexer, or a "BimlScriptStartDelimiter", means DotNet, so a
        /// caret right after "&lt;#" already counts as code. A dynamic-lexer token whose
        /// classification key starts with "BimlScriptDirective" (any case), or a directive start
        /// delimiter, means Directive. Anything else falls back to Biml, including no previous
        /// token or one that is not a MergableToken.
        /// </summary>
        public static BimlScriptLexicalScope GetBimlScriptLexicalScope(ITextSnapshotReader reader)
        {
            if (reader.GoToPreviousToken())
            {
                var mergableToken = reader.Token as MergableToken;
                if (mergableToken != null)
                {
                    if (mergableToken.Lexer.Key == "C#"
                        || mergableToken.Lexer.Key == "VB"
                        || mergableToken.Key == "BimlScriptStartDelimiter")
                    {
                        return BimlScriptLexicalScope.DotNet;
                    }

                    if (mergableToken.Lexer is DynamicLexer && mergableToken.ClassificationType != null
                        && mergableToken.ClassificationType.Key != null && mergableToken.ClassificationType.Key.StartsWith("BimlScriptDirective", StringComparison.OrdinalIgnoreCase))
                    {
                        return BimlScriptLexicalScope.Directive;
                    }

                    if (mergableToken.Key == "BimlScriptDirectiveStartDelimiter")
                    {
                        return BimlScriptLexicalScope.Directive;
                    }
                }
            }

            return BimlScriptLexicalScope.Biml;
        }

        /// <summary>
        /// Reads from the caret offset in the current snapshot, so the token examined is the one
        /// just before the caret.
        /// </summary>
        public static BimlScriptLexicalScope GetBimlScriptLexicalScopeAtCaret(ITextView view)
        {
            var reader = view.SyntaxEditor.Document.CurrentSnapshot.GetReader(view.SyntaxEditor.Caret.Position);
            return GetBimlScriptLexicalScope(reader);

        }
    }
}
