using System;

using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Outlining.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Provides outlining support for a Biml Element in the Markup Code Editor
    /// </summary>
    public class BimlElementOutliningNodeDefinition : OutliningNodeDefinition
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public BimlElementOutliningNodeDefinition() : base(name: "BimlElement")
        {
            IsImplementation = true;
        }

        /// <summary>
        /// Gets the content shown for a <see cref="T:OutliningNode"/> that is currently collapsed.
        /// </summary>
        /// <param name="node">The <see cref="IOutliningNode"/> for which to return the associated text.</param>
        /// <returns>An <see cref="Object"/> representing the collapsed node content.</returns>
        public override object GetCollapsedContent(IOutliningNode node)
        {
            if (node == null)
            {
                // A null node falls back to the base content.
                return base.GetCollapsedContent(node);
            }

            TextSnapshotRange nodeRange = node.SnapshotRange;
            // Only the node's first line is used, and the range is clipped to the node's end when
            // the node ends on that line.
            int lineTerminatorOffset = nodeRange.StartLine.EndOffset;
            string fullText = nodeRange.Snapshot.GetSubstring(new TextRange(nodeRange.StartOffset, Math.Min(nodeRange.EndOffset, lineTerminatorOffset)));
            // Cutting at the first '>' shows the opening tag without its bracket. For example,
            // <Package Name="Load"> collapses to <Package Name="Load"...
            int gtIndex = fullText.IndexOf('>');

            if (gtIndex != -1)
            {
                return fullText.Substring(0, gtIndex) + "...";
            }
            else
            {
                // When the tag spans lines, the whole first-line part is shown with "..."
                // appended.
                return fullText + "...";
            }
        }
    }
}
