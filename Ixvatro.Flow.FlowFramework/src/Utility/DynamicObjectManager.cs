/*
 * Holds generated C# and VB source for dynamic object providers and regenerates it on demand.
 * Callers mark providers stale with RegisterChange or drop them with Remove. RebuildDynamicObjects
 * then asks each stale provider for code in both languages, stores it per provider and raises
 * DynamicLanguageObjectsAssemblyChanged. GetDynamicLanguageObjectCodeFiles hands the stored code
 * to consumers, and the two timestamps let them tell whether code changed since their last build.
 * A shared instance lives in a static field, though the public constructor also allows separate
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public class DynamicObjectManager
    {
        public Assembly LanguageAssembly { get; private set; }

        static DynamicObjectManager _dynamicObjectManager;

        /// <summary>
        /// The assembly passed on the first call is kept, and later arguments are ignored until
        /// ClearInstance resets the field.
        /// </summary>
        public static DynamicObjectManager GetInstance(Assembly languageAssembly)
        {
            if (_dynamicObjectManager == null)
            {
                _dynamicObjectManager = new DynamicObjectManager(languageAssembly);
            }

            return _dynamicObjectManager;
        }

        public static void ClearInstance()
        {
            _dynamicObjectManager = null;
        }

        /// <summary>
        /// Providers whose code must be regenerated on the next rebuild. Being a set, it queues a
        /// provider registered twice only once.
        /// </summary>
        readonly HashSet<IDynamicObjectProvider> _staleDynamicObjectProviders;
        /// <summary>
        /// Latest generated code per provider for each language. Entries may be null, and
        /// GetDynamicLanguageObjectCodeFiles filters those out.
        /// </summary>
        readonly Dictionary<IDynamicObjectProvider, string> _csDynamicObjectProviderCodeFiles = new Dictionary<IDynamicObjectProvider, string>();
        readonly Dictionary<IDynamicObjectProvider, string> _vbDynamicObjectProviderCodeFiles = new Dictionary<IDynamicObjectProvider, string>();

        public DynamicObjectManager(Assembly languageAssembly)
        {
            LastDynamicObjectCodeFileChangeDateTime = DateTime.UtcNow;
            LanguageAssembly = languageAssembly;
            _staleDynamicObjectProviders = new HashSet<IDynamicObjectProvider>();
        }

        /// <summary>
        /// Drops the provider's pending regeneration and its stored code in both languages, and
        /// counts as a change for the timestamp.
        /// </summary>
        public void Remove(IDynamicObjectProvider dynamicObjectProvider)
        {
            _staleDynamicObjectProviders.Remove(dynamicObjectProvider);
            _csDynamicObjectProviderCodeFiles.Remove(dynamicObjectProvider);
            _vbDynamicObjectProviderCodeFiles.Remove(dynamicObjectProvider);
            LastDynamicObjectCodeFileChangeDateTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Only marks and timestamps the provider; code is generated later by
        /// RebuildDynamicObjects.
        /// </summary>
        public void RegisterChange(IDynamicObjectProvider dynamicObjectProvider)
        {
            _staleDynamicObjectProviders.Add(dynamicObjectProvider);
            LastDynamicObjectCodeFileChangeDateTime = DateTime.UtcNow;
        }

        public void RebuildDynamicObjects()
        {
            // Nothing happens unless the licensed EnableMetadataModels feature is on or when no
            // provider is stale. In those cases neither the build time nor the event changes.
            if (LicensedFeatureManager.GetInstance().EnableMetadataModels)
            {
                // Remembers the provider being processed so a failure can be reported against it.
                IDynamicObjectProvider currentDynamicObjectProvider = null;

                try
                {
                    if (_staleDynamicObjectProviders.Count > 0)
                    {
                        foreach (IDynamicObjectProvider dynamicObjectProvider in _staleDynamicObjectProviders)
                        {
                            currentDynamicObjectProvider = dynamicObjectProvider;
                            _csDynamicObjectProviderCodeFiles[dynamicObjectProvider] = dynamicObjectProvider.GenerateDynamicObjectCode("cs");
                            _vbDynamicObjectProviderCodeFiles[dynamicObjectProvider] = dynamicObjectProvider.GenerateDynamicObjectCode("vb");
                        }
                        // The set is cleared only after every stale provider has produced both
                        // languages. If one throws, all stay queued for the next rebuild, while
                        // code already stored for earlier providers is kept.
                        _staleDynamicObjectProviders.Clear();

                        DynamicLanguageObjectsAssemblyBuildDateTime = DateTime.UtcNow;
                        if (DynamicLanguageObjectsAssemblyChanged != null)
                        {
                            // Raised with a null sender and with args naming
                            // DynamicLanguageObjectsAssembly and carrying two null values.
                            DynamicLanguageObjectsAssemblyChanged(null, new VulcanPropertyChangedEventArgs("DynamicLanguageObjectsAssembly", null, null));
                        }                        
                    }
                }
                catch (Exception e)
                {
                    // A failed rebuild resets the build time to DateTime.MinValue.
                    DynamicLanguageObjectsAssemblyBuildDateTime = DateTime.MinValue;

                    try
                    {
                        // The error can be attached only when the failing provider is also an
                        // IFrameworkItem. Otherwise the exception ends here without a report.
                        var fi = currentDynamicObjectProvider as IFrameworkItem;
                        if (fi != null)
                        {
                            string failureMessage =
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    "An exception occurred while creating dynamic objects for '{0}': {1}\r\n{2}",
                                    fi.ItemLabel,
                                    e.Message,
                                    ScriptBuilder.GetTemplateAdjustedStackTrace(e)
                                    
                                    );
                            // Reported to the template expansion reporter of the item's Biml file,
                            // with the label, the exception message and a template-adjusted stack
                            // trace.
                            fi.BimlFile.TemplateExpansionValidationReporter.Report(fi, Severity.Error, failureMessage, string.Empty);
                        }
                    }
                    catch (Exception)
                    {
                        // There was a problem remapping to the biml / template file, ignore
                    }
                }
            }
        }

        public event EventHandler<VulcanPropertyChangedEventArgs> DynamicLanguageObjectsAssemblyChanged;

        /// <summary>
        /// "cs", or any name starting with "C#" in any case, selects C# code, and a "VB" prefix
        /// selects VB code. Null gives an empty list, while any other name returns null. Each call
        /// builds a new list.
        /// </summary>
        public IList<string> GetDynamicLanguageObjectCodeFiles(string language)
        {
            if (language == null)
            {
                return new List<string>();
            }
            else if(language == "cs" || language.StartsWith("C#", StringComparison.OrdinalIgnoreCase))
            {
                return _csDynamicObjectProviderCodeFiles.Values.Where(i => i != null).ToList();
            }
            else if(language.StartsWith("VB", StringComparison.OrdinalIgnoreCase))
            {
                return _vbDynamicObjectProviderCodeFiles.Values.Where(i => i != null).ToList();
            }
            return null;
        }

        /// <summary>
        /// Advanced at construction and by RegisterChange and Remove, but not by rebuilds, so it
        /// records when provider code last went stale.
        /// </summary>
        public DateTime LastDynamicObjectCodeFileChangeDateTime { get; private set; }

        /// <summary>
        /// Set when a rebuild stores new code and reset to DateTime.MinValue after a failed one.
        /// </summary>
        public DateTime DynamicLanguageObjectsAssemblyBuildDateTime { get; private set; }
    }
}
