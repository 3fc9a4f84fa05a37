namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstVariableNode
    {
        /// <summary>
        /// The name as SSIS qualifies it, namespace first: "User::RowCount". A variable without a
        /// namespace is a User variable.
        /// </summary>
        public string QualifiedName
        {
            get { return (Namespace ?? "User") + "::" + Name; }
        }

        /// <summary>
        /// Replaces each character SSIS does not allow in a variable name with an underscore.
        /// </summary>
        public static string MakeSsisVariableSafeName(string name)
        {
            if (name == null)
            {
                return null;
            }

            var builder = new System.Text.StringBuilder(name.Length);
            foreach (char c in name)
            {
                builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }

            return builder.ToString();
        }
    }
}
