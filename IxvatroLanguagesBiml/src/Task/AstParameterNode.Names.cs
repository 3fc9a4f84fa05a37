namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstParameterNode
    {
        /// <summary>
        /// The name as SSIS expressions write it: "$Package::Name" for a package parameter,
        /// "$Project::Name" for one of a project.
        /// </summary>
        public string QualifiedName
        {
            get { return (FirstParent<AstPackageNode>() != null ? "$Package::" : "$Project::") + Name; }
        }
    }
}
