using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A property that is itself a JSON object, such as a copy source, a sink or their store
    /// settings. When a type is given it is the object's first "type" entry.
    /// </summary>
    public class NestedTypeProperty : PropertyBase
    {
        public NestedTypeProperty(string name)
            : this(name, null)
        {
        }

        public NestedTypeProperty(string name, string type)
            : base(name)
        {
            Properties = new PropertyCollection();
            if (type != null)
            {
                Properties.Add(new SimpleProperty("type", type));
            }
        }

        public PropertyCollection Properties { get; private set; }

        public override JToken ToJson()
        {
            return Properties.ToJson();
        }
    }
}
