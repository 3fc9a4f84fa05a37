// Stands in for Microsoft.Data.Schema.ScriptDom[.Sql], which no package serves: parsing is done by
// the Microsoft.SqlServer.TransactSql.ScriptDom package. Its messages quote the token at fault
// ("Incorrect syntax near '?'."), where the callers read the unquoted form ("Incorrect syntax near ?.").
// It stops at the first error, where the parser stood in for went on and reported each OLE DB
// placeholder (?) as an error of its own, which callers count.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Data.Schema.ScriptDom
{
    /// <summary>
    /// One error found by the T-SQL parser.
    /// </summary>
    public sealed class ParseError
    {
        internal ParseError(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}

namespace Microsoft.Data.Schema.ScriptDom.Sql
{
    /// <summary>
    /// The SQL Server 2008 T-SQL parser.
    /// </summary>
    public class TSql100Parser
    {
        private static readonly Regex QuotedToken = new Regex("near '(.*)'");

        private readonly Microsoft.SqlServer.TransactSql.ScriptDom.TSql100Parser _parser;

        public TSql100Parser(bool initialQuotedIdentifiers)
        {
            _parser = new Microsoft.SqlServer.TransactSql.ScriptDom.TSql100Parser(initialQuotedIdentifiers);
        }

        /// <summary>
        /// Reports one error for each placeholder, then the errors of the rest of the text: each
        /// time the first error is a placeholder, it is read as a variable and the text parsed
        /// again. The fragment is that of the text with its placeholders so read.
        /// </summary>
        public Microsoft.SqlServer.TransactSql.ScriptDom.TSqlFragment Parse(TextReader input, out IList<ParseError> errors)
        {
            var text = new StringBuilder(input.ReadToEnd());
            errors = new List<ParseError>();
            while (true)
            {
                IList<Microsoft.SqlServer.TransactSql.ScriptDom.ParseError> parseErrors;
                var fragment = _parser.Parse(new StringReader(text.ToString()), out parseErrors);
                int offset = parseErrors.Count > 0 ? parseErrors[0].Offset : -1;
                bool placeholder = offset >= 0 && offset < text.Length && text[offset] == '?';
                foreach (var error in placeholder ? parseErrors.Take(1) : parseErrors)
                {
                    errors.Add(new ParseError(QuotedToken.Replace(error.Message, "near $1")));
                }

                if (!placeholder)
                {
                    return fragment;
                }

                text.Remove(offset, 1).Insert(offset, " @P ");
            }
        }
    }
}
