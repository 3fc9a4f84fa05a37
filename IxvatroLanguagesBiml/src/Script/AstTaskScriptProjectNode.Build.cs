/*
 * Supplies the script-task project's host name and its two SSIS assembly references; the reference
 * array is newly built on every read.
 */
namespace Ixvatro.Languages.Biml.Script
{
    public partial class AstTaskScriptProjectNode
    {
        protected override string HostName
        {
            get { return "SSIS_ScriptTask"; }
        }

        protected override string[] SsisReferences
        {
            get { return new[] { "Microsoft.SqlServer.ManagedDTS", "Microsoft.SqlServer.ScriptTask" }; }
        }
    }
}
