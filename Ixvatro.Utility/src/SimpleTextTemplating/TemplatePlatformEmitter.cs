#region Namespaces

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

#endregion

namespace Ixvatro.Utility.SimpleTextTemplating
{
    /// <summary>
    /// Fills one template: values are given by position (the constructor's parameters) or by
    /// parameter name (Map), and Emit puts each into the {n} marks of its position. Positions
    /// never given stay empty.
    /// </summary>
    public class TemplatePlatformEmitter
    {
        private readonly Template _template;
        private readonly Dictionary<int, string> _values;

        public TemplatePlatformEmitter(TemplateManager templateManager, string templateName)
        {
            _template = templateManager[templateName];
            _values = new Dictionary<int, string>();
        }

        public TemplatePlatformEmitter(TemplateManager templateManager, string templateName, params string[] parameters)
            : this(templateManager, templateName)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                _values[i] = parameters[i];
            }
        }

        /// <summary>
        /// Sets the value of the named parameter; a later Map of the same name replaces it.
        /// </summary>
        public void Map(string key, string value)
        {
            _values[_template.MapDictionary[key]] = value;
        }

        public string Emit()
        {
            var builder = new StringBuilder(_template.Data);
            foreach (var position in _template.MapDictionary.Values.Union(_values.Keys))
            {
                string value;
                _values.TryGetValue(position, out value);
                builder.Replace("{" + position.ToString(CultureInfo.InvariantCulture) + "}", value ?? string.Empty);
            }

            return builder.ToString();
        }
    }
}
