/*
 * Marks file paths in the editor as hyperlinks, but only when they resolve to a file that exists
 * on disk. GetTags reads the lexer's token tags through an aggregator created once per document.
 * It tags two kinds of tokens. The first is a token with id 990036 that has one of three given ids
 * three tokens earlier. The second is a string or tick literal passed directly as the argument of
 * a CallBimlScript macro. EscapeStringChars is a separate static helper that turns backslash
 * escapes into literal characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Tagging.Implementation;
using Ixvatro.Utility.Files;
using System.Reflection;
using System.IO;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths
{
    class FilePathHyperlinkTagger : TaggerBase<FilePathHyperlinkTag>
    {
        private readonly ITagAggregator<ITokenTag> _tokenTagAggregator;

        public FilePathHyperlinkTagger(ICodeDocument document) : base("FilePathHyperlinkTagger", null, document, true)
        {
            // Created once and reused by every GetTags call, so each call only queries token tags
            // and does not build a new aggregator.
            this._tokenTagAggregator = document.CreateTagAggregator<ITokenTag>();
        }

        public override IEnumerable<TagSnapshotRange<FilePathHyperlinkTag>> GetTags(NormalizedTextSnapshotRangeCollection snapshotRanges, object parameter)
        {
            foreach (var snapshotRange in snapshotRanges)
            {
                // A zero-length range holds no tokens, so it is skipped before the aggregator is
                // queried.
                if (!snapshotRange.IsZeroLength)
                {
                    var tokenTags = _tokenTagAggregator.GetTags(new[] { snapshotRange });
                    if (tokenTags != null)
                    {
                        foreach (var tagSnapshotRange in tokenTags)
                        {
                            var tokenTag = tagSnapshotRange.Tag;
                            if (tokenTag != null && tokenTag.Token != null)
                            {
                                var text = tagSnapshotRange.SnapshotRange.Text;
                                // The tag range and the unescaping step below differ between these
                                // two literal kinds.
                                var isString = tokenTag.Token.Id == BimlScriptLexer.String;
                                var isTick = tokenTag.Token.Id == BimlScriptLexer.Tick;

                                if (tokenTag.Token.Id == 990036)
                                {
                                    var reader = snapshotRange.Snapshot.GetReader(tokenTag.Token.StartOffset);
                                    // The reader steps back three tokens from the start of the
                                    // current token, and the id found there decides whether the
                                    // token text is treated as a path.
                                    reader.GoToPreviousToken(3);
                                    if (reader.Token.Id == 990042 || reader.Token.Id == 990014 || reader.Token.Id == 990016)
                                    {
                                        // The raw token text is resolved without removing
                                        // delimiters, and the document's directory and the
                                        // executing assembly are passed to the resolver.
                                        var resolvedPath = PathResolver.GetAmbiguousFilePath(
                                            null,
                                            System.IO.Path.GetDirectoryName(snapshotRange.Snapshot.Document.FileName),
                                            Assembly.GetExecutingAssembly(),
                                            null,
                                            text,
                                            null);

                                        if (File.Exists(resolvedPath))
                                        {
                                            // This tag spans the whole token text range.
                                            yield return new TagSnapshotRange<FilePathHyperlinkTag>(
                                                new TextSnapshotRange(snapshotRange.Snapshot, tokenTag.Token.TextRange),
                                                new FilePathHyperlinkTag(resolvedPath));
                                        }
                                    }
                                }
                                else if ((isString || isTick) && text.Length > 2)
                                {
                                    var reader = snapshotRange.Snapshot.GetReader(tokenTag.Token.StartOffset);

                                    // Skip backwards to first token that is not trivial
                                    reader.GoToPreviousToken(i => i.Id != BimlScriptLexer.Trivia);

                                    // Should be a function invocation grouping token
                                    if (reader.Token.Id == BimlScriptLexer.LParen)
                                    {
                                        // Skip backwards to first token that is not trivial
                                        reader.GoToPreviousToken(i => i.Id != BimlScriptLexer.Trivia);

                                        // Should be a function name
                                        if (reader.Token.Id == BimlScriptLexer.BimlScriptMacroName && reader.TokenText == "CallBimlScript")
                                        {
                                            int offset;
                                            string path;
                                            if (isString)
                                            {
                                                // An odd number of backslashes means at least one is
                                                // not part of a doubled pair, so the token is
                                                // skipped.
                                                var totalSlashCount = text.Count(i => i == '\\');
                                                if (totalSlashCount % 2 != 0)
                                                {
                                                    continue;
                                                }

                                                text = text.Replace("\\\\", "\\");
                                                var newSlashCount = text.Count(i => i == '\\');
                                                // This rejects backslashes that are not adjacent
                                                // pairs. For example, a\b\c has 2 backslashes but 0
                                                // pairs, so 2 / 2 = 1 does not equal the 2 left, and
                                                // the token is skipped.
                                                if (totalSlashCount / 2 != newSlashCount)
                                                {
                                                    continue;
                                                }

                                                // This drops the first and last character of the
                                                // unescaped text. The tag offset is still taken from
                                                // the token, so the tag covers the escaped source
                                                // text.
                                                text = text.Substring(1, text.Length - 2);
                                                offset = tokenTag.Token.StartOffset + 1;
                                            }
                                            else
                                            {
                                                // Tick literals drop their first two characters and
                                                // their last one, and no backslash handling is
                                                // applied to them.
                                                text = text.Substring(2, text.Length - 3);
                                                offset = tokenTag.Token.StartOffset + 2;
                                            }

                                            path = PathResolver.GetAmbiguousFilePath(
                                                null,
                                                System.IO.Path.GetDirectoryName(snapshotRange.Snapshot.Document.FileName),
                                                Assembly.GetExecutingAssembly(),
                                                null,
                                                text,
                                                null);

                                            if (File.Exists(path))
                                            {
                                                // The range runs from just after the opening
                                                // delimiter to one character before the token's end,
                                                // which leaves the closing delimiter out of the
                                                // link.
                                                yield return new TagSnapshotRange<FilePathHyperlinkTag>(
                                                    new TextSnapshotRange(snapshotRange.Snapshot, offset, tokenTag.Token.EndOffset - 1),
                                                    new FilePathHyperlinkTag(path));
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interprets escape sequences and converts them to literals.
        /// </summary>
        /// <example>\n returns an unescaped new line character</example>
        /// <param name="txt">The text to convert</param>
        /// <returns>A copy of the input with escape sequences interpreted</returns>
        public static string EscapeStringChars(string txt)
        {
            // A null or empty input is returned as it is.
            if (String.IsNullOrEmpty(txt))
            {
                return txt;
            }

            var output = new System.Text.StringBuilder(txt.Length);
            var cur = 0;

            // Walk through all escape sequences in the string
            while (cur < txt.Length)
            {
                // look for next escape char and interpret it, if we find it
                var offset = txt.IndexOf('\\', cur);

                // When a backslash is the last character, it is copied as a literal instead of
                // starting an escape.
                if (offset < 0 || offset == txt.Length - 1)
                {
                    // didnt find it or it was the last char so we are done
                    offset = txt.Length;
                }

                // Append this segment of including the escape char
                output.Append(txt, cur, offset - cur);

                if (offset >= txt.Length)
                {
                    // we are done
                    break;
                }

                // This index is always in range, because a backslash in the last position was
                // already treated as the end of the text.
                switch (txt[offset + 1])
                {
                    case 'n':
                        output.Append('\n');
                        break;
                    case 'r':
                        output.Append('\r');
                        break;
                    case 't':
                        output.Append('\t');
                        break;
                    case '\\':
                        output.Append('\\');
                        break;
                    default:
                        // Only \n, \r, \t and \\ are accepted, and any other escape throws instead
                        // of being kept as typed.
                        throw new InvalidOperationException("Unrecognized escape sequence");
                }

                // The backslash and the escape character are both consumed. For example, a\tb
                // produces a, then a tab, then b.
                cur = offset + 2;
            }

            return output.ToString();
        }

    }
}
