using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// The "properties" object of a Data Factory resource: its type, the entries that sit beside
    /// the type (a dataset's linked service, a pipeline's activities) and the "typeProperties"
    /// object, which is left out when empty.
    /// </summary>
    public class ResourceProperties
    {
        public ResourceProperties(string type)
        {
            Type = type;
            Properties = new PropertyCollection();
            TypeProperties = new PropertyCollection();
        }

        public string Type { get; private set; }

        public PropertyCollection Properties { get; private set; }

        public PropertyCollection TypeProperties { get; private set; }

        public JObject ToJson()
        {
            var result = new JObject();
            if (Type != null)
            {
                result.Add("type", Type);
            }

            foreach (var property in Properties)
            {
                result.Add(property.Name, property.ToJson());
            }

            if (TypeProperties.Count > 0)
            {
                result.Add("typeProperties", TypeProperties.ToJson());
            }

            return result;
        }
    }
}
