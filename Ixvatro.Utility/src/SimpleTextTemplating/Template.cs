/*
 * Holds a named, typed block of template text together with a string-to-int map; all four
 * properties are read-only from outside the class.
 */
#region Namespaces

using System.Collections.Generic;

#endregion

namespace Ixvatro.Utility.SimpleTextTemplating
{
    public class Template
    {
        public Dictionary<string, int> MapDictionary
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public string TemplateType
        {
            get;
            private set;
        }

        public string Data
        {
            get;
            private set;
        }

        public Template(
            string name,
            string type,
            string data)
        {
            // The map starts empty and its reference can't be replaced from outside, though
            // holders of the object can still add or change entries.
            MapDictionary = new Dictionary<string, int>();
            Name = name;
            TemplateType = type;
            Data = data;
        }
    }
}
