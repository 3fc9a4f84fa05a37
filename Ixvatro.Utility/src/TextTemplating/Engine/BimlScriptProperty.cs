/*
 * Holds a template property's name, type name and required flag. It is built either from explicit
 * values or from a parsed directive. The directive constructor fills the fields only when the
 * directive is named "property". Any other directive leaves Name and TypeName null and IsRequired
 * false.
 */
using System;
using System.Dynamic;
using Ixvatro.Utility.TextTemplating.DirectiveProcessors;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    public class BimlScriptProperty
    {
        public String Name { get; set; }

        public String TypeName { get; set; }

        public Boolean IsRequired { get; set; }

        public BimlScriptProperty(String name, String typeName, Boolean isRequired)
        {
            this.Name = name;
            this.TypeName = typeName;
            this.IsRequired = isRequired;
        }

        public BimlScriptProperty(Directive propertyDirective)
        {
            if(propertyDirective.Name == "property")
            {
                if (propertyDirective.Attributes.ContainsKey("name"))
                {
                    Name = propertyDirective.Attributes["name"];
                }

                if (propertyDirective.Attributes.ContainsKey("type"))
                {
                    TypeName = propertyDirective.Attributes["type"];
                }

                // The required flag is not read here but comes from the directive processor's own
                // parsing of the attributes, called with a null first argument.
                IsRequired = PropertyDirectiveProcessor.GetPropertyRequired(null, propertyDirective.Attributes);
            }
        }
    }
}
