using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.DotNet;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating;
using ActiproSoftware.Text.Languages.DotNet.Ast.Implementation;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

#region BimlScript Parse Data
/// <summary>
/// Implements the results of the BimlScript parsing operations.
/// </summary>
public class BimlScriptParseData : IDotNetParseData, ILLParseData, IParseErrorProvider
{
    //Public instance properties
    /// <summary>
    /// Gets the custom parse data for Biml
    /// </summary>
    public IParseData? BimlParseData { get; set; }
    /// <summary>
    /// Gets or sets TranslatedTextPositions object instance that was constructed during reprojection of the BimlScript file 
    /// </summary>
    public TranslatedTextMappings? TranslatedTextMappings { get; set; }
    /// <summary>
    /// Gets or sets the TemplateSettings object instance that is constructed during Go To Definition / reprojection
    /// </summary>
    public TemplateSettings? TemplateSettings { get; set; }
    #region Members of ILLParseData
    /// <summary>
    /// Gets the abstract syntax tree (Ast) for the parsing operation.
    /// </summary>
    public IAstNode? Ast { get; set; }
    /// <summary>
    /// Gets an enumeration of the errors of the parsing operation.
    /// </summary>
    public IEnumerable<IParseError>? Errors { get; set; }
    #endregion
    #region Members of IDotNetParseData
    /// <summary>
    /// Gets the list of preprocessor directives parsed from the origin snapshot.
    /// </summary>
    /// <value>A list of preprocessor directives (<see cref="PreprocessorDirective"/>) parsed from the document, or null if the
    /// <see cref="DotNetIntegration.ParsePreprocessorDirectives" qualifyHint="false"/> value was not set during the parsing phase.</value>
    public IList<PreprocessorDirective>? PreprocessorDirectives { get; set; }

    /// <summary>
    /// Gets the parsed snapshot.
    /// </summary>
    public ITextSnapshot? Snapshot { get; set; }
    #endregion
}
#endregion

#region BimlScript Parse Error Tagger
/// <summary>
/// Implements an <see cref="ISquiggleTag"/> tagger that provides parse error tags.
/// </summary>
public class BimlScriptParseErrorTagger : CollectionTagger<ISquiggleTag>
{

    /// <summary>
    /// Initializes a new instance of the ParseErrorTagger class.
    /// </summary>
    /// <param name="document">The <see cref="ICodeDocument"/> that will provide tags.</param>
    public BimlScriptParseErrorTagger(ICodeDocument document) : base("BimlScriptParseErrorTagger", null, document, true)
    {
        // Listen for document parse data changing, and update the parse errors
        document.ParseDataChanged += new EventHandler<ParseDataPropertyChangedEventArgs>(OnDocumentParseDataChanged);
    }

    /// <summary>
    /// Called when parse data has changed for the document.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">A <see cref="ParseDataPropertyChangedEventArgs"/> instance that contains event data.</param>
    private void OnDocumentParseDataChanged(object? sender, ParseDataPropertyChangedEventArgs e)
    {
        // Batch updates
        using (CreateBatch())
        {
            // Clear existing tags
            Clear();

            // Get custom parse data
            if (Document.ParseData is BimlScriptParseData parseData)
            {
                // Add parse errors from the Biml document
                AddParseErrorsAsTags(parseData.BimlParseData as IParseErrorProvider, BimlScriptLexicalScope.Biml);
            }
        }
    }

    /// <summary>
    /// Adds parse errors from an IParseErrorProvider as tags.
    /// </summary>
    /// <param name="parseErrorProvider">An <see cref="IParseErrorProvider"/> from which errors should be added.</param>
    /// <param name="lexicalScope">The lexical scope in which parse errors should be added.</param>
    private void AddParseErrorsAsTags(IParseErrorProvider? parseErrorProvider, BimlScriptLexicalScope lexicalScope)
    {
        // Ensure that the provider is valid
        if (parseErrorProvider is not null)
        {
            // Get the document snapshot to use to add tags
            ITextSnapshot documentSnapshot = parseErrorProvider.Snapshot ?? Document.CurrentSnapshot;

            // Add tags for all parse errors
            if (parseErrorProvider.Errors is not null)
            {
                // Only errors from the Biml parse data are shown, and only when it implements
                // IParseErrorProvider. Offsets use the provider's snapshot when it has one, else
                // the current snapshot. An error is kept only when its start lies in the requested
                // scope, so errors starting inside code blocks are dropped.
                foreach (IParseError parseError in parseErrorProvider.Errors)
                {
                    // Get the start and end offsets
                    ActiproSoftware.Text.TextPosition endPosition = parseError.PositionRange.EndPosition;
                    int startOffset = documentSnapshot.PositionToOffset(parseError.PositionRange.StartPosition);
                    int endOffset = documentSnapshot.PositionToOffset(endPosition);

                    // Ensure that the start offset's lexical scope is valid before calculating tag offsets
                    if (IsStartOffsetWithinLexicalScope(documentSnapshot, startOffset, lexicalScope))
                    {
                        // Get the start and end offsets
                        if (endPosition.Line < (documentSnapshot.Lines.Count - 1))
                        {
                            // The last line is excluded. When an error ends past the length of its
                            // line, the end offset moves one further. Example: on a line of length
                            // 20, an error ending at character 21 gets an end offset one greater
                            // than the mapped one.
                            if (endPosition.Character > documentSnapshot.Lines[endPosition.Line].Length)
                                ++endOffset;  // Error occurred near end of line, so add an additional character to end offset
                        }

                        // Create a range
                        TextSnapshotRange newRange = new (documentSnapshot, startOffset, endOffset);
                        if (newRange.IsZeroLength && (startOffset == documentSnapshot.Length))
                        {
                            // Default tracking lets each squiggle follow edits made after the
                            // parse until the next parse clears and re-adds all tags.
                            Add(new TagVersionRange<ISquiggleTag>(newRange.ToVersionRange(TextRangeTrackingModes.Default),
                                new SquiggleTag(parseError.ClassificationType, new ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.PlainTextContentProvider(parseError.Description))));
                        }
                        else
                        {
                            Add(new TagVersionRange<ISquiggleTag>(newRange.ToVersionRange(TextRangeTrackingModes.Default),
                                new SquiggleTag(parseError.ClassificationType, new ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.PlainTextContentProvider(parseError.Description))));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Determines whether a start offset is within the lexical scope in which parse errors are being processed.
    /// </summary>
    /// <param name="snapshot">An <see cref="ITextSnapshot"/> instance that provides text to be evaluated.</param>
    /// <param name="startOffset">The start offset to check.</param>
    /// <param name="lexicalScope">A <see cref="BimlScriptLexicalScope"/> specifying the lexical scope to check.</param>
    /// <returns>True if the specified start offset is in the given lexical scope; otherwise, false.</returns>
    private static bool IsStartOffsetWithinLexicalScope(ITextSnapshot snapshot, int startOffset, BimlScriptLexicalScope lexicalScope)
    {
        // Scope is decided only by the token at the start offset, so an error that starts in Biml
        // and runs into a code block is still tagged.
        var scope = BimlScriptSyntaxLanguage.GetBimlScriptLexicalScope(snapshot.GetReader(startOffset));

        return scope == lexicalScope;
    }

    /// <summary>
    /// This removes the handler added in the constructor, so the document no longer calls into this
    /// tagger after it is closed. A new delegate for the same instance method compares equal, so
    /// removal matches it.
    /// </summary>
    protected override void OnClosed()
    {
        // Remove Document event listeners
        Document.ParseDataChanged -= new EventHandler<ParseDataPropertyChangedEventArgs>(OnDocumentParseDataChanged);
    }
}
#endregion
