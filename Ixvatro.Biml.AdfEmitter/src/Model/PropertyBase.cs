using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// One named entry of a Data Factory JSON object; the name is the JSON key.
    /// </summary>
    public abstract class PropertyBase
    {
        protected PropertyBase(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public abstract JToken ToJson();
    }
}
