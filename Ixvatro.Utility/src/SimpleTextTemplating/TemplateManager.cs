#region Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

#endregion

namespace Ixvatro.Utility.SimpleTextTemplating
{
    /// <summary>
    /// Loads the templates of an XML document embedded as a manifest resource in any loaded
    /// assembly. The document reads:
    /// <code>
    /// &lt;Templates&gt;
    ///   &lt;Template Name="CreateView" Type="Sql"&gt;
    ///     &lt;Parameter Name="Name" /&gt;
    ///     &lt;Parameter Name="Body" /&gt;
    ///     &lt;Data&gt;CREATE VIEW {0} AS {1}&lt;/Data&gt;
    ///   &lt;/Template&gt;
    /// &lt;/Templates&gt;
    /// </code>
    /// The n-th Parameter (from 0) fills the {n} marks of Data.
    /// </summary>
    public class TemplateManager
    {
        private readonly Dictionary<string, Template> _templates;

        public TemplateManager(string resourceName)
        {
            _templates = new Dictionary<string, Template>();

            var assembly = System.AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(item => !item.IsDynamic && item.GetManifestResourceNames().Contains(resourceName));
            if (assembly == null)
            {
                throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "No loaded assembly embeds the template resource {0}.", resourceName));
            }

            XDocument document;
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                document = XDocument.Load(stream);
            }

            foreach (var element in document.Root.Elements("Template"))
            {
                var template = new Template((string)element.Attribute("Name"), (string)element.Attribute("Type"), (string)element.Element("Data"));
                int index = 0;
                foreach (var parameter in element.Elements("Parameter"))
                {
                    template.MapDictionary.Add((string)parameter.Attribute("Name"), index++);
                }

                _templates.Add(template.Name, template);
            }
        }

        /// <summary>
        /// The template of the given name; KeyNotFoundException when there is none.
        /// </summary>
        public Template this[string templateName]
        {
            get { return _templates[templateName]; }
        }
    }
}
