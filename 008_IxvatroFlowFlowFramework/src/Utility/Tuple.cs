namespace Ixvatro.Utility.Tuples
{
    /// <summary>
    /// A fixed group of three values, such as (referencing item, property name, referenced item).
    /// </summary>
    public class Tuple<T1, T2, T3> : System.Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
            : base(item1, item2, item3)
        {
        }
    }
}
