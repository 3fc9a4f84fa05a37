namespace Ixvatro.Utility.Common
{
    /// <summary>
    /// The order in which <see cref="GraphEnumerable{TFollow, TReturn}"/> visits the nodes.
    /// DepthFirstSearch and DepthFirstPreorder are other names for DepthFirst: a node is yielded
    /// before its children.
    /// </summary>
    public enum GraphSearchAlgorithm
    {
        DepthFirst,
        BreadthFirst,

        DepthFirstSearch = DepthFirst,
        DepthFirstPreorder = DepthFirst,
    }
}
