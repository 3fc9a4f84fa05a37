using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Xml;
using Newtonsoft.Json;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Helpers the engine shares: creating model items by type, expanding input paths, and small
    /// value conversions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Creates an item of the given model type through its (IFrameworkItem parentItem)
        /// constructor. Returns null when the type has no such constructor.
        /// </summary>
        public static IFrameworkItem CreateFrameworkItemInstance(IFrameworkItem parentItem, BimlFile bimlFile, Type type, bool forceDisableIncrementalChangeTracking)
        {
            ConstructorInfo constructorInfo = type.GetConstructor(new[] { typeof(IFrameworkItem) });
            if (constructorInfo == null)
            {
                return null;
            }

            var item = (IFrameworkItem)constructorInfo.Invoke(new object[] { parentItem });
            item.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
            if (bimlFile != null)
            {
                item.BimlFile = bimlFile;
            }

            return item;
        }

        /// <summary>
        /// Expands each input path: a folder gives the files under it, a path with wildcards in
        /// its file name gives the matching files, and any other path is returned as given.
        /// </summary>
        public static IEnumerable<string> FileListFromInputPaths(IEnumerable<string> inputPaths)
        {
            var files = new List<string>();
            if (inputPaths == null)
            {
                return files;
            }

            foreach (string inputPath in inputPaths)
            {
                if (string.IsNullOrWhiteSpace(inputPath))
                {
                    continue;
                }

                if (Directory.Exists(inputPath))
                {
                    files.AddRange(Directory.GetFiles(inputPath, "*", SearchOption.AllDirectories));
                }
                else if (inputPath.IndexOfAny(new[] { '*', '?' }) >= 0)
                {
                    string directory = Path.GetDirectoryName(inputPath);
                    if (string.IsNullOrEmpty(directory))
                    {
                        directory = Directory.GetCurrentDirectory();
                    }

                    if (Directory.Exists(directory))
                    {
                        files.AddRange(Directory.GetFiles(directory, Path.GetFileName(inputPath)));
                    }
                }
                else
                {
                    files.Add(inputPath);
                }
            }

            return files;
        }

        /// <summary>
        /// Finds the model type for an element held by the given property. The property's type (or
        /// its collection's item type) is the base; a concrete type of the base's assembly whose
        /// schema name is the element name wins. Without one, the base itself is returned when it
        /// can be created and an exact match is not required, otherwise null.
        /// </summary>
        public static Type GetFrameworkItemType(PropertyInfo parentPropertyInfo, string elementName, bool isCollection, bool requiresExactTypeMatch)
        {
            var binding = parentPropertyInfo.GetCustomAttributes(typeof(AstXNameBindingAttribute), true).OfType<AstXNameBindingAttribute>().FirstOrDefault();
            if (binding != null && binding.SubtypeOverride != null && (!requiresExactTypeMatch || binding.Name == elementName))
            {
                return binding.SubtypeOverride;
            }

            Type baseType = parentPropertyInfo.PropertyType;
            if (isCollection)
            {
                Type collectionType = baseType.GetInterfaces().Concat(new[] { baseType })
                    .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ICollection<>));
                if (collectionType != null)
                {
                    baseType = collectionType.GetGenericArguments()[0];
                }
            }

            foreach (Type candidate in baseType.Assembly.GetTypes())
            {
                if (!candidate.IsAbstract && baseType.IsAssignableFrom(candidate)
                    && (candidate.Name == elementName || candidate.Name == "Ast" + elementName + "Node"))
                {
                    return candidate;
                }
            }

            return !requiresExactTypeMatch && !baseType.IsAbstract && !baseType.IsInterface ? baseType : null;
        }

        /// <summary>
        /// True for null, an empty string and an empty collection.
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            if (value == null)
            {
                return true;
            }

            if (value is string text)
            {
                return text.Length == 0;
            }

            if (value is ICollection collection)
            {
                return collection.Count == 0;
            }

            return false;
        }

        /// <summary>
        /// Points the target at the markup the source was read from, so later incremental emission
        /// writes into the source's XML. A source whose markup is not found (a template's output)
        /// gives the target its mapping, so the target is reported at the source's file and line.
        /// </summary>
        public static void MergeBoundXObjects(IFrameworkItem source, IFrameworkItem target)
        {
            if (source == null || target == null || source.XmlMapping == null)
            {
                return;
            }

            XObject xObject = source.XmlMapping.GetXObject();
            if (xObject != null)
            {
                target.XmlMapping = new XmlMapping(xObject, source.XmlMapping.PropertyName, source.XmlMapping.FlowFile);
            }
            else
            {
                target.XmlMapping = source.XmlMapping;
            }
        }

        /// <summary>
        /// Replaces each character that a file name cannot hold with an underscore.
        /// </summary>
        public static string ScrubFileName(string fileName)
        {
            if (fileName == null)
            {
                return null;
            }

            char[] invalidCharacters = Path.GetInvalidFileNameChars();
            return new string(fileName.Select(c => invalidCharacters.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// The JSON literal for a name-value mapping: its raw data when that is a number or a
        /// boolean, otherwise its value as a JSON string (null when it has none).
        /// </summary>
        public static string GetJsonValue(INameValueMapping nameValueMapping)
        {
            object rawData = nameValueMapping.RawData;
            if (rawData is bool || rawData is int || rawData is long || rawData is double || rawData is decimal || rawData is float || rawData is short)
            {
                return JsonConvert.SerializeObject(rawData);
            }

            return nameValueMapping.Value == null ? "null" : JsonConvert.ToString(nameValueMapping.Value);
        }

        /// <summary>
        /// The folder the framework's plug-in assemblies (and their XML documentation files) are loaded from.
        /// </summary>
        public static string PluginDirectory => Path.GetDirectoryName(typeof(Utility).Assembly.Location);

        /// <summary>
        /// Finds the language model assemblies that extend the framework: the loaded assemblies
        /// that declare framework transformers, namespace mappings or schema fragments for it.
        /// </summary>
        public static class ModelPluginLoader
        {
            public static IEnumerable<Assembly> PluginAssemblies
            {
                get
                {
                    return AppDomain.CurrentDomain.GetAssemblies()
                        .Where(assembly => !assembly.IsDynamic
                            && (assembly.IsDefined(typeof(FlowLanguageExtensionFrameworkTransformerAttribute), false)
                                || assembly.IsDefined(typeof(FlowLanguageExtensionNamespaceMappingAttribute), false)
                                || assembly.IsDefined(typeof(FlowLanguageExtensionSchemaFragmentMappingAttribute), false)))
                        .ToList();
                }
            }
        }
    }
}
