using System;
using System.Collections.Generic;
using Ixvatro.Utility.TextTemplating.DirectiveProcessors;

namespace Ixvatro.Utility.TextTemplating.Hosts
{
    /// <summary>
    /// A template host that also takes &lt;#@ property #&gt; directives. The generated property
    /// getters read their values from ProvidedProperties, so the caller fills it before running
    /// the template.
    /// </summary>
    public class ParameterizedTemplateHost : DefaultTemplateHost
    {
        public ParameterizedTemplateHost()
        {
            this.ProvidedProperties = new Dictionary<string, object>();
        }

        public IDictionary<string, object> ProvidedProperties { get; private set; }

        public override Type ResolveDirectiveProcessor(string processorName)
        {
            if (String.Compare(processorName, PropertyDirectiveProcessor.DirectiveName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return typeof(PropertyDirectiveProcessor);
            }

            return base.ResolveDirectiveProcessor(processorName);
        }
    }
}
