using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.AdfEmitter.IR
{
    /// <summary>
    /// What every translator of one emission run shares: the folder the Data Factory files go to,
    /// the reporter for problems found on the way and the root of the tree being emitted.
    /// </summary>
    public class Context
    {
        public Context(string targetPath, RunnableContext runnableContext, AstRootNode rootNode)
        {
            TargetPath = targetPath;
            RunnableContext = runnableContext;
            RootNode = rootNode;
        }

        public string TargetPath { get; private set; }

        public RunnableContext RunnableContext { get; private set; }

        public AstRootNode RootNode { get; private set; }
    }
}
