using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// The dataflow paths of a component, gathered from the nodes it defines.
    /// </summary>
    public abstract partial class AstTransformationNode
    {
        /// <summary>
        /// Stands for an input that is not written out where no previous component's default
        /// output is there to follow. It belongs to no component and never has an output path.
        /// </summary>
        public static readonly AstDataflowInputPathNode ImplicitInputPath = new AstDataflowInputPathNode(null);

        /// <summary>
        /// The component's inputs, in the order its definition holds them.
        /// </summary>
        public VulcanCollection<AstDataflowInputPathNode> DataflowInputs
        {
            get
            {
                var list = new VulcanCollection<AstDataflowInputPathNode>();
                foreach (AstDataflowInputPathNode inputPath in DefinedAstNodes().OfType<AstDataflowInputPathNode>())
                {
                    list.Add(inputPath);
                }

                return list;
            }
        }

        /// <summary>
        /// The component's outputs, the error outputs included.
        /// </summary>
        public VulcanCollection<AstDataflowOutputPathNode> DataflowOutputs
        {
            get
            {
                var list = new VulcanCollection<AstDataflowOutputPathNode>();
                foreach (AstDataflowOutputPathNode outputPath in DefinedAstNodes().OfType<AstDataflowOutputPathNode>())
                {
                    list.Add(outputPath);
                }

                return list;
            }
        }
    }
}

namespace Ixvatro.Languages.Biml.Transformation
{
    using Ixvatro.Languages.Biml.Task;

    public abstract partial class AstSingleInTransformationNode
    {
        private AstDataflowInputPathNode _implicitInputPath;
        private bool _inputPathNamedByDefault;

        /// <summary>
        /// The input of a component whose InputPath is not written out: it reads the default output
        /// (the first that is neither an error output nor a split's condition, whatever its name) of
        /// the component before it in the data flow, or is ImplicitInputPath when there is none, so
        /// the input is reported as unassigned. It is not emitted as Biml.
        /// </summary>
        private AstDataflowInputPathNode ImplicitInput()
        {
            var dataflow = ParentItem as AstDataflowTaskNode;
            int index = dataflow == null ? -1 : dataflow.Transformations.IndexOf(this);
            var output = index < 1 ? null : dataflow.Transformations[index - 1].DataflowOutputs
                .FirstOrDefault(o => !o.IsErrorOutput && o.Name != "Error" && !(o is AstConditionalSplitOutputPathNode));
            if (output == null)
            {
                return ImplicitInputPath;
            }

            if (_implicitInputPath == null || _implicitInputPath.OutputPath != output || _implicitInputPath.Name != ImplicitInputName)
            {
                _implicitInputPath = new AstDataflowInputPathNode(this) { Name = ImplicitInputName, OutputPath = output };
            }

            return _implicitInputPath;
        }

        /// <summary>
        /// The name of the input the component emits, which the implicit input takes.
        /// </summary>
        protected virtual string ImplicitInputName
        {
            get { return "Input"; }
        }

        /// <summary>
        /// Gives an InputPath written without a Name the name of the input the component emits,
        /// once that is known (a script component's, after its project is bound).
        /// </summary>
        protected void NameDefaultInputPath()
        {
            if (_inputPathNamedByDefault && _inputPath != null)
            {
                _inputPath.Name = ImplicitInputName;
            }
        }
    }
}
