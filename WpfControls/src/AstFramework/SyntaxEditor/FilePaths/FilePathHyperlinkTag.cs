namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths
{
    using System.IO;
    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Tagging;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;
    using System.Linq;

    public class FilePathHyperlinkTag : ITag
    {
        public string FilePath { get; private set; }

        public FilePathHyperlinkTag(string filePath)
        {
            // Get the full path of the file
            FilePath = new FileInfo(filePath).FullName;
        }

        /// <summary>
        /// The reader must be on a token, because its range is read without a null check. Returns
        /// the first tag over that token, or null.
        /// </summary>
        public static FilePathHyperlinkTag GetTag(ITagAggregator<FilePathHyperlinkTag> aggregator, ITextSnapshotReader reader)
        {
            var result = aggregator.GetTags(new TextSnapshotRange(reader.Snapshot, reader.Token.TextRange)).FirstOrDefault();

            if (result != null)
                return result.Tag;
            else
                return null;
        }

        /// <summary>
        /// Retrieves the quick info string for the given position from any FilePathHyperlinkTag objects.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="position">The position at which to retrieve a quick info string.</param>
        /// <returns>A quick info string for the given position, or <c>null</c> if none exists.</returns>
        public static string GetQuickInfo(ITextView view, TextPosition position)
        {
            var aggregator = view.CreateTagAggregator<FilePathHyperlinkTag>();

            // The reader is taken on the document's current snapshot at the given position.
            var reader = ((ITextDocument)view.SyntaxEditor.Document).CurrentSnapshot.GetReader(position);

            if (reader.Token == null)
                return null;

            return FilePathHyperlinkTag.GetQuickInfo(aggregator, reader);
        }

        /// <summary>
        /// Retrieves the quick info string for the given position from any FilePathHyperlinkTag objects.
        /// </summary>
        /// <param name="aggregator">The tag aggregator that provides the tags.</param>
        /// <param name="reader">A reader to the source data.</param>
        /// <returns>A quick info string for the given position, or <c>null</c> if none exists.</returns>
        public static string GetQuickInfo(ITagAggregator<FilePathHyperlinkTag> aggregator, ITextSnapshotReader reader)
        {
            // Check for an existing tag at the position
            FilePathHyperlinkTag tag = GetTag(aggregator, reader);

            if (tag != null)
                return "<span style=\"color: #0000ff;\">Referenced File</span> <b>" + Path.GetFileName(tag.FilePath) + "</b><br/><span style=\"color: #008000;\">Ctrl + Click to open " + tag.FilePath +"</span>";

            return null;
        }
    }
}
