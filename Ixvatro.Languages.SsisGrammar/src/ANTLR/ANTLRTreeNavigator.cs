using System.Collections.Generic;
using Antlr.Runtime.Tree;

namespace Ixvatro.Languages.ANTLR
{
    public static class ANTLRTreeNavigator
    {
        /// <summary>
        /// Every node of the tree, depth first: a node comes before its children, and the children
        /// in order. A null tree yields nothing.
        /// </summary>
        public static IEnumerable<ITree> Search(ITree tree)
        {
            if (tree == null)
            {
                yield break;
            }

            yield return tree;
            for (int i = 0; i < tree.ChildCount; i++)
            {
                foreach (var node in Search(tree.GetChild(i)))
                {
                    yield return node;
                }
            }
        }
    }
}
