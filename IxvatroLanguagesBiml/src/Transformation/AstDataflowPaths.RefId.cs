using Ixvatro.Languages.Biml.Task;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDataflowOutputPathNode
    {
        /// <summary>
        /// The component that owns the output.
        /// </summary>
        public AstTransformationNode Transformation
        {
            get { return FirstParent<AstTransformationNode>(); }
        }

        /// <summary>
        /// The SSIS reference path of the output: its component's path and the output name, as
        /// in "Package\Copy\Read.Outputs[Output]".
        /// </summary>
        public string RefId
        {
            get { return ComponentRefId(Transformation) + ".Outputs[" + Name + "]"; }
        }

        internal static string ComponentRefId(AstTransformationNode transformation)
        {
            if (transformation == null)
            {
                return null;
            }

            var task = transformation.FirstParent<AstTaskNode>();
            return (task == null ? string.Empty : task.RefId + "\\") + transformation.Name;
        }
    }

    public partial class AstDataflowInputPathNode
    {
        /// <summary>
        /// The component that owns the input.
        /// </summary>
        public AstTransformationNode Transformation
        {
            get { return FirstParent<AstTransformationNode>(); }
        }

        /// <summary>
        /// The SSIS reference path of the input, as in "Package\Copy\Write.Inputs[Input]". An
        /// input without a name is the component's single input, named "Input".
        /// </summary>
        public string RefId
        {
            get { return AstDataflowOutputPathNode.ComponentRefId(Transformation) + ".Inputs[" + (Name ?? "Input") + "]"; }
        }
    }
}
