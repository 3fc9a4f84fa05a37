namespace Ixvatro.Utility.Tuples
{
    /// <summary>
    /// A triple of values, such as the (referencing item, property name, referenced item) entries of
    /// the object model's reference lists. Equality is by value, as for System.Tuple.
    /// </summary>
    public class Tuple<T1, T2, T3> : System.Tuple<T1, T2, T3>
    {
        public Tuple(T1 item1, T2 item2, T3 item3)
            : base(item1, item2, item3)
        {
        }
    }
}
