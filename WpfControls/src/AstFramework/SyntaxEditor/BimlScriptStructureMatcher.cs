/*
 * Finds the partner of the delimiter at the caret in a BimlScript editor, where script delimiters,
 * XML markup and C# tokens share one token stream. Match tries several kinds in a fixed order:
 * script start delimiters, XML delimiter pairs and tags, then CDATA ends, multiline comments and
 * script end delimiters. If none match, it falls back to the base class's bracket matching. Every
 * helper works on the one snapshot reader created in Match and moves it only when the token it
 * checks is of the kind it handles. Each success comes back as a result set of highlighted ranges
 * with navigation offsets.
 */
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    using System;
    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Analysis.Implementation;
    using ActiproSoftware.Text.Analysis;
    using ActiproSoftware.Text.Lexing;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;

    /// <summary>
    /// Extends the base bracket matcher with BimlScript delimiters, XML constructs and C# block
    /// comments.
    /// </summary>
    public class BimlScriptStructureMatcher : StructureMatcher
    {
        /// <summary>
        /// Points the base class's brace, parenthesis and square bracket ids at the C# lexer's
        /// token types, so that base.Match at the end of Match pairs those brackets in this token
        /// stream.
        /// </summary>
        public BimlScriptStructureMatcher()
        {
            CloseCurlyBraceTokenId = (int)CSharpTokenType.CloseCurlyBrace;
            CloseParenthesisTokenId = (int)CSharpTokenType.CloseParenthesis;
            CloseSquareBraceTokenId = (int)CSharpTokenType.CloseSquareBrace;
            OpenCurlyBraceTokenId = (int)CSharpTokenType.OpenCurlyBrace;
            OpenParenthesisTokenId = (int)CSharpTokenType.OpenParenthesis;
            OpenSquareBraceTokenId = (int)CSharpTokenType.OpenSquareBrace;
        }

        public override IStructureMatchResultSet Match(TextSnapshotOffset snapshotOffset, IStructureMatchOptions options)
        {
            // A deleted offset is refused before any reader is created.
            if (snapshotOffset.IsDeleted)
                throw new ArgumentNullException("snapshotOffset");
            // The reader starts on the token at the caret offset, and its buffer options set how
            // many tokens it loads at first and on each later load during the forward and backward
            // searches.
            ITextSnapshotReader reader = snapshotOffset.Snapshot.GetReader(snapshotOffset.Offset);
            reader.Options.DefaultTokenLoadBufferLength = 250;
            reader.Options.InitialTokenLoadBufferLength = 4;

            IToken token = reader.Token;
            if (token != null)
            {
                IStructureMatchResultSet resultSet;
                // Null when the caret token is not mergeable, which makes the keyed TryMatch
                // return false at once.
                IMergableToken mergeableToken = token as IMergableToken;

                // A script start delimiter at the caret is paired by searching forward for a token
                // whose key is the end-delimiter key, since these tokens are told apart by string
                // key rather than by id.
                if (TryMatch(reader, mergeableToken, "BimlScriptStartDelimiter", "BimlScriptEndDelimiter", true, out resultSet))
                    return resultSet;

                if (TryMatchXmlDelimiters(reader, token, out resultSet))
                    return resultSet;

                // When the caret sits exactly at a token start, the token that ends there is
                // checked instead, so a caret placed just after a closing delimiter still matches.
                // A multiline comment is kept as is, because TryMatchMultilineComment tests the
                // caret against both ends of the comment itself.
                if (token.Id != (int)CSharpTokenType.MultilineComment && reader.IsAtTokenStart)
                    token = reader.ReadTokenReverse();

                // Only the backward direction is tried here, because a CDATA start under the caret
                // was already handled by TryMatchXmlDelimiters.
                if (TryMatch(reader, token, (int)CSharpTokenType.EndXmlCData, (int)CSharpTokenType.BeginXmlCData, false, out resultSet))
                    return resultSet;

                if (TryMatchMultilineComment(snapshotOffset, token, reader, out resultSet))
                    return resultSet;

                // Cast again because token may now be the one before the caret.
                mergeableToken = token as IMergableToken;
                if (TryMatch(reader, mergeableToken, "BimlScriptEndDelimiter", "BimlScriptStartDelimiter", false, out resultSet))
                    return resultSet;
            }

            // Braces, parentheses and square brackets are left to the base class, using the ids
            // set in the constructor.
            return base.Match(snapshotOffset, options);
        }

        /// <summary>
        /// Tries each begin/end pair in a fixed order and then tags, and the first pair in which
        /// the token is the begin or the end wins. Each pair is tried forward from its begin, then
        /// backward from its end.
        /// </summary>
        private static bool TryMatchXmlDelimiters(ITextSnapshotReader reader, IToken token, out IStructureMatchResultSet match)
        {
            if (TryMatch(reader, token, (int)CSharpTokenType.BeginXmlCData, (int)CSharpTokenType.EndXmlCData, out match))
                return true;
            if (TryMatch(reader, token, (int)CSharpTokenType.BeginXmlComment, (int)CSharpTokenType.EndXmlComment, out match))
                return true;
            if (TryMatch(reader, token, (int)CSharpTokenType.BeginXmlDoctype, (int)CSharpTokenType.EndXmlDoctype, out match))
                return true;
            if (TryMatch(reader, token, (int)CSharpTokenType.BeginXmlPI, (int)CSharpTokenType.EndXmlPI, out match))
                return true;
            if (TryMatch(reader, token, (int)CSharpTokenType.BeginXmlWhitespace, (int)CSharpTokenType.EndXmlWhitespace, out match))
                return true;
            if (TryMatchXmlTags(reader, token, out match))
                return true;
            match = null;
            return false;
        }

        /// <summary>
        /// Highlights the two-character opener and closer of a C# block comment when the caret is
        /// on or next to either. Example: a comment token from offset 10 to 20 gives isFirst for
        /// offsets 10 through 12 and isSecond for offsets 18 through 20.
        /// </summary>
        private static bool TryMatchMultilineComment(TextSnapshotOffset snapshotOffset, IToken token, ITextSnapshotReader reader, out IStructureMatchResultSet match)
        {
            if (token != null && token.Id == (int)CSharpTokenType.MultilineComment)
            {
                bool isFirst = (snapshotOffset.Offset <= token.StartOffset + 2);
                bool isSecond = (snapshotOffset.Offset >= token.EndOffset - 2);

                if (isFirst || isSecond)
                {
                    string tokenText = reader.TokenText;
                    // A length of at least 4 keeps the opener and closer ranges from overlapping,
                    // and the closing-text check leaves an unterminated comment unmatched.
                    if ((token.Length >= 4) && (tokenText.EndsWith(@"*/", StringComparison.Ordinal)))
                    {
                        StructureMatchResultCollection resultCollection =
                            new StructureMatchResultCollection()
                            {
                                new StructureMatchResult(
                                    new TextSnapshotRange(reader.Snapshot, token.StartOffset, token.StartOffset + 2))
                                {
                                    // IsSource marks the end the caret is on, and when the caret
                                    // qualifies for both ends the opener wins. Navigation goes to
                                    // the comment start from the opener and to the comment end
                                    // from the closer.
                                    IsSource = isFirst,
                                    NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.StartOffset)
                                },
                                new StructureMatchResult(
                                    new TextSnapshotRange(reader.Snapshot, token.EndOffset - 2, token.EndOffset))
                                {
                                    IsSource = !isFirst,
                                    NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.EndOffset)
                                }
                            };

                        match = new StructureMatchResultSet(resultCollection);
                        return true;
                    }
                }
            }
            match = null;
            return false;
        }

        /// <summary>
        /// Pairs a mergeable token by key. If its key equals thisKey, the reader searches forward
        /// or backward for a token whose key is matchKey, and the first one found ends the search,
        /// so nesting is not counted. The found token becomes the first result and the original
        /// token the second, whichever the direction.
        /// </summary>
        private static bool TryMatch(ITextSnapshotReader reader, IMergableToken mergeableToken, string thisKey, string matchKey, bool lookForward, out IStructureMatchResultSet match)
        {
            if (mergeableToken != null && mergeableToken.Key == thisKey)
            {
                bool success;
                if (lookForward)
                    success = reader.GoToNextTokenWithKey(matchKey);
                else
                    success = reader.GoToPreviousTokenWithKey(matchKey);

                if (success)
                {
                    IToken startToken = reader.Token;
                    StructureMatchResultCollection resultCollection =
                        new StructureMatchResultCollection()
                        {
                            new StructureMatchResult(
                                new TextSnapshotRange(reader.Snapshot, startToken.StartOffset, startToken.StartOffset + startToken.Length))
                            {
                                NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, startToken.StartOffset)
                            },
                            new StructureMatchResult(
                                new TextSnapshotRange(reader.Snapshot, mergeableToken.EndOffset - mergeableToken.Length, mergeableToken.EndOffset))
                            {
                                NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, mergeableToken.EndOffset)
                            }
                        };

                    match = new StructureMatchResultSet(resultCollection);
                    return true;
                }
            }
            match = null;
            return false;
        }

        /// <summary>
        /// Tries the token as an opener searching forward first, then as a closer searching
        /// backward.
        /// </summary>
        private static bool TryMatch(ITextSnapshotReader reader, IToken token, int startId, int endId, out IStructureMatchResultSet match)
        {
            if (TryMatch(reader, token, startId, endId, true, out match))
                return true;
            if (TryMatch(reader, token, endId, startId, false, out match))
                return true;
            match = null;
            return false;
        }

        /// <summary>
        /// Same scheme as the keyed overload, but compared by token id. The first token with
        /// matchId ends the search, and the reader is left on it.
        /// </summary>
        private static bool TryMatch(ITextSnapshotReader reader, IToken token, int thisId, int matchId, bool lookForward, out IStructureMatchResultSet match)
        {
            if (token != null && token.Id == thisId)
            {
                bool success;
                if (lookForward)
                    success = reader.GoToNextTokenWithId(matchId);
                else
                    success = reader.GoToPreviousTokenWithId(matchId);

                if (success)
                {
                    IToken startToken = reader.Token;
                    StructureMatchResultCollection resultCollection =
                        new StructureMatchResultCollection()
                        {
                            new StructureMatchResult(
                                new TextSnapshotRange(reader.Snapshot, startToken.StartOffset, startToken.StartOffset + startToken.Length))
                            {
                                NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, startToken.StartOffset)
                            },
                            new StructureMatchResult(
                                new TextSnapshotRange(reader.Snapshot, token.EndOffset - token.Length, token.EndOffset))
                            {
                                NavigationSnapshotOffset = new TextSnapshotOffset(reader.Snapshot, token.EndOffset)
                            }
                        };

                    match = new StructureMatchResultSet(resultCollection);
                    return true;
                }
            }
            match = null;
            return false;
        }

        /// <summary>
        /// Matches an XML element's start tag with its end tag, or a self-closing tag with itself.
        /// From a start-tag token it reads the start tag's parts, then scans forward with depth
        /// counting for the matching end tag. From an end-tag token it reads the end tag, then
        /// scans backward for the matching start tag.
        /// </summary>
        private static bool TryMatchXmlTags(ITextSnapshotReader reader, IToken token, out IStructureMatchResultSet match)
        {
            bool foundStartTag = false;
            bool foundEndTag = false;
            TextSnapshotRange startRange = new TextSnapshotRange();
            TextSnapshotRange middleRange = new TextSnapshotRange();
            TextSnapshotRange endRange = new TextSnapshotRange();

            bool isSelfClosingTag;
            // startRange covers the tag's begin and middle tokens, while middleRange receives only
            // the tag's closing token.
            if (GetStartTagRanges(reader, token, (int)CSharpTokenType.StartXmlTagBegin, (int)CSharpTokenType.StartXmlTagMiddle, (int)CSharpTokenType.StartXmlTagEnd, 
				out startRange, out middleRange, out isSelfClosingTag))
            {
                foundStartTag = true;
                if (isSelfClosingTag)
                {
                    foundEndTag = true;
                    // A self-closing tag has no separate end tag, so its own closing token doubles
                    // as the end.
                    endRange = middleRange;
                }
                else
                {
                    // GetStartTagRanges left the reader on one of the start tag's tokens. The
                    // forward scan begins after it and, on success, stops on the end tag's closing
                    // token, which GetEndTagRange then treats as its endId case.
                    if (FindMatchingEndTag(reader))
                    {
                        if (GetEndTagRange(reader, reader.Token, (int)CSharpTokenType.EndXmlTagBegin, (int)CSharpTokenType.EndXmlTagMiddle, (int)CSharpTokenType.EndXmlTagEnd, out endRange))
                        {
                            foundEndTag = true;
                        }
                    }
                }
            }
            else
            {
                // The token is not part of a start tag, so it is tried as part of an end tag, and
                // the matching start tag is searched for backward from there.
                if (GetEndTagRange(reader, token, (int)CSharpTokenType.EndXmlTagBegin, (int)CSharpTokenType.EndXmlTagMiddle, (int)CSharpTokenType.EndXmlTagEnd, out endRange))
                {
                    foundEndTag = true;
                    if (FindMatchingStartTag(reader))
                    {
                        if (GetStartTagRanges(reader, reader.Token, (int)CSharpTokenType.StartXmlTagBegin, (int)CSharpTokenType.StartXmlTagMiddle, (int)CSharpTokenType.StartXmlTagEnd, out startRange, out middleRange, out isSelfClosingTag))
                        {
                            foundStartTag = true;
                        }
                    }
                }
            }

            if (foundStartTag && foundEndTag)
            {
                StructureMatchResultCollection resultCollection =
                    new StructureMatchResultCollection()
                    {
                        new StructureMatchResult(startRange),
                    };

                // Each character between the end of startRange and the start of the closing token
                // gets its own one-character result with no edges. Example: with startRange ending
                // at 14 and the closing token starting at 30, results are added for offsets 14
                // through 29.
                for (int i = startRange.EndOffset; i < middleRange.StartOffset; i++)
                {
                    resultCollection.Add(
                        new StructureMatchResult(
                        new TextSnapshotRange(reader.Snapshot, i, i + 1))
                        {
                            MatchEdges = StructureMatchEdges.None
                        });
                }

                // The closing token and the end range are both marked with start edges only.
                resultCollection.Add(
                    new StructureMatchResult(middleRange) { MatchEdges = StructureMatchEdges.Start });

                resultCollection.Add(new StructureMatchResult(endRange) { MatchEdges = StructureMatchEdges.Start });
                match = new StructureMatchResultSet(resultCollection);
                return true;
            }

            match = null;
            return false;
        }

        /// <summary>
        /// From any of the end tag's three token kinds, finds the begin and end tokens and returns
        /// one range from the begin's start to the end's end. From the middle token it first
        /// searches back to the begin, then forward from there to the end. If either is missing, it
        /// returns false with an empty range.
        /// </summary>
        private static bool GetEndTagRange(ITextSnapshotReader reader, IToken token, int startId, int middleId, int endId, out TextSnapshotRange range)
        {
            if (token != null)
            {
                if (token.Id == startId || token.Id == middleId || token.Id == endId)
                {
                    IToken start = null;
                    IToken end = null;

                    if (token.Id == startId)
                    {
                        start = token;
                        if (reader.GoToNextTokenWithId(endId))
                        {
                            end = reader.Token;
                        }
                    }
                    else if (token.Id == endId)
                    {
                        end = token;
                        if (reader.GoToPreviousTokenWithId(startId))
                        {
                            start = reader.Token;
                        }
                    }
                    else if (token.Id == middleId)
                    {
                        if (reader.GoToPreviousTokenWithId(startId))
                        {
                            start = reader.Token;
                        }

                        if (reader.GoToNextTokenWithId(endId))
                        {
                            end = reader.Token;
                        }
                    }

                    if (start != null && end != null)
                    {
                        range = new TextSnapshotRange(reader.Snapshot, start.StartOffset, end.EndOffset);
                        return true;
                    }
                }
            }

            range = new TextSnapshotRange();
            return false;
        }

        /// <summary>
        /// From any token of a start tag, finds its begin, middle and closing tokens. One range
        /// runs from the begin's start to the middle's end, and the other covers only the closing
        /// token. All three must be found, or it returns empty ranges and false.
        /// </summary>
        private static bool GetStartTagRanges(ITextSnapshotReader reader, IToken token, int startId, int middleId, int endId, out TextSnapshotRange startRange, out TextSnapshotRange endRange, out bool isSelfClosingTag)
        {
            if (token != null)
            {
                if (token.Id == startId || token.Id == middleId || token.Id == endId)
                {
                    IToken start = null, middle = null, end = null;
                    if (token.Id == startId)
                    {
                        start = token;
                        if (reader.GoToNextTokenWithId(middleId))
                            middle = reader.Token;
                        if (reader.GoToNextTokenWithId(endId))
                            end = reader.Token;
                    }
                    else if (token.Id == endId)
                    {
                        end = token;
                        if (reader.GoToPreviousTokenWithId(middleId))
                            middle = reader.Token;
                        if (reader.GoToPreviousTokenWithId(startId))
                            start = reader.Token;
                    }
                    else if (token.Id == middleId)
                    {
                        middle = token;
                        if (reader.GoToPreviousTokenWithId(startId))
                            start = reader.Token;
                        if (reader.GoToNextTokenWithId(endId))
                            end = reader.Token;
                    }

                    if (start != null && middle != null && end != null)
                    {
                        startRange = new TextSnapshotRange(reader.Snapshot, start.StartOffset, middle.EndOffset);
                        endRange = new TextSnapshotRange(reader.Snapshot, end.StartOffset, end.EndOffset);
                        // A two-character closing token marks a self-closing tag, while a
                        // one-character one leaves the element open.
                        isSelfClosingTag = (end.Length == 2);
                        return true;
                    }
                }
            }
            isSelfClosingTag = false;
            startRange = new TextSnapshotRange();
            endRange = new TextSnapshotRange();
            return false;
        }

        /// <summary>
        /// Reads forward from the token after the reader's position, counting nesting. Each
        /// start-tag begin opens a level, and each end-tag closing token or two-character start-tag
        /// closing token closes one. The first closer at depth zero is the match, and the reader
        /// stays on it. Example: after &lt;a&gt;, the text &lt;b/&gt;&lt;/a&gt; reaches depth 1 at
        /// &lt;b, drops back to 0 at /&gt;, then returns true at the end tag's closer.
        /// </summary>
        private static bool FindMatchingEndTag(ITextSnapshotReader reader)
        {
            int indentCount = 0;
            reader.ReadToken();
            while (reader.Token != null)
            {
                if (reader.Token.Id == (int)CSharpTokenType.StartXmlTagBegin)
                {
                    indentCount++;
                }
                if (reader.Token.Id == (int)CSharpTokenType.EndXmlTagEnd || (reader.Token.Id == (int)CSharpTokenType.StartXmlTagEnd && reader.Token.Length == 2))
                {
                    if (indentCount == 0)
                        return true;
                    indentCount--;
                }
                reader.ReadToken();
            }
            return false;
        }

        /// <summary>
        /// Mirrors FindMatchingEndTag while reading backward: closers raise the depth, and a
        /// start-tag begin either ends the search at depth zero or lowers the depth. Example: from
        /// &lt;/a&gt; in &lt;a&gt;&lt;b/&gt;&lt;/a&gt;, the /&gt; raises the depth to 1, &lt;b
        /// lowers it to 0, and &lt;a is returned. Reaching the snapshot start returns false.
        /// </summary>
        private static bool FindMatchingStartTag(ITextSnapshotReader reader)
        {
            int indentCount = 0;
            reader.ReadTokenReverse();
            while (reader.Token != null)
            {
                if (reader.Token.Id == (int)CSharpTokenType.StartXmlTagBegin)
                {
                    if (indentCount == 0)
                        return true;
                    indentCount--;
                }
                if (reader.Token.Id == (int)CSharpTokenType.EndXmlTagEnd || (reader.Token.Id == (int)CSharpTokenType.StartXmlTagEnd && reader.Token.Length == 2))
                {
                    indentCount++;
                }
                reader.ReadTokenReverse();
            }
            return false;
        }
    }
}
