using Ixvatro.Utility.Common;

namespace Ixvatro.Languages.Biml.Task
{
    public abstract partial class AstTaskNode
    {
        /// <summary>
        /// Writes a task resource inside a wrapper element named after its property, the form the
        /// parser reads for resources that share their element names with other properties.
        /// </summary>
        protected static bool EmitWrappedChild(CulturedStringBuilder builder, int indentCount, string wrapperName, AstNode child)
        {
            if (child == null)
            {
                return false;
            }

            builder.AppendLine(indentCount, "<" + wrapperName + ">");
            EmitChild(builder, indentCount + 1, child);
            builder.AppendLine(indentCount, "</" + wrapperName + ">");
            return true;
        }
    }
}
