namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A dataset file (the dataset folder of a factory).
    /// </summary>
    public class Dataset : AdfResource
    {
        public Dataset(string name, string type)
            : base(name, type)
        {
        }
    }
}
