namespace Ixvatro.Utility.Naming
{
    /// <summary>
    /// An object known by a name, such as the items a name generator checks new names against.
    /// </summary>
    public interface INamedObject
    {
        string Name { get; }
    }
}
