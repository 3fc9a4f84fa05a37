using Ixvatro.Flow.FlowFramework.Engine.Binding;

namespace Ixvatro.Languages.Biml.Cube
{
    public partial class AstActionNode
    {
        /// <summary>
        /// The symbol table of the tree the action belongs to, where its target is looked up by
        /// scoped name; null while the action is detached.
        /// </summary>
        public SymbolTable SymbolTable
        {
            get { return SymbolTableProvider == null ? null : SymbolTableProvider.SymbolTable; }
        }
    }
}
