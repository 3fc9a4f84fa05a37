/*
 * Splits template text into tokens: literal content, <# #> blocks, <#= #> expressions, <#+ #>
 * helpers, <#@ #> directives broken into names and quoted values, and <#* *#> comments, including
 * comments nested inside a directive. Advance works one step ahead: it first publishes the state
 * and locations worked out by the previous call, then scans forward from _position for that
 * state's text. The scan stores the text in Value and chooses the following state and where it
 * starts. The scanners share _position and the _next* locations, and all treat "\r\n" as a single
 * line break. Callers loop on Advance until it returns false, and malformed or truncated input
 * raises ParserException at the location reached.
 */
using System;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.Engine.Tokens
{
    public class Tokenizer
    {
        /// <summary>
        /// The whole template; scanning never copies it, only indexes into it with _position.
        /// </summary>
        private readonly string _content;
        private int _position;
        private string _value;
        
        /// <summary>
        /// The state the next Advance will publish; it is produced by the scanner for the current
        /// State.
        /// </summary>
        private State _nextState;
        
        /// <summary>
        /// Location the scanner has reached. Advance copies it to Location, so Location always lags
        /// one scan behind.
        /// </summary>
        private Location _nextStateLocation;

		/// <summary>
		/// Location before the last character the content, block and comment scanners counted. When
		/// content stops at "&lt;#", this is the '&lt;', which becomes TagStartLocation.
		/// </summary>
		private Location _nextStateTagStartLocation;

		/// <summary>
		/// Moved only when a tag closes, after any swallowed line ending, and published as
		/// ContentStartLocation.
		/// </summary>
		private Location _nextStateContentStartLocation;

		public Tokenizer(string fileName, string content)
        {
            State = State.Content;
            _content = content;

			// Lines and columns both start at 1.
			Location = _nextStateTagStartLocation = _nextStateLocation = new Location(fileName, 1, 1);

			var fileLocation = new Location(fileName, 1, 1);
            ContentStartLocation = _nextStateContentStartLocation = fileLocation;
        }

        /// <summary>
        /// Returns false once the published state is Eof. Value is then null and no further
        /// scanning happens.
        /// </summary>
        public bool Advance()
        {
            // Cleared first, so states that carry no text, such as a directive moving on to a name
            // or value, report null.
            _value = null;
            State = _nextState;
            
            Location = _nextStateLocation;
            TagStartLocation = _nextStateTagStartLocation;
            ContentStartLocation = _nextStateContentStartLocation;

			if (_nextState == State.Eof)
            {
                return false;
            }

            // The scan reads State, the kind just published, and leaves _position at the first
            // character of the following token.
            _nextState = GetNextStateAndCurrentValue();
            return true;
        }

	    private State GetNextStateAndCurrentValue()
	    {
		    switch (State)
		    {
			    // All three kinds end at the same "#>" delimiter; only expressions are treated
			    // differently inside GetBlockEnd.
			    case State.Expression:
			    case State.Block:
			    case State.Helper:
				    return GetBlockEnd();

			    case State.Directive:
				    return NextStateInDirective();

			    case State.Content:
				    return NextStateInContent();

			    case State.DirectiveName:
				    return GetDirectiveName();

			    case State.DirectiveValue:
				    return GetDirectiveValue();

			    case State.Comment:
				    return GetCommentEnd(false);

			    case State.DirectiveComment:
				    return GetCommentEnd(true);

			    // Eof never gets here, because Advance returns before scanning it.
			    default:
				    throw new InvalidOperationException("Unexpected state '" + State + "'");
		    }
	    }

	    private State GetBlockEnd()
        {
            var start = _position;
            while (_position < _content.Length)
            {
                var currentChar = _content[_position];

	            // Keeps the location before this character is counted, the same tracking
	            // NextStateInContent uses to find a tag's start.
	            _nextStateTagStartLocation = _nextStateLocation;
                _nextStateLocation = _nextStateLocation.AddCol();

                // A "\r\n" pair is stepped over as one character and one line; a lone "\r" or "\n"
                // also starts a new line.
                if (currentChar == '\r')
                {
                    if (_position + 1 < _content.Length && _content[_position + 1] == '\n')
                    {
                        _position++;
                    }
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else if (currentChar == '\n')
                {
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else if (currentChar == '>' && _content[_position - 1] == '#' && _content[_position - 2] != '\\')
                {
                    // Value stops before the '#'. For example, " x #>" scanned from its first
                    // character yields " x ".
                    _value = _content.Substring(start, _position - start - 1);
                    _position++;

	                // Set to the location just past '>', before any trailing line ending is
	                // swallowed.
	                TagEndLocation = _nextStateLocation;

					// If this is a statement, eat the trailing whitespace up to and including the line feed
	                if ((State != State.Expression) && (WhitespaceCharactersToNewLine() > 0))
	                {
		                // _position has not moved since the test, so the count is the same, for
		                // example 3 for " \r\n" after "#>". Expressions skip this and keep their
		                // trailing line break as content.
		                var newLineCharacterCount = WhitespaceCharactersToNewLine();
		                _position += newLineCharacterCount;
		                _nextStateLocation = _nextStateLocation.AddLine();
	                }

					// Now that _position has been incremented, the next content location starts at the new position
					_nextStateContentStartLocation = _nextStateLocation;

                    return State.Content;
                }
                _position++;
            }
            // Reaching the end without "#>" is an error, reported at the last location counted.
            throw new ParserException("Unexpected end of file.", _nextStateLocation);
        }

		/// <summary>
		/// Parses comment content and returns the state of the parser once an end of the comment has been reached.
		/// </summary>
		/// <param name="isDirective">True if this call is processing a comment in directive block, else false.</param>
		/// <returns>
		/// The returned value will be 
		/// <see cref="State.Content" /> 
		/// or 
		/// <see cref="State.Directive" />
		/// depending on the value for <remarks>isDirective</remarks>
		/// </returns>
		private State GetCommentEnd(bool isDirective)
        {
            var start = _position;
            while (_position < _content.Length)
            {
                var currentChar = _content[_position];

                // Same location tracking and line-break handling as GetBlockEnd.
                _nextStateTagStartLocation = _nextStateLocation;
                _nextStateLocation = _nextStateLocation.AddCol();

                if (currentChar == '\r')
                {
                    if (_position + 1 < _content.Length && _content[_position + 1] == '\n')
                    {
                        _position++;
                    }
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else if (currentChar == '\n')
                {
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else if (currentChar == '>' && _content[_position - 1] == '#' && _content[_position - 2] == '*')
                {
                    // A comment closes only at "*#>". Value runs from the comment's first
                    // character up to, but not including, the '#'.
                    _value = _content.Substring(start, _position - start - 1);
                    _position++;

	                TagEndLocation = _nextStateLocation;

	                // If this is a statement, eat the trailing whitespace up to and including the line feed
	                if ((State != State.Expression) && (WhitespaceCharactersToNewLine() > 0))
	                {
		                // State is Comment or DirectiveComment here, so a line ending right after
		                // the closing "*#>" is always swallowed when present.
		                var newLineCharacterCount = WhitespaceCharactersToNewLine();
		                _position += newLineCharacterCount;
		                _nextStateLocation = _nextStateLocation.AddLine();
	                }

                    // Inside a directive no content follows yet, so the content start is left
                    // untouched and directive parsing resumes.
                    if (isDirective)
                    {
                        return State.Directive;
                    }

					// Now that _position has been incremented, the next content location starts at the new position
					_nextStateContentStartLocation = _nextStateLocation;

					return State.Content;
                }
                _position++;
            }
            throw new ParserException("Unexpected end of file.", _nextStateLocation);
        }

        private State GetDirectiveName () 
		{
            var start = _position;
            while (_position < _content.Length) {
                // Stops at the first character that is not a letter or digit, without consuming
                // it, so NextStateInDirective sees the space or '=' next. For "template language="
                // the first name is "template".
                if (!Char.IsLetterOrDigit (_content[_position])) {
                    _value = _content.Substring (start, _position - start);
                    return State.Directive;
                }
                _nextStateLocation = _nextStateLocation.AddCol ();
                _position++;
            }
            // A name that runs to the end of the text is an error.
            throw new ParserException("Unexpected end of file.", _nextStateLocation);
        }

        private State GetDirectiveValue()
        {
            var start = _position;
            // 0 means no opening quote has been seen yet; otherwise it holds the quote character
            // that must close the value.
            var stringStart = 0;
            while (_position < _content.Length)
            {
                var chr = _content[_position];

                _nextStateLocation = _nextStateLocation.AddCol ();
                if (chr == '\r')
                {
                    if (_position + 1 < _content.Length && _content[_position + 1] == '\n')
                    {
                        _position++;
                    }
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else if (chr == '\n')
                {
                    _nextStateLocation = _nextStateLocation.AddLine();
                }

                // Before the opening quote only whitespace, including line breaks, is allowed.
                if (stringStart == 0)
                {
                    if (chr == '\'' || chr == '"')
                    {
                        start = _position;
                        stringStart = chr;
                    }
                    else if (!Char.IsWhiteSpace(chr))
                    {
                        throw new ParserException("Unexpected character '" + chr + "'. Expecting attribute value.", _nextStateLocation);
                    }
                }
                else
                {
                    // Only the same quote closes the value and there is no escaping, so in
                    // value="it's" the apostrophe is kept.
                    if (chr == stringStart)
                    {
                        // The slice skips the opening quote and excludes the closing one.
                        _value = _content.Substring(start + 1, _position - start - 1);
                        _position++;
                        return State.Directive;
                    }
                }
                _position++;
            }
			// An unterminated value, or no value at all, is an error at the end of the text.
			throw new ParserException("Unexpected end of file.", _nextStateLocation);
        }

		private State NextStateInContent()
		{
			var start = _position;
			while (_position < _content.Length)
			{
				var currentChar = _content[_position];

				_nextStateTagStartLocation = _nextStateLocation;
				_nextStateLocation = _nextStateLocation.AddCol();

				if (currentChar == '\r')
				{
					if (_position + 1 < _content.Length && _content[_position + 1] == '\n')
					{
						_position++;
					}

					_nextStateLocation = _nextStateLocation.AddLine();
				}
				else if (currentChar == '\n')
				{
					_nextStateLocation = _nextStateLocation.AddLine();
				}
				else if (currentChar == '<' && (_position + 2 < _content.Length) && (_content[_position + 1] == '#'))
				{
					// Records the location just past the '<', before the tag's remaining columns
					// are added.
					TagEndLocation = _nextStateLocation;


					// The guard above requires a third character, so "<#" at the very end of the
					// text stays literal content.
					var afterTagCharacter = _content[_position + 2];
					switch (afterTagCharacter)
					{
						case '@': // <#@ Is a directive
							// Together with the AddCol for '<', this advances three columns for
							// "<#@".
							_nextStateLocation = _nextStateLocation.AddCols(2);
							_value = _content.Substring(start, _position - start);
							_position += 3;
							return State.Directive;

						case '*': // <#* is a comment
							_nextStateLocation = _nextStateLocation.AddCols(2);
							_value = _content.Substring(start, _position - start);
							_position += 3;
							return State.Comment;

						case '=':
							_nextStateLocation = _nextStateLocation.AddCols(2);        
							_value = _content.Substring(start, _position - start);
							_position += 3;
							return State.Expression;

						case '+':
							// <#+ is a template helper block
							_nextStateLocation = _nextStateLocation.AddCols(2);
							_value = _content.Substring(start, _position - start);
							_position += 3;
							return State.Helper;

						default:
							// Any other character belongs to the block's code, so only "<#" is
							// consumed and the location advances two columns in total.
							_value = _content.Substring(start, _position - start);
							_nextStateLocation = _nextStateLocation.AddCol();
							_position += 2;
							return State.Block;
					}
				}

				_position++;
			}
			// With no further tag, the rest of the text is the last content value, and the Eof
			// that follows makes the next Advance return false.
			_value = _content.Substring(start);
			return State.Eof;
		}

		private int WhitespaceCharactersToNewLine()
		{
			var count = 0;

			// Return the total number of whitespace characters up to and including the
			// first encountered line feed character ('\n'); otherwise, return 0 if there
			// are no whitespace characters or a line feed character is not found after
			// the whitespace characters.

			while ((_position + count < _content.Length) && Char.IsWhiteSpace(_content[_position + count]))
			{
				count++;

				// The check runs after counting, so the '\n' itself is included: " \t\n" gives 3,
				// while "  x\n" gives 0 because 'x' ends the loop first.
				if (_content[_position + count - 1] == '\n')
				{
					return count;
				}
			}

			return 0;
		}

		/// <summary>
		/// Skips whitespace between directive parts and decides what comes next. Apart from a
		/// nested comment opener, it sets no Value.
		/// </summary>
		private State NextStateInDirective ()
        {
            while (_position < _content.Length)
            {
                var chr = _content[_position];
                if (chr == '\r')
                {
                    if (_position + 1 < _content.Length && _content[_position + 1] == '\n')
                    {
                        _position++;
                    }
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else if (chr == '\n')
                {
                    _nextStateLocation = _nextStateLocation.AddLine();
                }
                else
                {
                    // A letter starts a name and is left for GetDirectiveName. A leading digit
                    // falls through to the invalid-character error.
                    if (Char.IsLetter(chr))
                    {
                        return State.DirectiveName;
                    }
                    // The '=' is consumed so that GetDirectiveValue starts right after it.
                    if (chr == '=')
                    {
                        _nextStateLocation = _nextStateLocation.AddCol();
                        _position++;
                        return State.DirectiveValue;
                    }
                    if (chr == '#' && _position + 1 < _content.Length  && _content[_position + 1] == '>')
                    {
                        _position += 2;

	                    // This branch adds no column per character, so the delimiter's columns are
	                    // added in one step here.
	                    TagEndLocation = _nextStateLocation.AddCols(2);

                        _nextStateLocation = _nextStateLocation.AddCols(3);



						// Eat the trailing whitespace up to and including the line feed
						if (WhitespaceCharactersToNewLine() > 0)
		                {
			                // A directive always swallows trailing whitespace through the line
			                // break, so a directive on its own line leaves no empty line in the
			                // content that follows.
			                var newLineCharacterCount = WhitespaceCharactersToNewLine();

							_position += newLineCharacterCount;
			                _nextStateLocation = _nextStateLocation.AddLine();
		                }

						// Now that _position has been incremented, the next content location starts at the new position
						_nextStateContentStartLocation = _nextStateLocation;
						
						return State.Content;
                    }
                    // "<#*" opens a comment that GetCommentEnd(true) closes before directive
                    // parsing resumes, and at least one character must follow the opener.
                    if (chr == '<' 
						&& _position + 3 < _content.Length 
						&& _content[_position + 1] == '#' 
						&& _content[_position + 2] == '*')
                    {
						// Start of nested directive comment block
						_nextStateLocation = _nextStateLocation.AddCols(3);
                        
						// Value is the three-character opener itself.
						_value = _content.Substring (_position, 3);
                        _position += 3;
						return State.DirectiveComment;
                    }
                    if (!Char.IsWhiteSpace (chr)) {
                        // Any other visible character, such as a quote with no '=' before it,
                        // stops tokenizing.
                        throw new ParserException ("BimlScript directive includes invalid character '" + chr + "'", _nextStateLocation);
                    }
                    _nextStateLocation = _nextStateLocation.AddCol ();
                }
                _position++;
            }
            // A directive left open at the end of the text is an error.
            throw new ParserException("Unexpected end of file.", _nextStateLocation);
        }

        /// <summary>
        /// The kind of the token whose text is in Value.
        /// </summary>
        public State State { get; private set; }

        public int Position => _position;

        public string Content => _content;

        /// <summary>
        /// Null when the current state carries no text.
        /// </summary>
        public string Value => _value;

        /// <summary>
        /// Location, TagStartLocation and ContentStartLocation are snapshots published by Advance.
        /// TagEndLocation is written directly while scanning.
        /// </summary>
        public Location Location { get; private set; }

        public Location TagStartLocation { get; private set; }

        public Location TagEndLocation { get; private set; }

        public Location ContentStartLocation { get; private set; }

    }
}
