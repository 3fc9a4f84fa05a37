using Ixvatro.Flow.FlowFramework.Model;
namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Determines how far up or down the ancestral chain a name requirement extends.
    /// </summary>
    public enum PermittedScope
    {
        /// <summary>
        /// Search extends the entire scope.
        /// </summary>
        Any,

        /// <summary>
        /// Search is limited to the current item.
        /// </summary>
        Self,
        
        /// <summary>
        /// Search is limited to self and nearest ancestor
        /// </summary>
        SelfAndAncestor,
        
        /// <summary>
        /// Search is limited to nearest ancestor.
        /// </summary>
        Ancestor,
        
        /// <summary>
        /// Search is limited to the root node of the AST
        /// </summary>
        Root
    }
}
