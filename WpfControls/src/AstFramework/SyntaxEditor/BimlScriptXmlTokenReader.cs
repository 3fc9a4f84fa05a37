/*
 * Wraps the XML token reader so that each quoted attribute value comes back as one token, even
 * when other tokens split it. Between an attribute-value start token and end token, value tokens
 * and tokens with ids outside XmlTokenId are collected in _cachedTokens. At the end token,
 * MergeTokens joins them into one BimlScriptXmlToken, which is returned first, while the end token
 * waits in _cachedAttrEndToken for the next call. XML text, name, whitespace and equal-sign tokens
 * are consumed without being returned, and tokens with negative ids pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.Xml.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    public class BimlScriptXmlTokenReader : XmlTokenReader
    {
        private const int TextTokenId = 12000;
        private const int NameStartCharTokenId = 12001;
        private const int NameCharTokenId = 12002;
        private const int WhitespaceTokenId = 12003;
        private const int EqualSignTokenId = 12006;
        private const int AttributeValueTokenId = 12012;
        private const int AttributeValueStartTokenId = 12013;
        private const int AttributeValueEndTokenId = 12014;

        /// <summary>
        /// True from an attribute-value start token until its end token or any other unhandled XML
        /// token.
        /// </summary>
        private bool _isInAttribute;
        /// <summary>
        /// Holds the end token back for one call so that the merged value is returned before it.
        /// </summary>
        private IToken _cachedAttrEndToken;
        private readonly List<IToken> _cachedTokens;

        public BimlScriptXmlTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
            : base(reader, rootLexer)
        {
            _cachedTokens = new List<IToken>();
        }

        protected override IToken GetNextToken()
        {
            IToken token;

            // If we have already parse the end tag of an attribute
            // we need to return it as the next token
            if (_cachedAttrEndToken != null)
            {
                // A held end token is returned before anything new is read.
                IToken retVal = _cachedAttrEndToken;
                _cachedAttrEndToken = null;

                DebugToken(retVal);

                return retVal;
            }

            token = base.GetNextToken();

            // Once the reader reaches its end, the last token read is returned as it is.
            while (!IsAtEnd)
            {
                var xmlTokenIdProvider = new XmlTokenId();
                if (xmlTokenIdProvider.ContainsId(token.Id))
                {
                    switch (token.Id)
                    {
                        case TextTokenId:
                        case NameStartCharTokenId:
                        case NameCharTokenId:
                        case WhitespaceTokenId:
                        case EqualSignTokenId:
                            // These are dropped and the next token is read.
                            token = base.GetNextToken();
                            break;

                        case AttributeValueStartTokenId:
                            _isInAttribute = true;
                            DebugToken(token);
                            return token;

                        case AttributeValueTokenId:
                            // A value token outside an attribute is returned on its own, unmerged.
                            if (_isInAttribute)
                            {
                                _cachedTokens.Add(token);
                                token = base.GetNextToken();
                            }
                            else
                            {
                                return token;
                            }
                            break;

                        case AttributeValueEndTokenId:
                            _isInAttribute = false;
                            // If no value token was collected, MergeTokens returns null and the
                            // end token is returned directly.
                            IToken toBeReturned = MergeTokens();

                            if (toBeReturned != null)
                            {
                                // Keep end tag of the attribute
                                _cachedAttrEndToken = token;
                                return toBeReturned; // Return merged token
                            }

                            DebugToken(token);

                            return token;

                        default:
                            // Any other XML token ends attribute tracking and discards the partial
                            // cache.
                            _isInAttribute = false;
                            _cachedTokens.Clear();
                            DebugToken(token);
                            return token;
                    }
                }
                else if (token.Id < 0)
                {
                    // return any token that we are unaware of, so we can track what is happening
                    DebugToken(token);
                    return token;
                }
                else
                {
                    // Tokens from other lexers are kept only inside an attribute; elsewhere they
                    // are skipped.
                    if (_isInAttribute)
                    {
                        _cachedTokens.Add(token);
                    }

                    token = base.GetNextToken();
                }
            }

            return token;
        }

        /// <summary>
        /// Needs at least one AttributeValue token in the cache, otherwise it returns null. The
        /// merged token starts where the first cached token starts, ends where the last one ends,
        /// and its length is the sum of the cached lengths. For example, lengths 3, 5 and 2
        /// starting at offset 40 give one token at offset 40 with length 10. The cache is cleared
        /// in both cases.
        /// </summary>
        private IToken MergeTokens()
        {
            IToken mergedToken = null;
            IToken modToken = _cachedTokens.FirstOrDefault(item => item.Id == AttributeValueTokenId);

            if (modToken != null)
            {
                mergedToken =
                    new BimlScriptXmlToken(modToken.Id, _cachedTokens[0].StartOffset, _cachedTokens.Sum(item => item.Length),
                                          _cachedTokens[0].StartPosition, _cachedTokens[_cachedTokens.Count - 1].EndPosition);

                DebugToken(mergedToken);
            }

            _cachedTokens.Clear();

            return mergedToken;
        }

        private void DebugToken(IToken token)
        {
            
        }
    }
}
