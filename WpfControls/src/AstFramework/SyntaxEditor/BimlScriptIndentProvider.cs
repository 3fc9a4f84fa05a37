using System;
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

#region BimlScript Indent Provider
/// <summary>
/// Implements an <see cref="IIndentProvider"/> that provides smart indenting for BimlScript files.
/// </summary>
public class BimlScriptIndentProvider : IIndentProvider, IEditorDocumentTextChangeEventSink
{
    /// <summary>
    /// Gets the indent mode.
    /// </summary>
    public IndentMode Mode => IndentMode.Smart;

    /// <summary>
    /// Gets the number of indent spaces that should be used, possibly using the default amount given.
    /// </summary>
    /// <returns>An indent amount.</returns>
    public int GetIndentAmount(TextSnapshotOffset snapshotOffset, int defaultAmount)
    {
        // If the offset has been deleted, return the default amount.
        if (snapshotOffset.IsDeleted)
        {
            // A deleted offset has no position left to read tokens from.
            return defaultAmount;
        }

        // Get a snapshot reader for the offset.
        ITextSnapshotReader? reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Position);
        // Tab size is only available from an editor document, so other document kinds also get the
        // default amount.
        if (reader is null || snapshotOffset.Snapshot.Document is not IEditorDocument document)
        {
            return defaultAmount;
        }

        var tabSize = document.TabSize;

        // Branch based on .NET vs Xml enhanced indenting
        if (BimlScriptSyntaxLanguage.GetBimlScriptLexicalScope(reader) == BimlScriptLexicalScope.DotNet)
        {
            return GetCSharpIndent(snapshotOffset, reader, tabSize);
        }
        else
        {
            return GetBimlIndent(snapshotOffset, reader, tabSize);
        }
    }

    /// <summary>
    /// Gets the C# indent amount for the given location
    /// </summary>
    /// <param name="snapshotOffset">Snapshot offset where change is taking place</param>
    /// <param name="reader">Text snapshot reader that has tokens in C# lexical scope</param>
    /// <param name="tabSize">The editor tab size</param>
    /// <returns></returns>
    private static int GetCSharpIndent(TextSnapshotOffset snapshotOffset, ITextSnapshotReader reader, int tabSize)
    {
        // Only go to the token / indent enhancement if the reader offset is not already on a C# token
        if (!reader.IsAtTokenStart)
        {
            // This scans backward from the caret token for the nearest opening bracket. Comment
            // tokens are stepped over, and any other token ends the scan with the indent of its
            // own line. Aligning to the token start makes Token.Id refer to the token that
            // contains the offset.
            reader.GoToCurrentTokenStart();
        }

        var keepSearching = true;
        while (keepSearching)
        {
            switch (reader.Token.Id)
            {
                // IMPLEMENTATION NOTE:
                // For the entire switch statement, any other casts that need to be made for various integers below are the ids (uints) of the C# tokens below that represent
                // these six characters: {([<}]>)]
                // Can be found in the generated classes that derive from CSharpLanguage, they have constants that can be looked up

                case 10002: // {
                case 10004: // (
                case 10006: // [
                    // Example: with a line indent of 4, tab size 4 and no start delimiter before
                    // it on the line, the result is 8 when a level is added and 4 otherwise.
                    int indentAmount = reader.SnapshotLine.IndentAmount;
                    var braceOffset = reader.Offset;
                    // This could be the beginning of a new indent level. Record the whitespace and directive chars length before the open delimiter so
                    // it works with using blocks, statements that have preprocessor directives (#if, etc. etc).
                    var whitespaceDirectiveLength = GetDirectiveAndWhitespaceLengthOnCurrentLine(snapshotOffset, reader);

                    // Reset where the offset should now be after performing the above calculation
                    reader.Offset = braceOffset;

                    // Add the initial indent and whitespace / directive chars length
                    indentAmount += whitespaceDirectiveLength;

                    // We should add a new indent level, because this token opens us onto a new one, unless a close delimiter directly follows it
                    // on the same line, such as "()" or "[]"
                    if (reader.Token.Id == 10002 || !IsCloseTokenNextOnCurrentLine(snapshotOffset, reader))
                    {
                        indentAmount += tabSize;
                    }
                    return indentAmount;

                // Comments carry no nesting, so the scan moves on to the token before them.
                case 10000: // /* */ multi-line comments
                case 10001: // /// XML Comments
                            // We have to keep looking for the end delimiter if we're in a multi-line comment (one that doesn't end on the same line it starts
                            // on), which means that we should look behind for tokens until we find one that isn't one of those delimiters
                    if (reader.GoToPreviousToken())
                    {
                        continue;
                    }

                    // No more tokens were found behind us
                    keepSearching = false;
                    // Reached only when no token exists before the comments. Execution then falls
                    // through to the previous-line rule below.
                    break;

                default:
                    // If we find we aren't inside of a brace already (like above), then we should just base the indent level we are at on the whitespace of the previous line, AND whatever
                    // preprocessor directive chars there are before the last code token (plus whitespace after the last token of the preprocessor statement necessarily) to support the new
                    // #region and #endregion directives
                    return reader.SnapshotLine.IndentAmount + GetDirectiveAndWhitespaceLengthOnCurrentLine(snapshotOffset, reader);
            }
        }

        // If we get here, indicates we are not inside of a delimited region in a C# document. No braces were found!
        // We should use the same line indent amount as the previous line whatever it was. Note: Reader reference is being reused, so going backwards
        // here...
        int curLineIndex = Math.Max(0, snapshotOffset.Line.Index - 1);
        return reader.Snapshot.Lines[curLineIndex].IndentAmount;
    }

    /// <summary>
    /// Gets the Biml indent amount for the given location
    /// </summary>
    /// <param name="snapshotOffset">Snapshot offset where change is taking place</param>
    /// <param name="reader">Text snapshot reader that has tokens in Biml lexical scope</param>
    /// <param name="tabSize">The editor tab size</param>
    /// <returns></returns>
    private static int GetBimlIndent(TextSnapshotOffset snapshotOffset, ITextSnapshotReader reader, int tabSize)
    {
        // Basic algorithm is to ->
        // 1. Easy cases
        //      a. Line currently nested under a command or layer agent, use snapshot indent of snapshot line containing command or layer agent start tag content
        //      b. Else, use line behind us
        // 2. Line nested within an element (not layer agent or command) go back token by token until we find one, use snapshot indent of snapshot line containing element start tag

        // By default, always have the indent be the same as the line behind us
        var behindLineIndex = Math.Max(0, snapshotOffset.Line.Index - 1);

        // The scan only considers tokens before the change offset, and the nearest match wins. An
        // element start (12008) adds one tab size, so indent 8 with tab 4 gives 12. A "/>" or
        // token 12017 keeps the indent of its own line.
        reader.Offset = (int)snapshotOffset;
        if (!reader.IsAtTokenStart)
        {
            reader.GoToCurrentTokenStart();
        }

        while (reader.GoToPreviousToken())
        {
            if (reader.Token.Id == 12017 || (reader.Token.Id == 12008 && reader.TokenText == "/>"))
            {
                // Easy case, we found a layer agent (< >) or a command (<# #>) (or command / element closing tag before we could nest anywhere else
                return reader.SnapshotLine.IndentAmount;
            }

            if (reader.Token.Id == 12008)
            {
                // We found an element that we could nest under, go tabSize (usually 4) spaces to the right for the indent
                return reader.SnapshotLine.IndentAmount + tabSize;
            }
        }

        return reader.Snapshot.Lines[behindLineIndex].IndentAmount;
    }

    /// <summary>
    /// Gets the length (in characters) of directives and whitespace wherever possible before the first C# token on the current line.
    /// Can be used, for example, so that using and #region statements indent correctly
    /// </summary>
    /// <param name="snapshotOffset">Snapshot offset where change is taking place</param>
    /// <param name="reader">Text snapshot reader that has tokens in C# lexical scope</param>
    /// <returns></returns>
    private static int GetDirectiveAndWhitespaceLengthOnCurrentLine(TextSnapshotOffset snapshotOffset, ITextSnapshotReader reader)
    {
        // Move to the first token on the current line (not counting the token we are currently on whatever it is)
        while (reader.GoToPreviousToken() && snapshotOffset.Line.Index == reader.SnapshotLine.Index)
        {
            // Look for only the BimlScript start delimiter
            if (reader.Token.Key == "BimlScriptStartDelimiter")
            {
                // Only a start delimiter on the offset's own line counts, and reaching a token on
                // an earlier line returns 0. The reader is left moved, so callers must restore it.
                // Example: a delimiter of length 2 followed by a 10000 token of length 10 gives
                // 12.
                int whitespaceDirectiveLength = reader.Token.Length;
                if (reader.GoToNextToken())
                {
                    // If the next token is C# (probably a directive) add its length to the initial directive start delimiter length (because
                    // we might have shifted the indent amount because of it, unlikely scenario, but it could happen)
                    if (reader.Token.Id == 10000) // C# code token
                    {
                        whitespaceDirectiveLength += reader.Token.Length;
                    }

                    return whitespaceDirectiveLength;
                }
            }
        }

        // None found
        return 0;
    }

    /// <summary>
    /// Checks to see if there is a closing token ('}', ')', or ']') to the right of the snapshot offset, with no code tokens in-between
    /// </summary>
    /// <param name="snapshotOffset">Snapshot offset where change is taking place</param>
    /// <param name="reader">Text snapshot reader that has tokens in C# lexical scope</param>
    /// <returns></returns>
    private static bool IsCloseTokenNextOnCurrentLine(TextSnapshotOffset snapshotOffset, ITextSnapshotReader reader)
    {
        // Only tokens on the offset's line are examined, so reaching another line or the document
        // end returns false. Tokens with id 10000 are passed over, and any other token ends the
        // check with false.
        while (reader.GoToNextToken() && snapshotOffset.Line.Index == reader.SnapshotLine.Index)
        {
            switch (reader.Token.Id)
            {
                case 10003: // }
                case 10005: // )
                case 10007: // ]
                    return true;

                // Skip C# whitespace and single-line comments / directive statements
                case 10000:
                    break;

                default:
                    return false;
            }
        }

        return false;
    }

    #region IEditorDocumentTextChangeEventSink Members

    /// <summary>
    /// Called after changes are made to the document.
    /// </summary>
    /// <param name="editor">The <see cref="SyntaxEditor"/> that fired the notification.</param>
    /// <param name="e">A <see cref="EditorSnapshotChangedEventArgs"/> that contains the event data.</param>
    public void NotifyDocumentTextChanged(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
    {
        // Determine the lexical scope token behind the caret
        ITextSnapshotReader? reader = e.NewSnapshot.GetReader(e.ChangedSnapshotRange.EndOffset);
        // The scope is read at the end of the changed range, which is just past the inserted text.
        BimlScriptLexicalScope scope = BimlScriptSyntaxLanguage.GetBimlScriptLexicalScope(reader);
        // This runs only after Enter. When the token at the change end is 12016, earlier 12003
        // tokens are skipped. If an element start (12008) is reached, a padded line break is
        // inserted at the change end and the caret is put back at that offset, so it stays above
        // the inserted break.
        if (scope == BimlScriptLexicalScope.Biml &&
            e.TextChange.Type.Key == "Enter") // Only interest us in Enter chars
        {
            // Next, move to the first token on the line of the editor change and find if the START close for Biml is there.
            reader.Offset = e.ChangedSnapshotRange.EndOffset;
            if (reader.Token is not null && reader.Token.Id == 12016) // Biml oper > char
            {
                int behindLineIndex = Math.Max(0, e.ChangedSnapshotRange.StartLine.Index);
                int behindLineIndentAmount = reader.Snapshot.Lines[behindLineIndex].IndentAmount;
                // Scan to the previous > and go up until we find the start of the element or layer agent, that is where the code block is
                while (reader.GoToPreviousToken())
                {
                    if (reader.Token.Id == 12008) // Biml element start
                    {
                        // We have to cancel out the operation because it hasn't properly completed yet (the > char plus whatever indent amount we had)
                        editor.Document.InsertText(ActiproSoftware.Text.TextChangeTypes.AutoFormat, e.ChangedSnapshotRange.EndOffset, "\n".PadRight(behindLineIndentAmount + 1, ' '));
                        editor.ActiveView.Selection.StartOffset = e.ChangedSnapshotRange.EndOffset;
                    }
                    else if (reader.Token.Id != 12003) // Cdata element start
                    {
                        break;
                    }
                }
            }
        }

        // If we are in a C# code block when they are typing:
        if (scope == BimlScriptLexicalScope.DotNet &&
            e.TextChange.Type.Key == "Enter") // Only interest us in Enter chars
        {
            // Next, move to the first token on the line of the editor change and find if the START close for C# is there.
            reader.Offset = e.ChangedSnapshotRange.EndOffset;
            // This mirrors the Biml branch using "}" and "{", passing over whitespace (10000) and
            // comment (10001) tokens between them.
            if (reader.Token is not null && reader.Token.Id == 10003) // C# '}'
            {
                int behindLineIndex = Math.Max(0, e.ChangedSnapshotRange.StartLine.Index);
                int behindLineIndentAmount = reader.Snapshot.Lines[behindLineIndex].IndentAmount;
                // Scan to the previous } and go up until we find the start of the block, that is where the code block is
                while (reader.GoToPreviousToken())
                {
                    if (reader.Token.Id == 10002) // C# '{'
                    {
                        // We have to cancel out the operation because it hasn't properly completed yet (the } char plus whatever indent amount we had)
                        editor.Document.InsertText(ActiproSoftware.Text.TextChangeTypes.AutoFormat, e.ChangedSnapshotRange.EndOffset, "\n".PadRight(behindLineIndentAmount + 1, ' '));
                        editor.ActiveView.Selection.StartOffset = e.ChangedSnapshotRange.EndOffset;
                    }
                    else if (reader.Token.Id != 10000 && // Whitespace
                             reader.Token.Id != 10001) // Comments
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called before changes are made to the document.
    /// </summary>
    /// <param name="editor">The <see cref="SyntaxEditor"/> that fired the notification.</param>
    /// <param name="e">A <see cref="EditorSnapshotChangedEventArgs"/> that contains the event data.</param>
    public void NotifyDocumentTextChanging(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangingEventArgs e)
    {
    }
    #endregion
}
#endregion
