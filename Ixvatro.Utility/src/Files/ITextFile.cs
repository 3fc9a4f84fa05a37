namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// A file with a path and text content, such as one held in a bundle.
    /// </summary>
    public interface ITextFile
    {
        string FilePath { get; }

        string Text { get; }
    }
}
