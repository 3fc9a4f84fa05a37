namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A linked service file (the linkedService folder of a factory).
    /// </summary>
    public class LinkedService : AdfResource
    {
        public LinkedService(string name, string type)
            : base(name, type)
        {
        }
    }
}
