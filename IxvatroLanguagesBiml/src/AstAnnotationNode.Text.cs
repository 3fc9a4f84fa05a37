namespace Ixvatro.Languages.Biml
{
    public partial class AstAnnotationNode
    {
        /// <summary>
        /// The annotation text without its surrounding whitespace; null when there is no text.
        /// </summary>
        public string TrimmedText
        {
            get { return Text == null ? null : Text.Trim(); }
        }
    }
}
