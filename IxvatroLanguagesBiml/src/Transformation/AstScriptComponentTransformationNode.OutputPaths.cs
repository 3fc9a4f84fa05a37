using Ixvatro.Languages.Biml.Script;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstScriptComponentTransformationNode
    {
        private VulcanCollection<AstDataflowOutputPathNode> _outputPaths;

        /// <summary>
        /// The component's outputs: one per output buffer of its materialized script project,
        /// named after the buffer, in the project's order (the translator pairs them by position).
        /// </summary>
        public VulcanCollection<AstDataflowOutputPathNode> OutputPaths
        {
            get { return _outputPaths ?? (_outputPaths = CreateCollection<AstDataflowOutputPathNode>("OutputPaths")); }
        }

        /// <summary>
        /// The script component's input is named after its project's input buffer.
        /// </summary>
        protected override string ImplicitInputName
        {
            get { return MaterializedScriptProject?.InputBuffer?.Name ?? base.ImplicitInputName; }
        }

        partial void OnMaterializedScriptProjectChanged()
        {
            NameDefaultInputPath();
            OutputPaths.Clear();
            if (MaterializedScriptProject != null)
            {
                foreach (AstComponentScriptProjectOutputBufferNode outputBuffer in MaterializedScriptProject.OutputBuffers)
                {
                    OutputPaths.Add(new AstDataflowOutputPathNode(this) { Name = outputBuffer.Name });
                }
            }
        }
    }
}
