namespace Ixvatro.Languages.Biml.Task
{
    public abstract partial class AstTaskNode
    {
        /// <summary>
        /// The SSIS reference path of the executable: "Package" for a package, and the parent
        /// executable's path and the name for anything inside it, as in "Package\Load\Copy".
        /// </summary>
        public virtual string RefId
        {
            get
            {
                if (this is AstPackageNode)
                {
                    return "Package";
                }

                var parentTask = FirstParent<AstTaskNode>();
                return parentTask == null ? Name : parentTask.RefId + "\\" + Name;
            }
        }
    }
}
