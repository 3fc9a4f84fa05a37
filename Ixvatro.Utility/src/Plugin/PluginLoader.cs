using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Ixvatro.Utility.Plugin
{
    /// <summary>
    /// Finds the plug-in types in the assemblies of a folder: every concrete class assignable to
    /// TPlugin, registered by full name and by each TPluginAttribute it carries. With a whitelist
    /// only the listed file names are scanned; blacklisted file names never are. Files that are not
    /// loadable .NET assemblies are skipped.
    /// </summary>
    public class PluginLoader<TPlugin, TPluginAttribute> where TPluginAttribute : Attribute
    {
        private readonly HashSet<string> _assemblyWhitelist;
        private readonly HashSet<string> _assemblyBlacklist;

        public Dictionary<TPluginAttribute, Type> PluginTypesByAttribute { get; private set; }

        public Dictionary<string, Type> PluginTypesByAttributeString { get; private set; }

        public Dictionary<string, Type> PluginTypesByFullName { get; private set; }

        /// <summary>
        /// The folder scanned; the application base directory unless set.
        /// </summary>
        public string PluginFolder { get; protected set; }

        public int MinAttributeCount { get; private set; }

        public int MaxAttributeCount { get; private set; }

        public PluginLoader()
            : this(null, null, 0, int.MaxValue)
        {
        }

        public PluginLoader(IEnumerable<string> assemblyWhitelist, IEnumerable<string> assemblyBlacklist, int minAttributeCount, int maxAttributeCount)
        {
            _assemblyWhitelist = assemblyWhitelist == null ? null : new HashSet<string>(assemblyWhitelist, StringComparer.OrdinalIgnoreCase);
            _assemblyBlacklist = new HashSet<string>(assemblyBlacklist ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            MinAttributeCount = minAttributeCount;
            MaxAttributeCount = maxAttributeCount;
            PluginFolder = System.AppDomain.CurrentDomain.BaseDirectory;

            PluginTypesByAttribute = new Dictionary<TPluginAttribute, Type>();
            PluginTypesByAttributeString = new Dictionary<string, Type>();
            PluginTypesByFullName = new Dictionary<string, Type>();
        }

        /// <summary>
        /// Scans the .dll and .exe files of PluginFolder and registers the plug-in types found.
        /// </summary>
        public void LoadPlugins()
        {
            var files = Directory.GetFiles(PluginFolder, "*.dll").Concat(Directory.GetFiles(PluginFolder, "*.exe"));
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                if (_assemblyBlacklist.Contains(fileName) || (_assemblyWhitelist != null && !_assemblyWhitelist.Contains(fileName)))
                {
                    continue;
                }

                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                catch (FileLoadException)
                {
                    continue;
                }

                foreach (var type in GetLoadableTypes(assembly))
                {
                    if (type.IsClass && !type.IsAbstract && IsPluginType(type) && !PluginTypesByFullName.ContainsKey(type.FullName))
                    {
                        PluginTypesByFullName.Add(type.FullName, type);
                        PopulatePluginTypesLists(type.GetCustomAttributes(typeof(TPluginAttribute), false), type);
                    }
                }
            }
        }

        /// <summary>
        /// Registers type under each of its attributes and under each attribute's text; a later
        /// type with the same attribute replaces an earlier one.
        /// </summary>
        protected virtual void PopulatePluginTypesLists(Object[] attributeList, Type type)
        {
            foreach (TPluginAttribute attribute in attributeList)
            {
                PluginTypesByAttribute[attribute] = type;
                PluginTypesByAttributeString[attribute.ToString()] = type;
            }
        }

        /// <summary>
        /// A type whose members refer to assemblies that are not there cannot be a plug-in.
        /// </summary>
        private static bool IsPluginType(Type type)
        {
            try
            {
                return typeof(TPlugin).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }
    }
}
