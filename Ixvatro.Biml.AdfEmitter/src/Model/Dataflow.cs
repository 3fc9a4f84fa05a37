namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A data flow file (the dataflow folder of a factory).
    /// </summary>
    public class Dataflow : AdfResource
    {
        public Dataflow(string name, string type)
            : base(name, type)
        {
        }
    }
}
