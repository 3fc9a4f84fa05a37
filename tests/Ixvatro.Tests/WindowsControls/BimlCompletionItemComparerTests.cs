/*
 * Sorts a mixed list of completion entries with BimlCompletionItemComparer and checks the text
 * order that results.
 */
namespace Ixvatro.Tests.WindowsControls
{
    using System.Collections.Generic;
    using System.Linq;

    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

    using Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

    using Xunit;

    /// <summary>
    /// The Biml completion list shows element names in order, with closing-tag entries ("/...") after all of them.
    /// </summary>
    public class BimlCompletionItemComparerTests
    {
        [Fact]
        public void ClosingTagEntriesComeAfterTheElementNames()
        {
            // The list interleaves the two kinds of entry and starts with a closing one. A plain
            // ordinal sort would place every "/" entry first, because '/' sorts before letters, so
            // this order tests the comparer's own rule.
            var items = new List<ICompletionItem>
            {
                new CompletionItem("/Packages", null),
                new CompletionItem("Package", null),
                new CompletionItem("/Connections", null),
                new CompletionItem("Connection", null)
            };

            items.Sort(new BimlCompletionItemComparer());

            Assert.Equal(new[] { "Connection", "Package", "/Connections", "/Packages" }, items.Select(item => item.Text).ToArray());
        }
    }
}
