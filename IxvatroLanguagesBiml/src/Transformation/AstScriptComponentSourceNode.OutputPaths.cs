using Ixvatro.Languages.Biml.Script;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstScriptComponentSourceNode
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

        partial void OnMaterializedScriptProjectChanged()
        {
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
