/*
 * Lists four actions: adding or merging at the root, and merging or replacing locally.
 */
namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework
{
    public enum TransformerBimlScriptAction
    {
        RootAdd,
        RootMerge,
        LocalMerge,
        LocalReplace
    }
}
