/*
 * Provides completion lists for a document that mixes embedded C#, template directives and
 * XML-style markup, and the lexical scope at the caret decides which path runs.
 * OnDocumentTextChanged inspects each edit and may call RequestSession, which sends C# requests
 * through the base provider and builds directive and markup sessions itself. For C#, the base
 * provider calls OnSessionOpening, which configures and stores the session but refuses the base
 * opening, so RequestSession can open it at a position in the translated C# snapshot.
 * IsInDocumentTextChanged is true only while an edit is handled, and during that time
 * CreateContext re-translates the current text before mapping the caret. Markup items come from a
 * completion-list provider that the enhancer builds from an XML parse path, optionally narrowed
 * through a reflected target type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Languages.DotNet;
using ActiproSoftware.Text.Languages.DotNet.Implementation;
using ActiproSoftware.Text.Languages.Xml;
using ActiproSoftware.Text.Languages.Xml.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Windows.Controls.AstFramework.Providers;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Implements IRootItemUpdateable so the enhancer and the directive helper built from it can be
    /// replaced after construction through UpdateRootItem.
    /// </summary>
    public class BimlScriptCompletionProvider : CSharpCompletionProvider, IRootItemUpdateable
    {
        /// <summary>
        /// Rebuilt by UpdateRootItem from the enhancer's root item type, and used only for
        /// directive completion.
        /// </summary>
        private BimlScriptDirectiveIntelliprompt _bimlScriptDirectiveIntelliprompt;
        /// <summary>
        /// Holds the base provider's verdict from OnSessionOpening until RequestSession reads it
        /// and resets it to false.
        /// </summary>
        private bool _wouldSessionHaveOpened;
        /// <summary>
        /// Last C# session configured in OnSessionOpening, which RequestSession opens once the base
        /// provider would have opened it.
        /// </summary>
        private CompletionSession _completionSession;
        /// <summary>
        /// Supplies the completion-list provider factory, the root item's symbol table, the
        /// language assembly and extra session processing, so it must be set before any session is
        /// requested.
        /// </summary>
        private IIntellipromptEnhancer _intellipromptEnhancer;

        public BimlScriptCompletionProvider(IIntellipromptEnhancer dotNetIntellipromptEnhancer)
        {
            // Goes through UpdateRootItem so the enhancer and the directive helper are always set
            // together.
            UpdateRootItem(dotNetIntellipromptEnhancer);
        }

        /// <summary>
        /// Set at the start of OnDocumentTextChanged and cleared at its end, and CreateContext
        /// reads it to decide whether to re-translate the text.
        /// </summary>
        public bool IsInDocumentTextChanged { get; set; }

        /// <summary>
        /// Gives every C# session the same settings as the markup and directive sessions:
        /// case-insensitive matching, no commit without a visible popup, filtering of unmatched
        /// items, and a contains-text matcher placed second. It returns false in every case, so the
        /// base provider never opens the session itself, and RequestSession opens it later at a
        /// position it computes.
        /// </summary>
        protected override bool OnSessionOpening(ICompletionSession session)
        {
            if (session is CompletionSession castedSession)
            {
                castedSession.MatchOptions |= CompletionMatchOptions.IsCaseInsensitive;
                castedSession.CanCommitWithoutPopup = false;
                castedSession.CanFilterUnmatchedItems = true;
                castedSession.ItemMatchers.Insert(1, new ContainsTextCompletionItemMatcher());
                _completionSession = castedSession;
                // The enhancer may adjust the session further before the base provider decides
                // whether it would open.
                _intellipromptEnhancer.ProcessCompletionSession(castedSession);
            }

            // The base verdict is saved after configuration, and RequestSession acts on it instead
            // of the return value.
            _wouldSessionHaveOpened = base.OnSessionOpening(session);
            return false;
        }

        /// <summary>
        /// Maps the caret in the mixed document to an offset in the translated C# snapshot and
        /// builds a C# context there. Returns null when the document's parse data is not
        /// BimlScriptParseData or has no text mappings, so the base provider then gets no context.
        /// </summary>
        protected override IDotNetContext CreateContext(IEditorView view)
        {
            if (view.SyntaxEditor.Document.ParseData is BimlScriptParseData data)
            {
                if (IsInDocumentTextChanged)
                {
                    // While an edit is being handled, the stored snapshot may lag behind the
                    // just-typed text, so the whole editor text is translated again; the
                    // diagnostics it reports are not used here.
                    data.Snapshot = BimlScriptParser.GetInstance().GetUpdatedSnapshot(null, null, null, view.SyntaxEditor.Text, view.SyntaxEditor.Document.FileName, out var templateSettings, out var translatedTextMappings, out var diagnostics);
                    data.TemplateSettings = templateSettings;
                    data.TranslatedTextMappings = translatedTextMappings;
                }

                var endSnapshotOffset = view.SyntaxEditor.ActiveView.Selection.EndSnapshotOffset;

                if (data.TranslatedTextMappings != null)
                {
                    var textPosition = data.TranslatedTextMappings.GetTextPosition(
                        endSnapshotOffset.Position.DisplayLine,
                        endSnapshotOffset.Position.DisplayCharacter);
                    var offset = data.Snapshot.PositionToOffset(new TextPosition(textPosition.Line - 1, textPosition.Offset - 1));

                    TextSnapshotOffset mappedPosition = new TextSnapshotOffset(data.Snapshot, offset);
                    return new CSharpContextFactory().CreateContext(mappedPosition);
                }
            }

            return null;
        }

        /// <summary>
        /// Decides, per lexical scope, whether the edit should open completion. In C# the triggers
        /// are a typed word start accepted by the base rule or by the template-specific rule; a
        /// typed dot with a token at the caret is passed to the base handler instead. In a
        /// directive the triggers are typed whitespace, a backslash or a dot, or an auto-complete
        /// insert that ends in a backslash or produces name=". Anywhere else CanRequestBimlSession
        /// decides.
        /// </summary>
        protected override void OnDocumentTextChanged(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            IsInDocumentTextChanged = true;
            BimlScriptLexicalScope scope = BimlScriptSyntaxLanguage.GetBimlScriptLexicalScopeAtCaret(editor.ActiveView);

            if (scope == BimlScriptLexicalScope.DotNet)
            {
                var shouldRequestSession = false;

                // The base rule is tried first, and the template-specific rule only runs when it
                // declines.
                if (e.IsTypedWordStart && ShouldShowForTypedWordStart(editor.ActiveView))
                {
                    shouldRequestSession = true;
                }
                else if (e.IsTypedWordStart && ShouldShowForTypedWordStartInBimlScript(editor.ActiveView))
                {
                    shouldRequestSession = true;
                }
                else if (e.TypedText == "." && editor.ActiveView.GetReader().Token != null)
                {
                    base.OnDocumentTextChanged(editor, e);
                }

                if (shouldRequestSession)
                {
                    RequestSession(editor.ActiveView, false);
                }
            }
            else if (scope == BimlScriptLexicalScope.Directive)
            {
                var shouldRequestSession = false;

                // For auto-complete changes the typed text is null or blank, so the inserted text
                // and the changed range are examined instead.
                if (e.TextChange.Type == TextChangeTypes.AutoComplete && string.IsNullOrWhiteSpace(e.TypedText))
                {
                    if (e.TextChange.Operations.Any(i => i.InsertedText.EndsWith(@"\", StringComparison.OrdinalIgnoreCase)))
                    {
                        shouldRequestSession = true;
                    }
                    else
                    {
                        // The pattern needs a letter, then word characters, then =" with nothing
                        // around them, so name=" matches but 1x=" and a b=" do not.
                        shouldRequestSession = Regex.IsMatch(e.ChangedSnapshotRange.Text, @"^[a-zA-Z](\w*)=""$", RegexOptions.IgnoreCase);
                    }
                }
                else if (IsStringWhiteSpace(e.TypedText) || e.TypedText == @"\" || e.TypedText == ".")
                {
                    shouldRequestSession = true;
                }

                if (shouldRequestSession)
                {
                    RequestSession(editor.ActiveView, false);
                }
            }
            else if (CanRequestBimlSession(editor, e))
            {
                // includeStartDelimiter is false only when "<" was just typed, so items are built
                // without the start delimiter that is already in the text.
                RequestBimlSession(editor.ActiveView, true, e.TypedText != "<");
            }

            IsInDocumentTextChanged = false;
        }

        /// <summary>
        /// Routes a request by the lexical scope at the caret. For C#, base.RequestSession runs
        /// OnSessionOpening, and if the base would have opened, the stored session is opened here
        /// using a context from the translated C# factory. Directive and markup requests go to
        /// their own builders, and in the C# branch any exception yields false.
        /// </summary>
        public override bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
        {
            BimlScriptLexicalScope scope = BimlScriptSyntaxLanguage.GetBimlScriptLexicalScopeAtCaret(view);

            if (scope == BimlScriptLexicalScope.DotNet)
            {
                try
                {
                    base.RequestSession(view, canCommitWithoutPopup);
                    if (_wouldSessionHaveOpened)
                    {
                        _wouldSessionHaveOpened = false;
                        var context = new TranslatedCSharpContextFactory().CreateContext(view.Selection.EndSnapshotOffset);
                        // When the initialization range does not start at the caret offset, the
                        // session opens over that range so text already typed becomes the filter;
                        // a range starting at 15 with the caret at 20 covers five characters.
                        if ((context.InitializationSnapshotRange != null) &&
                            (context.InitializationSnapshotRange.Value.StartOffset != context.SnapshotOffset.Offset))
                        {
                            _completionSession.Open(view, context.InitializationSnapshotRange.Value.TextRange);
                        }
                        else
                        {
                            _completionSession.Open(view);
                        }

                        return true;
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else if (scope == BimlScriptLexicalScope.Directive)
            {
                return RequestDirectiveSession(view, canCommitWithoutPopup);
            }
            else
            {
                return RequestBimlSession(view, canCommitWithoutPopup, true);
            }
        }

        /// <summary>
        /// Builds a markup completion session from the XML context at the caret. The items come
        /// either straight from the enhancer's completion-list provider or from a type reached by
        /// translating the parse path against the template's target type. Attributes already on the
        /// target element are dropped and the rest are sorted. Returns true only when at least one
        /// item remains and the session is opened, while a missing context, an empty list or any
        /// exception returns false.
        /// </summary>
        private bool RequestBimlSession(IEditorView view, bool canCommitWithoutPopup, bool includeStartDelimiter)
        {
            try
            {
                var xmlContext = GetXmlContext(view);

                if (xmlContext == null)
                {
                    return false;
                }

                var completionSession = new BimlXmlCompletionSession
                {
                    Context = xmlContext
                };
                completionSession.MatchOptions |= CompletionMatchOptions.IsCaseInsensitive;
                completionSession.CanCommitWithoutPopup = false;
                completionSession.CanFilterUnmatchedItems = true;
                completionSession.ItemMatchers.Insert(1, new ContainsTextCompletionItemMatcher());
                var xmlContextType = xmlContext.Type;

                IEnumerable<CompletionItem> completionItems;

                var bimlScriptParseData = view.SyntaxEditor.Document.ParseData as BimlScriptParseData;
                // The slash form, without an attribute tag, is used for reflection lookups, and
                // the backslash form with an "@" before the attribute name feeds the path queue.
                var parsePath = GetParsePath(xmlContext, "/", string.Empty);
                var attrParsePath = GetParsePath(xmlContext, @"\", "@");
                var designerBimlPath = bimlScriptParseData != null && bimlScriptParseData.TemplateSettings != null ? bimlScriptParseData.TemplateSettings.DesignerBimlPath : null;
                // A designer path, if set, is prefixed with its slashes turned into backslashes,
                // and empty segments are dropped; designer path A/B with Root\@Name gives the
                // queue A, B, Root, @Name.
                var parsePathQueue = new Queue<string>((string.IsNullOrWhiteSpace(designerBimlPath) ? attrParsePath : designerBimlPath.Replace('/', '\\') + @"\" + attrParsePath).Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
                // The CData flag tells the provider that the caret is inside character data rather
                // than inside a tag.
                IActiproCompletionListProvider activeCompletionListProvider = _intellipromptEnhancer.ActiproCompletionListProviderFactoryDelegate(parsePathQueue, xmlContextType == XmlContextType.CData, ((ISymbolTableProvider)_intellipromptEnhancer.RootItem).SymbolTable);

                if (bimlScriptParseData != null && bimlScriptParseData.TemplateSettings != null)
                {
                    var targetType = BulkTransformer.GetTargetType(_intellipromptEnhancer.LanguageAssembly, bimlScriptParseData.TemplateSettings.TargetTypeName);
                    // Translation is skipped when the target type cannot be resolved from the
                    // language assembly, or when the merge mode is Target or Template.
                    if (targetType == null || bimlScriptParseData.TemplateSettings.MergeMode == MergeMode.Target || bimlScriptParseData.TemplateSettings.MergeMode == MergeMode.Template)
                    {
                        completionItems = activeCompletionListProvider.GetCompletionItems(includeStartDelimiter);
                    }
                    else
                    {
                        string bimlTemplate = string.Empty;
                        // The first path segment is split off as the template name only when a
                        // slash follows a non-empty segment; Root/Packages/Package gives template
                        // Root and path Packages/Package, while a path without a slash leaves the
                        // template name empty.
                        int index = parsePath.IndexOf("/", StringComparison.Ordinal);
                        if (index > 0)
                        {
                            bimlTemplate = parsePath.Substring(0, index);
                            parsePath = parsePath.Substring(index + 1);
                        }

                        // Is of translated type
                        ICustomAttributeProvider reflectionInfo = BimlScriptQuickInfoProvider.TranslateTypeToSingletonBaseType(targetType, parsePath, bimlTemplate);

                        if (reflectionInfo == null)
                        {
                            // When no singleton base type is found, the collection-type
                            // translation is tried next.
                            reflectionInfo = BimlScriptQuickInfoProvider.TranslateCollectionTypeToSingletonType(targetType, parsePath);
                        }

                        if (reflectionInfo != null)
                        {
                            completionItems = GetCompletionItemsOfTranslatedType(parsePathQueue, xmlContextType, reflectionInfo, includeStartDelimiter);
                        }
                        else
                        {
                            // If neither translation resolves, the provider is asked for items
                            // against the target type itself.
                            completionItems = activeCompletionListProvider.GetCompletionItems(includeStartDelimiter, targetType);
                        }
                    }
                }
                else
                {
                    completionItems = activeCompletionListProvider.GetCompletionItems(includeStartDelimiter);
                }

                if (completionItems != null)
                {
                    foreach (var completionItem in completionItems)
                    {
                        // Names already present as attributes on the target element are not
                        // offered again, and the comparison is case-sensitive.
                        if (xmlContext.TargetElement == null || xmlContext.TargetElement.Attributes.All(i => i.Key.Name != completionItem.Text))
                        {
                            completionSession.Items.Add(completionItem);
                        }
                    }
                }

                if (completionSession.Items.Count > 0)
                {
                    completionSession.SortItems(new BimlCompletionItemComparer());
                    completionSession.Open(view);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Reached when the list is empty or when any step above throws.
            return false;
        }

        /// <summary>
        /// Builds a directive completion session with the same matching settings as the other
        /// sessions. It takes the text typed so far and the directive path at the caret, asks the
        /// directive helper for items, and drops any attribute the directive already has. Returns
        /// true only when the session opens with at least one item.
        /// </summary>
        private bool RequestDirectiveSession(IEditorView view, bool canCommitWithoutPopup)
        {
            try
            {
                var completionSession = new BimlScriptDirectiveCompletionSession
                {
                    CanCommitWithoutPopup = false,
                    CanFilterUnmatchedItems = true
                };
                completionSession.MatchOptions |= CompletionMatchOptions.IsCaseInsensitive;
                completionSession.ItemMatchers.Insert(1, new ContainsTextCompletionItemMatcher());
                var currentSnapshot = view.SyntaxEditor.Document.CurrentSnapshot;
                var position = view.SyntaxEditor.Caret.Position;

                var pathReader = currentSnapshot.GetReader(position);
                // By default the typed prefix runs from the start of the token under the caret up
                // to the caret.
                var textToCaret = currentSnapshot.GetSubstring(new TextRange(pathReader.Token.StartOffset, view.SyntaxEditor.Caret.Offset));

                // On a trigger-text token, the prefix comes from the previous token if that is a
                // directive name and is empty otherwise, and the reader is then moved back to the
                // caret so that the path is read from there.
                if (pathReader.Token.Id == (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.DirectiveIntellipromptTriggerText)
                {
                    pathReader.GoToPreviousToken();
                    textToCaret = pathReader.Token.Id == (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.DirectiveIntellipromptName ? pathReader.TokenText : string.Empty;
                    pathReader = currentSnapshot.GetReader(position);
                }

                var parsePath = BimlScriptDirectiveIntelliprompt.GetDirectiveIntellipromptPath(pathReader, false);

                var completionItems = _bimlScriptDirectiveIntelliprompt.GetCompletionItems(view, completionSession, _intellipromptEnhancer, parsePath, view.SyntaxEditor.Document.FileName, textToCaret);

                if (completionItems != null)
                {
                    var existingAttributes = BimlScriptDirectiveIntelliprompt.GetDirectiveExistingAttributes(currentSnapshot, position);

                    foreach (var item in completionItems)
                    {
                        if (!existingAttributes.Contains(item.Text))
                        {
                            completionSession.Items.Add(item);
                        }
                    }
                }

                if (completionSession.Items.Count > 0)
                {
                    // Items keep the helper's order for the exact path template/tier and for any
                    // path that starts with dependency/file regardless of case; every other path,
                    // including null, gets the default sort.
                    if (parsePath != @"template/tier" && !(parsePath != null && parsePath.StartsWith(@"dependency/file",
                            StringComparison.OrdinalIgnoreCase)))
                    {
                        completionSession.SortItems();
                    }

                    completionSession.Open(view);
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Gets markup items for a reflected result. For a Type, the queue is cut to its final
        /// segment and items are listed for that type. For a PropertyInfo, the queue keeps two
        /// segments in attribute or CData context, and then items come from the declaring type
        /// instead of the property's type. Any other kind of result returns null, which the caller
        /// treats as no items. The queue passed in is consumed.
        /// </summary>
        private IEnumerable<CompletionItem> GetCompletionItemsOfTranslatedType(Queue<string> parsePathQueue,
            XmlContextType xmlContextType, ICustomAttributeProvider reflectionInfo, bool includeStartDelimiter)
        {
            if (reflectionInfo is Type type)
            {
                TrimParsePathQueue(parsePathQueue, xmlContextType, true);
                return _intellipromptEnhancer.ActiproCompletionListProviderFactoryDelegate(parsePathQueue,
                    xmlContextType == XmlContextType.CData, ((ISymbolTableProvider)_intellipromptEnhancer.RootItem).SymbolTable).GetCompletionItems(includeStartDelimiter, type);
            }
            if (reflectionInfo is PropertyInfo propertyInfo)
            {
                TrimParsePathQueue(parsePathQueue, xmlContextType, false);
                IActiproCompletionListProvider activeList = _intellipromptEnhancer.ActiproCompletionListProviderFactoryDelegate(parsePathQueue, xmlContextType == XmlContextType.CData, ((ISymbolTableProvider)_intellipromptEnhancer.RootItem).SymbolTable);
                Type itemType = parsePathQueue.Count == 2 ? propertyInfo.DeclaringType : propertyInfo.PropertyType;
                return activeList.GetCompletionItems(includeStartDelimiter, itemType);
            }
            return null;
        }

        private static void TrimParsePathQueue(Queue<string> parsePathQueue, XmlContextType xmlContextType,
            bool returnLastItemOnly)
        {
            if (parsePathQueue.Count > 1)
            {
                {
                    var count = parsePathQueue.Count;

                    // Removes all but the last two entries, so the next two dequeues give the
                    // next-to-final segment (held in last) and then the final one (held in
                    // secondLast).
                    for (int i = 0; i < count - 2; i++)
                    {
                        parsePathQueue.Dequeue();
                    }
                }

                var last = parsePathQueue.Dequeue();
                var secondLast = parsePathQueue.Dequeue();
                if (!returnLastItemOnly)
                {
                    var startsWithAtTag = secondLast.StartsWith("@", StringComparison.OrdinalIgnoreCase);
                    if (startsWithAtTag || xmlContextType == XmlContextType.CData)
                    {
                        parsePathQueue.Enqueue(last); // keep context item
                    }
                }

                // The final segment is always queued last, so a two-entry result keeps the
                // original order.
                parsePathQueue.Enqueue(secondLast);
            }
        }

        /// <summary>
        /// While XmlContextFactory runs, the document's ParseData is replaced by the embedded XML
        /// parse data, so the factory sees XML-only parse data. The value held by
        /// bimlScriptParseData is assigned back afterwards. A NullReferenceException from the
        /// factory leaves the result null, and null is also returned when the snapshot is null or
        /// its document is not an ICodeDocument.
        /// </summary>
        public static IXmlContext GetXmlContext(TextSnapshotOffset textSnapshotOffset)
        {
            IXmlContext xmlContext = null;

            if (textSnapshotOffset.Snapshot != null && textSnapshotOffset.Snapshot.Document is ICodeDocument documentText)
            {
                var bimlScriptParseData = documentText.ParseData as BimlScriptParseData;
                if (bimlScriptParseData != null)
                {
                    documentText.ParseData = bimlScriptParseData.BimlParseData;
                }
                try
                {
                    xmlContext = new XmlContextFactory().CreateContext(textSnapshotOffset);
                }
                catch (NullReferenceException)
                {
                }
                documentText.ParseData = bimlScriptParseData;
            }

            return xmlContext;
        }

        /// <summary>
        /// Uses the end of the active view's selection as the caret position.
        /// </summary>
        private static IXmlContext GetXmlContext(IEditorView view)
        {
            var caretPosition = view.SyntaxEditor.ActiveView.Selection.EndSnapshotOffset;

            return GetXmlContext(caretPosition);
        }

        public static string GetParsePath(IXmlContext context, string delimiter, string attributeTag)
        {
            var pathBuilder = new StringBuilder();
            var appendDelimeter = false;

            if (context.ElementHierarchy != null)
            {
                for (var i = 0; i < context.ElementHierarchy.Count; i++)
                {
                    var element = context.ElementHierarchy[i];
                    pathBuilder.Append(element.Name);
                    appendDelimeter = true;
                    if (i < context.ElementHierarchy.Count - 1)
                    {
                        pathBuilder.Append(delimiter);
                    }
                }
            }

            if (context.TargetElement != null && !string.IsNullOrWhiteSpace(context.TargetElement.Name))
            {
                if (appendDelimeter)
                {
                    pathBuilder.Append(delimiter + context.TargetElement.Name);
                }
                else
                {
                    pathBuilder.Append(context.TargetElement.Name);
                }
            }

            if (context.TargetAttribute != null && !string.IsNullOrWhiteSpace(context.TargetAttribute.Name))
            {
                pathBuilder.Append(delimiter + attributeTag + context.TargetAttribute.Name);
            }

            return pathBuilder.ToString();
        }

        /// <summary>
        /// Returns true for empty or whitespace-only text but false for null, so edits with no
        /// typed text never count; " " and "" pass, null does not.
        /// </summary>
        private static bool IsStringWhiteSpace(string str)
        {
            return str != null && string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Rebuilds the directive helper from the new enhancer's root item type before storing the
        /// enhancer, so sessions requested afterwards use the new symbol table and completion
        /// providers.
        /// </summary>
        public void UpdateRootItem(IIntellipromptEnhancer intellipromptEnhancer)
        {
            _bimlScriptDirectiveIntelliprompt = new BimlScriptDirectiveIntelliprompt(intellipromptEnhancer.RootItemType);
            _intellipromptEnhancer = intellipromptEnhancer;
        }

        /// <summary>
        /// Handles a word start typed just after the end marker of embedded C#. Reading backwards,
        /// the nearest token must be that end marker. The loop then skips any C# block, expression
        /// or directive end tokens, and the first other token decides the result through the C#
        /// token rule or the script start-delimiter check. Returns false when typed-word-start
        /// completion is off, when there is no view or reader, or when the tokens run out.
        /// </summary>
        private bool ShouldShowForTypedWordStartInBimlScript(IEditorView editorView)
        {
            if (CanShowOnTypedWordStart && editorView != null)
            {
                var reader = editorView.GetReader();

                if (reader != null)
                {
                    var tokenInReverse = reader.ReadTokenReverse();
                    if (tokenInReverse != null && tokenInReverse.Id ==
                        (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.EmbeddedCsEnd)
                    {
                        tokenInReverse = reader.ReadTokenReverse();
                        while (tokenInReverse != null)
                        {
                            var tokenIdInReverse = tokenInReverse.Id;
                            if (tokenIdInReverse != (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.CSharpBlockEnd &&
                                   tokenIdInReverse != (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.CSharpExpressionEnd &&
                                   tokenIdInReverse !=
                                   (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.CSharpDirectiveBlockEnd &&
                                   tokenIdInReverse !=
                                   (int)BimlScriptSyntaxLanguage.BimlScriptTokenId.CSharpDirectiveExpressionEnd)
                            {
                                return ShouldShowForCSharpTokenId(tokenInReverse.Id, editorView) || BimlScriptTextFormatter.IsTokenBimlScriptStartDelimiter(tokenInReverse);
                            }
                            else
                            {
                                tokenInReverse = reader.ReadTokenReverse();
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For the token ids in the large case group, completion shows only when the translated C#
        /// context at the selection end has a Location. The single id 10011 always shows, and every
        /// other id never does.
        /// </summary>
        private static bool ShouldShowForCSharpTokenId(int tokenId, IEditorView view)
        {
            switch (tokenId)
            {
                case 10006:
                case 10028:
                case 10033:
                case 10038:
                case 10042:
                case 10048:
                case 10053:
                case 10060:
                case 10064:
                case 10068:
                case 10071:
                case 10080:
                case 10085:
                case 10091:
                case 10100:
                case 10109:
                case 10111:
                case 10114:
                case 10118:
                case 10119:
                case 10122:
                case 10127:
                case 10128:
                case 10130:
                case 10131:
                case 10132:
                case 10133:
                case 10134:
                case 10135:
                case 10136:
                case 10137:
                case 10139:
                case 10140:
                case 10141:
                case 10142:
                case 10143:
                case 10144:
                case 10145:
                case 10146:
                case 10147:
                case 10148:
                case 10149:
                case 10150:
                case 10151:
                case 10152:
                case 10153:
                case 10154:
                case 10155:
                case 10156:
                case 10157:
                case 10159:
                    var context = new TranslatedCSharpContextFactory().CreateContext(view.Selection.EndSnapshotOffset);
                    return context != null && context.Location != null;
                case 10011:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decides whether an edit in markup scope should open completion. A null typed text counts
        /// only for an auto-complete insert matching name=". A space or "&lt;" counts when the
        /// token at the caret is in one of the listed lexical states, and a quote counts when the
        /// previous token has id 12013. Any other input goes to the default checks below.
        /// </summary>
        private static bool CanRequestBimlSession(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
        {
            if (editor == null || e == null)
            {
                return false;
            }

            if (e.TypedText == null)
            {
                if (e.TextChange.Type == TextChangeTypes.AutoComplete)
                {
                    TextSnapshotRange textSnapshotOffsetRange = e.ChangedSnapshotRange;
                    return Regex.IsMatch(textSnapshotOffsetRange.Text, @"^[a-zA-Z](\w*)=""$", RegexOptions.IgnoreCase);
                }
                return false;
            }

            switch (e.TypedText)
            {
                case " ":
                    IToken token = editor.ActiveView.GetReader().Token;
                    if (token != null && token.LexicalStateId == 2)
                    {
                        return true;
                    }
                    break;

                case "<":
                    IToken token2 = editor.ActiveView.GetReader().Token;
                    if (token2 != null && (token2.LexicalStateId == 1 || token2.LexicalStateId == 2))
                    {
                        return true;
                    }
                    break;

                case "\"":
                case "'":
                    ITextSnapshotReader reader = editor.ActiveView.GetReader();
                    // With no previous token there is nothing to test, so the quote does not
                    // trigger completion.
                    if (!reader.GoToPreviousToken())
                    {
                        break;
                    }
                    return reader.Token.Id == 12013;

                default:
                    ITextSnapshotReader reader2 = editor.ActiveView.GetReader();
                    char ch2 = reader2.PeekCharacter();
                    // Handles the first character typed inside a quoted value. After stepping back
                    // one character over the typed text, it compares the character two places
                    // behind the reader with the quote ahead; in "a" with the reader on the
                    // closing quote, the opening quote matches.
                    if ((ch2 == '"' || ch2 == '\'') && reader2.Token != null && reader2.Token.Id == 12014)
                    {
                        reader2.ReadCharacterReverse();
                        if (reader2.PeekCharacterReverse() == ch2)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Only a single typed letter followed by ">" or whitespace is considered
                        // here.
                        if (e.TypedText.Length == 1 && char.IsLetter(e.TypedText[0]))
                        {
                            if ((ch2 == '>') || (char.IsWhiteSpace(ch2)))
                            {
                                var token3 = reader2.Token;
                                if (token3 != null)
                                {
                                    switch (token3.Id)
                                    {
                                        case 12006:
                                        case 12008:
                                            // Walks back one token and requires a one-character
                                            // token with id 12010 preceded by a token with id
                                            // 12006. It then moves forward past the token at the
                                            // caret, and one more when the next character is
                                            // whitespace, and accepts when the following token has
                                            // id 12008 or 12010.
                                            token3 = reader2.ReadTokenReverse();
                                            if (token3 != null && token3.Id == 12010 &&
                                                token3.Length == 1)
                                            {
                                                token3 = reader2.PeekTokenReverse();
                                                if (token3 != null && token3.Id == 12006)
                                                {
                                                    reader2.ReadToken();
                                                    if (char.IsWhiteSpace(ch2))
                                                    {
                                                        reader2.ReadToken();
                                                    }
                                                    token3 = reader2.PeekToken();
                                                    if (token3 != null)
                                                    {
                                                        switch (token3.Id)
                                                        {
                                                            case 12008:
                                                            case 12010:
                                                                return true;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// Changes how the directive session reacts to typing "=". When an item is fully selected, the
    /// input is marked handled and the item is committed. Otherwise the session is cancelled and
    /// the "=" is left unhandled, while every other input goes to the base session.
    /// </summary>
    public class BimlScriptDirectiveCompletionSession : CompletionSession
    {
        protected override void OnViewTextInput(IEditorView view, TextCompositionEventArgs e)
        {
            if (e?.Text == "=")
            {
                if (Selection?.State == CompletionSelectionState.Full)
                {
                    e.Handled = true;
                    Commit();
                    return;
                }
                Cancel();
                return;
            }
            base.OnViewTextInput(view, e);
        }
    }
}
