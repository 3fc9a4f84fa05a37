using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A Data Factory resource as it is stored in its own JSON file: { "name": ..., "properties": ... }.
    /// </summary>
    public abstract class AdfResource
    {
        protected AdfResource(string name, string type)
        {
            Name = name;
            Properties = new ResourceProperties(type);
        }

        public string Name { get; private set; }

        public ResourceProperties Properties { get; private set; }

        public JObject ToJson()
        {
            return new JObject { { "name", Name }, { "properties", Properties.ToJson() } };
        }

        public string ToJsonString()
        {
            return ToJson().ToString(Formatting.Indented);
        }
    }
}
