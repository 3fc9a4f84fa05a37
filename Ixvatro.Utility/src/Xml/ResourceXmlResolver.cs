/*
 * Resolves XML entity URIs to manifest resource streams taken from a fixed set of assemblies
 * supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml;

namespace Ixvatro.Utility.Xml
{
    public class ResourceXmlResolver : XmlResolver
    {
        private readonly IEnumerable<Assembly> _pluginAssemblies;

        public override object GetEntity(Uri absoluteUri, string role, System.Type returnType)
        {
            // The URI's original text must be the assembly's full name, then a tab, then the
            // resource name. Without a tab, IndexOf gives -1 and Substring throws.
            int separator = absoluteUri.OriginalString.IndexOf('\t');
            string assemblyName = absoluteUri.OriginalString.Substring(0, separator);
            string resourceName = absoluteUri.OriginalString.Substring(separator + 1);

            // Assemblies are matched by exact FullName; with no match the method returns null.
            Assembly assembly = _pluginAssemblies.FirstOrDefault(item => item.FullName == assemblyName);

            if (assembly != null)
            {
                return assembly.GetManifestResourceStream(resourceName);
            }

            return null;
        }

        public override ICredentials Credentials { set { throw new System.NotSupportedException(); } }

        public ResourceXmlResolver(IEnumerable<Assembly> pluginAssemblies)
        {
            this._pluginAssemblies = pluginAssemblies;
        }
    }
}
