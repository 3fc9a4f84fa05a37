namespace Ixvatro.Utility.Intellisense
{
    /// <summary>
    /// The image a completion list shows beside a <see cref="CompletionItem"/>.
    /// </summary>
    public enum ImageType
    {
        None,
    }
}
