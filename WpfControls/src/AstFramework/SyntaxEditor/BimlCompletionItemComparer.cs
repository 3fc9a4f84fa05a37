using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using System.Collections.Generic;

/// <summary>
/// Defines a comparer that sorts the completion list
/// </summary>
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Sorts completion items, placing items that start with a slash after all others
    /// </summary>
    public class BimlCompletionItemComparer : IComparer<ICompletionItem>
    {
        /// <summary>
        /// Items whose text starts with "/" always sort after the rest. Each group is ordered by
        /// culture-sensitive text, e.g. "Column", "Table", then "/Package".
        /// </summary>
        public int Compare(ICompletionItem x, ICompletionItem y)
        {
            bool xIsSlash = x.Text.StartsWith("/", System.StringComparison.CurrentCulture);
            bool yIsSlash = y.Text.StartsWith("/", System.StringComparison.CurrentCulture);
            if (xIsSlash && !yIsSlash)
                return 1;
            if (yIsSlash && !xIsSlash)
                return -1;

            return string.Compare(x.Text, y.Text, System.StringComparison.CurrentCulture);
        }
    }
}
