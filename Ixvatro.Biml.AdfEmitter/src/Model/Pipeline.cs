namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A pipeline file (the pipeline folder of a factory); its activities sit beside the type.
    /// </summary>
    public class Pipeline : AdfResource
    {
        public Pipeline(string name, string type)
            : base(name, type)
        {
        }
    }
}
