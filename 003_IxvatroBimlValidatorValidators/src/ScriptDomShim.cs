// Stands in for the Microsoft.Data.Schema.ScriptDom[.Sql] namespaces, which no package serves: the
// T-SQL parser and its parse errors come from the Microsoft.SqlServer.TransactSql.ScriptDom
// package, which has the same TSql100Parser(bool) and Parse(TextReader, out IList<ParseError>).
global using TSql100Parser = Microsoft.SqlServer.TransactSql.ScriptDom.TSql100Parser;
global using ParseError = Microsoft.SqlServer.TransactSql.ScriptDom.ParseError;

namespace Microsoft.Data.Schema.ScriptDom { internal class NamespaceFixer { } }
namespace Microsoft.Data.Schema.ScriptDom.Sql { internal class NamespaceFixer { } }
