/*
 * Reformats a range of BimlScript text in one pass over its tokens, collecting deletions and
 * insertions into a single AutoFormat text change that is applied at the end. Whitespace directly
 * after a tag end, and between "#>" and a following tag or nugget, is deleted. A newline plus
 * indentation is inserted before nested start tags, end tags that follow a tag, processing
 * instructions, and nuggets holding a single operator. A running indent level rises at each start
 * tag and falls at end tags and at "/>". Tokens are recognised by fixed ids, plus keys for the
 * BimlScript delimiters.
 */
using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Utility;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public class BimlScriptTextFormatter : ITextFormatter
    {
        /// <summary>
        /// BimlScript start and end delimiters both have id 0, so the helpers below tell them apart
        /// by key.
        /// </summary>
        private const int DelimiterTokenId = 0;
        private const int CodeWhitespaceTokenId = 10000;
        private const int CodeOperatorTokenId = 10003;
        private const int WhitespaceTokenId = 12003;
        private const int StartTagStartTokenId = 12007;
        private const int StartTagEndTokenId = 12008;
        private const int EndTagStartTokenId = 12016;
        private const int EndTagEndTokenId = 12017;
        private const int ProcessingInstructionStartTokenId = 12019;
        private const int ProcessingInstructionEndTokenId = 12020;

        public void Format(TextSnapshotRange snapshotRange)
        {
            var snapshot = snapshotRange.Snapshot;

            if (snapshot == null)
            {
                return;
            }

            ITextSnapshotReader reader = snapshot.GetReader(snapshotRange.StartOffset);
            var document = snapshot.Document as ICodeDocument;

            if (document == null)
            {
                return;
            }
            
            int tabSize = document.TabSize;

            // The selection is kept, and all queued edits take effect together when Apply is
            // called.
            var textChangeOptions = new ActiproSoftware.Text.Implementation.TextChangeOptions();
            textChangeOptions.OffsetDelta = ActiproSoftware.Text.TextChangeOffsetDelta.SequentialOnly;
            textChangeOptions.RetainSelection = true;
            var textChange = document.CreateTextChange(TextChangeTypes.AutoFormat, 
                textChangeOptions) as ITextChange;

            // These track the last token that was not deleted, so removed whitespace never becomes
            // the prior token.
            int priorTokenId = -1;
            var priorTokenKey = String.Empty;
            // Example with tabSize 4 and tabs converted to spaces: "<A>  <B/></A>" becomes "<A>\n
            // <B/>\n</A>". The spaces after "<A>" are deleted, "<B" gets one level of indent, "/>"
            // drops the level back to 1, and "</A" drops it to 0 with a newline.
            int indentLevel = 0;

            while (reader.Token != null && reader.Offset < snapshotRange.EndOffset)
            {
                // Looked up for every token, but only used by the "#>" whitespace rule.
                var tokenAfterText = GetNextNonWhiteSpaceToken(reader);
                int tokenAfterTextId = tokenAfterText != null ? tokenAfterText.Id : -1;

                // Delete any white space directly after the end of a tag
                if (reader.Token.Id == WhitespaceTokenId
                    && (priorTokenId == StartTagEndTokenId
                        || priorTokenId == EndTagEndTokenId
                        || priorTokenId == ProcessingInstructionEndTokenId)
                    )
                {
                    textChange.DeleteText(reader.Token.TextRange);
                }
                // Delete any white space between "#>" and the start of a tag or a code block
                else if ((reader.Token.Id == WhitespaceTokenId
                          && (IsTokenBimlScriptEndDelimiter(priorTokenId, priorTokenKey)
                              && (tokenAfterTextId == StartTagStartTokenId
                                  || tokenAfterTextId == EndTagStartTokenId
                                  || tokenAfterTextId == ProcessingInstructionStartTokenId
                                  || IsTokenBimlScriptStartDelimiter(tokenAfterText))
                          )))
                {
                    textChange.DeleteText(reader.Token.TextRange);
                }
                else
                {
                    var indentText = String.Empty;

                    if (reader.Token.Id == StartTagStartTokenId)
                    {
                        // The first top-level start tag gets no newline unless it follows a
                        // processing instruction or "#>".
                        if (indentLevel > 0
                            || priorTokenId == ProcessingInstructionEndTokenId
                            || IsTokenBimlScriptEndDelimiter(priorTokenId, priorTokenKey))
                        {
                            indentText += "\n" + StringHelper.GetIndentText(document.AutoConvertTabsToSpaces, tabSize, indentLevel * tabSize);
                        }

                        indentLevel += 1;
                    }
                    else if (reader.Token.Id == EndTagStartTokenId)
                    {
                        // Clamped at zero so that extra end tags never make the level negative.
                        indentLevel = Math.Max(0, indentLevel - 1);

                        if (priorTokenId == StartTagEndTokenId
                            || priorTokenId == EndTagEndTokenId
                            || priorTokenId == ProcessingInstructionEndTokenId)
                        {
                            indentText = "\n" + StringHelper.GetIndentText(document.AutoConvertTabsToSpaces, tabSize, indentLevel * tabSize);
                        }
                    }
                    else if (reader.Token.Id == ProcessingInstructionStartTokenId)
                    {
                        indentText += "\n" + StringHelper.GetIndentText(document.AutoConvertTabsToSpaces, tabSize, indentLevel * tabSize);
                    }
                    else if (reader.Token.Id == StartTagEndTokenId)
                    {
                        // A self-closing tag undoes the increment made at its start tag.
                        if (reader.TokenText == "/>")
                        {
                            indentLevel = Math.Max(0, indentLevel - 1);
                        }
                    }
                    else if (IsBimlScriptCloseCurlyBrace(reader))
                    {
                        indentText += "\n" + StringHelper.GetIndentText(document.AutoConvertTabsToSpaces, tabSize, indentLevel * tabSize);
                    }

                    // Inserts an empty string when no rule applied.
                    textChange.InsertText(reader.Token.StartOffset, indentText);

                    priorTokenId = reader.Token.Id;
                    priorTokenKey = reader.Token.Key;
                }

                reader.GoToNextToken();
            }

            textChange.Apply();
        }

        /// <summary>
        /// True when the current token is a start delimiter followed, skipping code whitespace, by
        /// one code operator token and then an end delimiter. The reader offset is restored
        /// afterwards so the caller's walk continues from the same place.
        /// </summary>
        private static bool IsBimlScriptCloseCurlyBrace(ITextSnapshotReader reader)
        {
            var originalOffset = reader.Offset;

            var isMatched = false;
            if (IsTokenBimlScriptStartDelimiter(reader.Token))
            {
                GoPastTokensWithId(reader, CodeWhitespaceTokenId);

                if (reader.Token != null && reader.Token.Id == CodeOperatorTokenId)
                {
                    GoPastTokensWithId(reader, CodeWhitespaceTokenId);
                    isMatched = IsTokenBimlScriptEndDelimiter(reader.Token);
                }
            }

            reader.Offset = originalOffset;

            return isMatched;
        }

        public static bool IsTokenBimlScriptStartDelimiter(IToken token)
        {
            return token != null
                       && token.Id == DelimiterTokenId
                       && (token.Key == "BimlScriptStartDelimiter");
        }

        public static bool IsTokenBimlScriptEndDelimiter(IToken token)
        {
            return token != null && IsTokenBimlScriptEndDelimiter(token.Id, token.Key);
        }

        private static bool IsTokenBimlScriptEndDelimiter(int tokenId, string tokenKey)
        {
            return tokenId == DelimiterTokenId && tokenKey == "BimlScriptEndDelimiter";
        }

        /// <summary>
        /// Returns the first token after the current one that is not XML whitespace, or null at the
        /// end of the text, then restores the reader offset.
        /// </summary>
        private static IToken GetNextNonWhiteSpaceToken(ITextSnapshotReader reader)
        {
            var originalOffset = reader.Offset;

            GoPastTokensWithId(reader, WhitespaceTokenId);
            
            var newToken = reader.Token;
            reader.Offset = originalOffset;

            return newToken;
        }

        /// <summary>
        /// Always advances at least one token, even when the current token does not have the id,
        /// then keeps skipping while the tokens match it.
        /// </summary>
        private static void GoPastTokensWithId(ITextSnapshotReader reader, int tokenId)
        {
            do
            {
                reader.GoToNextToken();
            } while (reader.Token != null && reader.Token.Id == tokenId);
        }
    }
}
