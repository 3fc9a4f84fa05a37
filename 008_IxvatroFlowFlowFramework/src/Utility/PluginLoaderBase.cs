using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Utility.Plugin
{
    /// <summary>
    /// Finds the plug-in types in the assemblies of a folder: every concrete type that can be used
    /// as TPlugin, indexed by full name and by the TPluginAttribute attributes it carries.
    /// </summary>
    public class PluginLoader<TPlugin, TPluginAttribute> where TPluginAttribute : Attribute
    {
        private readonly List<string> _assemblyWhitelist;
        private readonly List<string> _assemblyBlacklist;

        public PluginLoader()
            : this(null, null, 0, int.MaxValue)
        {
        }

        /// <summary>
        /// A null whitelist admits every file the blacklist does not name. Both lists hold file
        /// names and are compared ignoring case.
        /// </summary>
        public PluginLoader(IEnumerable<string> assemblyWhitelist, IEnumerable<string> assemblyBlacklist, int minAttributeCount, int maxAttributeCount)
        {
            _assemblyWhitelist = assemblyWhitelist == null ? null : assemblyWhitelist.ToList();
            _assemblyBlacklist = assemblyBlacklist == null ? new List<string>() : assemblyBlacklist.ToList();
            MinAttributeCount = minAttributeCount;
            MaxAttributeCount = maxAttributeCount;
            PluginFolder = Path.GetDirectoryName(typeof(PluginLoader<TPlugin, TPluginAttribute>).Assembly.Location);
            PluginTypesByAttribute = new Dictionary<TPluginAttribute, Type>();
            PluginTypesByAttributeString = new Dictionary<string, Type>();
            PluginTypesByFullName = new Dictionary<string, Type>();
        }

        /// <summary>
        /// The folder whose assemblies are scanned; by default the folder of this assembly.
        /// </summary>
        public string PluginFolder { get; set; }

        public int MinAttributeCount { get; private set; }

        public int MaxAttributeCount { get; private set; }

        public Dictionary<TPluginAttribute, Type> PluginTypesByAttribute { get; private set; }

        public Dictionary<string, Type> PluginTypesByAttributeString { get; private set; }

        public Dictionary<string, Type> PluginTypesByFullName { get; private set; }

        /// <summary>
        /// Scans the plug-in folder. Files that are not .NET assemblies or cannot be loaded are
        /// skipped.
        /// </summary>
        public void LoadPlugins()
        {
            if (string.IsNullOrEmpty(PluginFolder) || !Directory.Exists(PluginFolder))
            {
                return;
            }

            foreach (string assemblyPath in Directory.GetFiles(PluginFolder, "*.dll").Concat(Directory.GetFiles(PluginFolder, "*.exe")))
            {
                string fileName = Path.GetFileName(assemblyPath);
                if (_assemblyBlacklist.Any(name => string.Equals(name, fileName, StringComparison.OrdinalIgnoreCase))
                    || (_assemblyWhitelist != null && !_assemblyWhitelist.Any(name => string.Equals(name, fileName, StringComparison.OrdinalIgnoreCase))))
                {
                    continue;
                }

                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(assemblyPath);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                catch (FileLoadException)
                {
                    continue;
                }

                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (type.IsAbstract || type.IsInterface || !typeof(TPlugin).IsAssignableFrom(type) || PluginTypesByFullName.ContainsKey(type.FullName))
                    {
                        continue;
                    }

                    PluginTypesByFullName.Add(type.FullName, type);
                    PopulatePluginTypesLists(type.GetCustomAttributes(typeof(TPluginAttribute), false), type);
                }
            }
        }

        /// <summary>
        /// Registers the type under each attribute and its text; a later type with the same
        /// attribute replaces an earlier one.
        /// </summary>
        protected virtual void PopulatePluginTypesLists(object[] attributeList, Type type)
        {
            foreach (TPluginAttribute attribute in attributeList)
            {
                PluginTypesByAttribute[attribute] = type;
                PluginTypesByAttributeString[attribute.ToString()] = type;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
            catch (FileNotFoundException)
            {
                return new Type[0];
            }
        }
    }
}
