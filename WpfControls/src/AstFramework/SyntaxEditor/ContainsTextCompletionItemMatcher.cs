using System.Text.RegularExpressions;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    /// <summary>
    /// Defines a matcher for filtering completion items.
    /// </summary>
    public class ContainsTextCompletionItemMatcher : RegexCompletionItemMatcherBase
    {
        /// <summary>
        /// Gets the unique key that identifies an instance of this class.
        /// </summary>
        /// <returns>The unique key that identifies an instance of this class.</returns>
        public override string Key
        {
            get
            {
                return "ContainsTextCompletionItemMatcher";
            }
        }

        /// <summary>
        /// Gets the regular expression instance used by this class.
        /// </summary>
        /// <param name="text">The text used to crete the regular expression.</param>
        /// <returns>The <see cref="Regex"/> instance used by this class.</returns>
        protected override Regex GetRegex(string text)
        {
            // The typed text is escaped so it matches literally. The leading .* lets it match
            // anywhere in the item, ignoring case, so "col" matches "DataColumn".
            return new Regex(".*(" + Regex.Escape(text) + ")", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
