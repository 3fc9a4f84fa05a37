using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Model
{
    /// <summary>
    /// The entries of one JSON object, in the order they were added. A JSON object holds each key
    /// once, so adding a property under a name already present replaces the earlier one in place.
    /// </summary>
    public class PropertyCollection : Collection<PropertyBase>
    {
        protected override void InsertItem(int index, PropertyBase item)
        {
            var existing = this.FirstOrDefault(x => x.Name == item.Name);
            if (existing != null)
            {
                SetItem(IndexOf(existing), item);
                return;
            }

            base.InsertItem(index, item);
        }

        public JObject ToJson()
        {
            var result = new JObject();
            foreach (var property in this)
            {
                result.Add(property.Name, property.ToJson());
            }

            return result;
        }
    }
}
