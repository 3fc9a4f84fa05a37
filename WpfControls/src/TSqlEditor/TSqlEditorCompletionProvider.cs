/*
 * Supplies T-SQL completion to a SyntaxEditor by delegating to a Connect method and a
 * RequestSession method that are found by reflection in a separately loaded parser assembly. The
 * constructor looks up both methods once. ConnectToServer builds a connection, keeps its database
 * name and stores whatever Connect returns. RequestSession passes those values and the caret
 * position to the parser and opens the popup only when the parser returns true. Any exception from
 * either reflected call turns off all later reflected calls for this instance.
 */
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Ixvatro.Utility.Files;

namespace Ixvatro.Windows.Controls.TSqlEditor
{
    public class TSqlEditorCompletionProvider : ICompletionProvider
    {
        private string _sqlDatabase;
        /// <summary>
        /// Opaque object returned by the reflected Connect and handed back unchanged on every
        /// RequestSession call; it is null until a connect succeeds.
        /// </summary>
        private object _binder;
        private readonly MethodInfo _connectMethodInfo;
        private readonly MethodInfo _requestSessionMethodInfo;
        /// <summary>
        /// Cleared by the first exception from either reflected call and never set back, so one
        /// failure disables completion for the rest of this object's life.
        /// </summary>
        private bool _canInvoke = true;

        public TSqlEditorCompletionProvider()
        {
            var parserAssembly = PathResolver.GetAssembly(string.Empty, Assembly.GetExecutingAssembly(), "SqlParser.dll", null, null);
            if (parserAssembly != null)
            {
                var completionProviderType = parserAssembly.GetType("Ixvatro.SqlParser.SqlCompletionProvider");

                if (completionProviderType != null)
                {
                    // The Invoke calls below pass null as the target, so both methods must be
                    // static; if the assembly, the type or a method is missing, the field stays
                    // null and that step is skipped.
                    _connectMethodInfo = completionProviderType.GetMethod("Connect", new[] { typeof(SqlConnection) });
                    _requestSessionMethodInfo = completionProviderType.GetMethod("RequestSession", new[]
                    {
                        typeof(CompletionSession),
                        typeof(ActiproSoftware.Text.Parsing.IParseData),
                        typeof(string),
                        typeof(object),
                        typeof(int),
                        typeof(int)
                    });
                }
            }
        }

        public void ConnectToServer(string connectionString)
        {
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                SqlConnection connection = null;

                try
                {
                    // The constructor only parses the string, and the connection is not opened
                    // here; a malformed string throws and leaves connection null, so nothing else
                    // changes.
                    connection = new SqlConnection(connectionString);
                }
                catch (Exception)
                {
                    // ignored
                }

                if (connection != null)
                {
                    _sqlDatabase = connection.Database;

                    if (_connectMethodInfo != null && _canInvoke)
                    {
                        try
                        {
                            _binder = _connectMethodInfo.Invoke(null, new object[] { connection });
                        }
                        catch
                        {
                            _canInvoke = false;
                        }
                    }
                }
            }
        }

        public bool RequestSession(IEditorView view, bool canCommitWithoutPopup)
        {
            var currentLine = view.SyntaxEditor.Caret.Position.Line;
            var currentOffset = view.SyntaxEditor.Caret.Position.Character;

            var session = new CompletionSession();

            session.MatchOptions |= CompletionMatchOptions.MatchStart;
            session.AllowedCharacters.Add('.');
            session.CanCommitWithoutPopup = false;

            if (_requestSessionMethodInfo != null && _canInvoke)
            {
                try
                {
                    // The parser fills the session and returns whether it has anything to show; a
                    // non-bool return throws on the cast and is handled like any other failure.
                    if ((bool)_requestSessionMethodInfo.Invoke(null,
                        new object[] { session, view.SyntaxEditor.Document.ParseData, _sqlDatabase, _binder, currentLine, currentOffset }))
                    {
                        // Open IntelliPrompt.
                        session.Open(view, new ActiproSoftware.Text.TextRange(view.Selection.EndOffset));

                        return true;
                    }
                }
                catch
                {
                    _canInvoke = false;
                }
            }

            return false;
        }

        public IEnumerable<ActiproSoftware.Text.Utility.Ordering> Orderings => null;

        public string Key => nameof(TSqlEditor);
    }
}
