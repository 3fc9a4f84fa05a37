namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstTaskflowInputPathNode
    {
        /// <summary>
        /// The SSIS reference path of the precedence constraint: the path of the container that
        /// holds it and the constraint name, as "Package.PrecedenceConstraints[Constraint Load]".
        /// </summary>
        public string RefId
        {
            get
            {
                var task = FirstParent<AstTaskNode>();
                var container = task == null ? null : task.FirstParent<AstTaskNode>();
                string containerRefId = container == null ? "Package" : container.RefId;
                return containerRefId + ".PrecedenceConstraints[" + SsisObjectName + "]";
            }
        }

        /// <summary>
        /// The name of a constraint that names none: "Constraint" and the task it leads to, with the
        /// input's position after the first, so the constraints of one container keep distinct names
        /// and reference ids. It is not emitted as Biml.
        /// </summary>
        private string DefaultSsisObjectName()
        {
            var task = FirstParent<AstTaskNode>();
            var constraints = ParentItem as AstTaskflowPrecedenceConstraintsNode;
            int index = constraints == null ? -1 : constraints.Inputs.IndexOf(this);
            return task == null ? "Constraint" : "Constraint " + task.Name + (index > 0 ? " " + index : string.Empty);
        }
    }
}
