namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// A work list that hands items out one at a time, first-in-first-out or last-in-first-out.
    /// </summary>
    public interface IOneInOneOutCollection<T>
    {
        T Peek();

        void Clear();
    }
}
