/*
 * Comparer type with only an empty constructor; it holds no state or comparison logic.
 */
namespace Ixvatro.Utility.Compare
{
    public class SsisComparer
    {
        public SsisComparer()
        {
        }
    }
}
