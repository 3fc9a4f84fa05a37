using System.Text;

namespace Ixvatro.Languages.Biml.Script
{
    public abstract partial class AstScriptProjectNode
    {
        /// <summary>
        /// The name the built script project and its assembly take: the core name the task or
        /// component gives, or the project's own name without one, with every character that
        /// cannot stand in an assembly name replaced by an underscore, and the project file's
        /// extension (e.g. ST_Main.csproj): the project item's name, and with ".dll" the
        /// assembly's.
        /// </summary>
        public string ProjectFullName(string projectCoreName)
        {
            string name = string.IsNullOrEmpty(projectCoreName) ? Name : projectCoreName;
            if (name == null)
            {
                return null;
            }

            var builder = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                builder.Append(char.IsLetterOrDigit(c) || c == '_' || c == '.' ? c : '_');
            }

            return builder.Append(ScriptLanguage == ScriptProjectLanguage.CSharp ? ".csproj" : ".vbproj").ToString();
        }
    }
}
