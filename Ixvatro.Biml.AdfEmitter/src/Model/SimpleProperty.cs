using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// A property whose value is written as it is: a string, number, boolean or a ready JSON token.
    /// </summary>
    public class SimpleProperty : PropertyBase
    {
        public SimpleProperty(string name, object value)
            : base(name)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public override JToken ToJson()
        {
            return Value == null ? JValue.CreateNull() : JToken.FromObject(Value);
        }
    }
}
