namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// An item that a <see cref="VulcanCollection{T}"/> string indexer finds by its scoped name.
    /// </summary>
    public interface IScopedNameIndexable
    {
        string ScopedName { get; }
    }
}
