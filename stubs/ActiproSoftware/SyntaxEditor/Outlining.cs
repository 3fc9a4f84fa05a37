// Stand-in for the outlining node definitions of the editor controls library
// (ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining), written from the callers in 011 (the Biml element node
// definition, which shows a collapsed element as its start tag).
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining
{
    /// <summary>
    /// A collapsible region of a document.
    /// </summary>
    public interface IOutliningNode
    {
        IOutliningNodeDefinition Definition { get; }

        TextSnapshotRange SnapshotRange { get; }
    }

    public interface IOutliningNodeDefinition
    {
        string Key { get; }

        object GetCollapsedContent(IOutliningNode node);
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation
{
    /// <summary>
    /// A kind of outlining node.
    /// </summary>
    public class OutliningNodeDefinition : IOutliningNodeDefinition
    {
        public OutliningNodeDefinition(string name)
        {
            Key = name;
        }

        public string Key { get; private set; }

        /// <summary>
        /// Gets or sets whether nodes of this kind hold an implementation (a body) rather than a declaration.
        /// </summary>
        public bool IsImplementation { get; set; }

        /// <summary>
        /// What a collapsed node shows; "..." unless a derived class says otherwise.
        /// </summary>
        public virtual object GetCollapsedContent(IOutliningNode node)
        {
            return "...";
        }
    }
}
