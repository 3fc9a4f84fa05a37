/*
 * Turns template text into an ordered list of segments and directives by pulling tokens from a
 * Tokenizer. FromText creates an empty instance and runs Parse once; Parse turns each content,
 * block, expression, helper or comment token into a TemplateSegment and reads a directive tag in
 * an inner loop that gathers its name and attribute pairs. The single segment list is the only
 * state, and RawSegments, Directives and GetReferencedFileNames all read from it. Malformed
 * directive attributes are reported to the host and parsing continues, while an unexpected
 * tokenizer state throws.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Utility.TextTemplating.Engine.Tokens;

namespace Ixvatro.Utility.TextTemplating.Engine.Parsed
{
    /// <summary>
    /// The segments and directives of a template, in text order, as read by the Tokenizer.
    /// Directives are only collected here; the host's directive processors act on them later.
    /// </summary>
    public class ParsedTemplate
    {
        /// <summary>
        /// Holds segments and directives interleaved in text order; Directives relies on this by
        /// filtering the same list rather than keeping a second one.
        /// </summary>
        private readonly List<ISegment> _segments;

        private ParsedTemplate(ITextTemplatingEngineHost host)
        {
            this.Host = host;
            this._segments = new List<ISegment>();
        }

        public ITextTemplatingEngineHost Host { get; private set; }

        /// <summary>
        /// Every segment and directive in the order it appears in the text.
        /// </summary>
        public IEnumerable<ISegment> RawSegments
        {
            get
            {
                return this._segments;
            }
        }

        public IEnumerable<Directive> Directives
        {
            get
            {
                return this._segments.OfType<Directive>();
            }
        }

        /// <summary>
        /// The file names, as written, of every directive that names a file (include, code and
        /// dependency).
        /// </summary>
        public IEnumerable<string> GetReferencedFileNames()
        {
            // The Attributes dictionary uses the default ordinal comparer, so only a lowercase
            // "file" key matches. Duplicates are kept, so two includes of one file give the name
            // twice. ToList takes a snapshot at call time.
            return (
                from directive in this.Directives
                where directive.Attributes.ContainsKey("file") && !String.IsNullOrWhiteSpace(directive.Attributes["file"])
                select directive.Attributes["file"]).ToList();
        }

        /// <summary>
        /// Locations are reported against the host's TemplateFile.
        /// </summary>
        public static ParsedTemplate FromText(string content, ITextTemplatingEngineHost host)
        {
            // The host's TemplateFile becomes the file name stamped on every Location the
            // tokenizer produces.
            return FromText(content, host, host.TemplateFile);
        }

        /// <summary>
        /// A tag that is never closed throws ParserException.
        /// </summary>
        public static ParsedTemplate FromText(string content, ITextTemplatingEngineHost host, string fileName)
        {
            var template = new ParsedTemplate(host);
            // An exception from Parse propagates, so no partly parsed template is ever returned.
            template.Parse(new Tokenizer(fileName, content));
            return template;
        }

        private void Parse(Tokenizer tokenizer)
        {
            // When a directive ends, the tokenizer has already published the next token, so the
            // outer loop takes it without advancing again.
            bool skip = false;
            // Trace for "<#@ a x="1" #>hi": the inner loop reads DirectiveName a, DirectiveName x,
            // DirectiveValue 1 and Directive (the close), then meets Content "hi", sets skip and
            // exits. This loop then handles "hi" without calling Advance, so that token is not
            // lost.
            while ((skip || tokenizer.Advance()) && tokenizer.State != State.Eof)
            {
                skip = false;
                TemplateSegment segment = null;
                switch (tokenizer.State)
                {
                    case State.Content:
                        segment = CreateSegment(SegmentType.Content, tokenizer);
                        break;
                    case State.Block:
                        segment = CreateSegment(SegmentType.Block, tokenizer);
                        break;
                    case State.Expression:
                        segment = CreateSegment(SegmentType.Expression, tokenizer);
                        break;
                    case State.Helper:
                        segment = CreateSegment(SegmentType.Helper, tokenizer);
                        break;
                    case State.Comment:
                        segment = CreateSegment(SegmentType.Comment, tokenizer);
                        break;
                    case State.Directive:
                        Directive directive = null;
                        string attributeName = null;
                        // Runs until a token outside the directive appears. Eof also lands in
                        // default and sets skip, and the outer condition then stops on State.Eof.
                        while (!skip && tokenizer.Advance())
                        {
                            switch (tokenizer.State)
                            {
                                case State.DirectiveName:
                                    // The first name is the directive's; later names are attribute
                                    // names.
                                    if (directive == null)
                                    {
                                        // The directive is added as soon as its name is read,
                                        // before its attributes, so its list position matches its
                                        // place in the text. Attributes are then filled in on this
                                        // same object.
                                        directive = new Directive(tokenizer.Value, tokenizer.Location)
                                        {
                                            TagStartLocation = tokenizer.TagStartLocation
                                        };
                                        this._segments.Add(directive);
                                    }
                                    else
                                    {
                                        // A name followed by another name overwrites this, so the
                                        // first name is dropped without any error.
                                        attributeName = tokenizer.Value;
                                    }
                                    break;
                                case State.DirectiveValue:
                                    if (attributeName != null && directive != null)
                                    {
                                        // The indexer means a repeated attribute keeps its last
                                        // value.
                                        directive.Attributes[attributeName] = tokenizer.Value;
                                    }
                                    else
                                    {
                                        // Parsing goes on after this error. Resetting
                                        // attributeName below makes each value consume at most one
                                        // name.
                                        this.LogError("Directive value without name.", tokenizer.Location);
                                    }
                                    attributeName = null;
                                    break;
                                case State.Directive:
                                    if (directive != null)
                                    {
                                        // A tag that closes before any name was read leaves no
                                        // Directive in the list at all.
                                        directive.EndLocation = tokenizer.TagEndLocation;
                                    }
                                    break;
                                case State.DirectiveComment:
                                    break;
                                default:
                                    skip = true;
                                    break;
                            }
                        }
                        break;
                    default:
                        // Directive sub-states such as DirectiveName are only expected inside the
                        // inner loop, so reaching them here throws.
                        throw new InvalidOperationException("Unexpected tokenizer state '" + tokenizer.State + "'");
                }

                if (segment != null)
                {
                    this._segments.Add(segment);
                }
            }
        }

        /// <summary>
        /// Empty tokens, such as the text between two adjacent tags, give no segment.
        /// </summary>
        private static TemplateSegment CreateSegment(SegmentType segmentType, Tokenizer tokenizer)
        {
            if (String.IsNullOrEmpty(tokenizer.Value))
            {
                return null;
            }

            return new TemplateSegment(segmentType, tokenizer.Value, tokenizer.Location)
            {
                TagStartLocation = tokenizer.TagStartLocation,
                EndLocation = tokenizer.TagEndLocation,
                ContentStartLocation = tokenizer.ContentStartLocation
            };
        }

        private void LogError(string message, Location location)
        {
            // The error carries no error number, only the file, line and column of the location.
            this.Host.LogError(new CompilerError(location.FileName, location.Line, location.Column, null, message));
        }
    }
}
