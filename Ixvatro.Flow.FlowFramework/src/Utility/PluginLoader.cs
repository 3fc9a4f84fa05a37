/*
 * Extends the shared plugin loader so that plugin types are registered from their attributes, with
 * problems sent to the run's validation reporter. The constructor can point the plugin folder at a
 * tool subpath. PopulatePluginTypesLists takes a candidate type with its attributes and fills two
 * lookup tables, one keyed by attribute and one by the attribute's text.
 */
using System;
using System.Collections.Generic;

using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Files;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public class PluginLoader<TPlugin, TPluginAttribute> : Ixvatro.Utility.Plugin.PluginLoader<TPlugin, TPluginAttribute> where TPluginAttribute : Attribute
    {
        readonly RunnableContext runnableContext;

        /// <summary>
        /// The whitelist, blacklist and attribute count bounds go to the base loader. PluginFolder
        /// is replaced only when a subpath is given; otherwise the base setting stands.
        /// </summary>
        public PluginLoader(
            RunnableContext runnableContext,
            IEnumerable<string> assemblyWhitelist,
            IEnumerable<string> assemblyBlacklist,
            string pluginSubpath,
            int minAttributeCount,
            int maxAttributeCount) :
                base(
                    assemblyWhitelist,
                    assemblyBlacklist,
                    minAttributeCount,
                    maxAttributeCount)
        {
            this.runnableContext = runnableContext;
            if (pluginSubpath != null)
            {
                PluginFolder = PathManager.GetToolSubpath(pluginSubpath);
            }
        }

        protected override void PopulatePluginTypesLists(Object[] attributeList, Type type)
        {
            // A type with a null or empty attribute list is not registered.
            if (attributeList != null && attributeList.Length > 0)
            {
                // An attribute count outside MinAttributeCount..MaxAttributeCount only raises a
                // warning, and every attribute is still registered below.
                if (attributeList.Length > MaxAttributeCount || 
                    attributeList.Length < MinAttributeCount)
                {
                    runnableContext.ValidationReporter.Report(
                        Severity.Warning,
                        Resources.WarningMultiplePhaseFriendlyNames,
                        type.AssemblyQualifiedName);
                }
                
                // Each attribute registers the type twice, by attribute object and by its ToString
                // text, and each table is checked separately. A repeat reports an error and keeps
                // the first type. For example, if a second type's attribute prints the same text
                // as an earlier one, an error is reported and lookups by that text still return
                // the earlier type.
                foreach (TPluginAttribute attribute in attributeList)
                {
                    var phaseFriendlyName = attribute.ToString();
                    if (PluginTypesByAttribute.ContainsKey(attribute))
                    {
                        runnableContext.ValidationReporter.Report(
                            Severity.Error, 
                            Resources.ErrorDuplicatePhaseFriendlyNameFound, 
                            phaseFriendlyName);
                    }
                    else
                    {
                        PluginTypesByAttribute.Add(attribute, type);
                    }
                    if (PluginTypesByAttributeString.ContainsKey(phaseFriendlyName))
                    {
                        runnableContext.ValidationReporter.Report(
                            Severity.Error,
                            Resources.ErrorDuplicatePhaseFriendlyNameFound,
                            phaseFriendlyName);
                    }
                    else
                    {
                        PluginTypesByAttributeString.Add(phaseFriendlyName, type);
                    }
                }
            }
        }
    }
}
