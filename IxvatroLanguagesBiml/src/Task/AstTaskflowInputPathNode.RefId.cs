namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstTaskflowInputPathNode
    {
        /// <summary>
        /// The SSIS reference path of the precedence constraint: the path of the container that
        /// holds it and the constraint name, as "Package.PrecedenceConstraints[Constraint]".
        /// </summary>
        public string RefId
        {
            get
            {
                var task = FirstParent<AstTaskNode>();
                var container = task == null ? null : task.FirstParent<AstTaskNode>();
                string containerRefId = container == null ? "Package" : container.RefId;
                return containerRefId + ".PrecedenceConstraints[" + (string.IsNullOrEmpty(SsisObjectName) ? "Constraint" : SsisObjectName) + "]";
            }
        }
    }
}
