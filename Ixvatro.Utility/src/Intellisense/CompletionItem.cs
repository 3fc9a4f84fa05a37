/*
 * Holds one completion entry: its display text and image type, plus optional HTML content, text to
 * insert before and after, and a caller-owned tag. Each longer constructor chains to the next
 * shorter one, so every field set by a shorter overload is also set by the longer ones, and any
 * field that is not supplied stays null.
 */
namespace Ixvatro.Utility.Intellisense
{
    public class CompletionItem
    {
        public CompletionItem(string text, ImageType imageType)
        {
            Text = text;
            ImageType = imageType;
        }

        public CompletionItem(string text, ImageType imageType, string htmlContent) : this(text, imageType)
        {
            HtmlContent = htmlContent;
        }

        public CompletionItem(string text, ImageType imageType, string htmlContent, string autoCompletePreText, string autoCompletePostText) : this(text, imageType, htmlContent)
        {
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
        }

        /// <summary>
        /// The class never reads Tag; it only carries it for the caller.
        /// </summary>
        public CompletionItem(string text, ImageType imageType, string htmlContent, string autoCompletePreText, string autoCompletePostText, object tag) : this(text, imageType, htmlContent, autoCompletePreText, autoCompletePostText)
        {
            Tag = tag;
        }

        public string AutoCompletePostText { get; set; }

        public string AutoCompletePreText { get; set; }

        public string HtmlContent { get; set; }

        public ImageType ImageType { get; set; }

        public object Tag { get; set; }

        public string Text { get; set; }
    }
}
