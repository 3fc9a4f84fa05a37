// Stands in for Microsoft.Data.Schema.ScriptDom[.Sql], which no package serves: parsing is done by
// the Microsoft.SqlServer.TransactSql.ScriptDom package. Its messages quote the token at fault
// ("Incorrect syntax near '?'."), where the callers read the unquoted form ("Incorrect syntax near ?.").
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        public Microsoft.SqlServer.TransactSql.ScriptDom.TSqlFragment Parse(TextReader input, out IList<ParseError> errors)
        {
            IList<Microsoft.SqlServer.TransactSql.ScriptDom.ParseError> parseErrors;
            var fragment = _parser.Parse(input, out parseErrors);
            errors = parseErrors.Select(error => new ParseError(QuotedToken.Replace(error.Message, "near $1"))).ToList();
            return fragment;
        }
    }
}
