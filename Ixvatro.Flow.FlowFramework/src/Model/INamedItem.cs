/*
 * Anything with a readable and writable string Name.
 */
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface INamedItem
    {
        string Name { get; set; }
    }
}
