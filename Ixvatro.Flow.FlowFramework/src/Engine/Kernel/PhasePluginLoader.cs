/*
 * Finds IPhase implementations through a PluginLoader and creates instances of them by name. Each
 * constructor builds the loader and scans for plugins at once, so lookups work as soon as
 * construction finishes. RetrievePhase resolves the name through RetrievePhaseType, which tries
 * the PhaseFriendlyNameAttribute string and then the full type name. It then picks a public
 * constructor whose parameters the supplied dictionary matches by name and exact runtime type.
 * Failures are reported to the RunnableContext's ValidationReporter, and the caller gets null
 * rather than an exception.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Flow.FlowFramework.Utility;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public class PhasePluginLoader
    {
        #region Constructors

        /// <summary>
        /// Passes null for the whitelist, so only the static blacklist narrows which assemblies are
        /// scanned.
        /// </summary>
        public PhasePluginLoader(RunnableContext runnableContext)
        {
            _runnableContext = runnableContext;
            _pluginLoader = new PluginLoader<IPhase, PhaseFriendlyNameAttribute>
                (runnableContext, null, _assemblyBlackList, null, 0, 1);
            _pluginLoader.LoadPlugins();
        }

        /// <summary>
        /// Same as the other constructor, except the caller's whitelist is handed to the loader
        /// together with the shared blacklist.
        /// </summary>
        public PhasePluginLoader(RunnableContext runnableContext, IEnumerable<string> assemblyWhitelist)
        {
            _runnableContext = runnableContext;
            _pluginLoader = new PluginLoader<IPhase, PhaseFriendlyNameAttribute>
                (runnableContext, assemblyWhitelist, _assemblyBlackList, null, 0, 1);
            _pluginLoader.LoadPlugins();
        }

        #endregion

        #region Private

        /// <summary>
        /// A friendly-name match wins over a full-name match, so a name found in both tables
        /// resolves to the attribute entry. A miss is reported only at Message severity, because
        /// RetrievePhase reports the failure again as an Error.
        /// </summary>
        private Type RetrievePhaseType(string phaseName)
        {
            if (_pluginLoader.PluginTypesByAttributeString.ContainsKey(phaseName))
            {
                return _pluginLoader.PluginTypesByAttributeString[phaseName];
            }
            
            if (_pluginLoader.PluginTypesByFullName.ContainsKey(phaseName))
            {
                return _pluginLoader.PluginTypesByFullName[phaseName];
            }
            
            string message = string.Format(CultureInfo.InvariantCulture,
                                           Resources.ErrorSpecifiedPhaseNameNotFound,
                                           phaseName);
            _runnableContext.ValidationReporter.Report(Severity.Message, message);

            return null;
        }

        #endregion

        #region Public

        /// <summary>
        /// The first constructor in GetConstructors order that passes both checks below is invoked,
        /// and later candidates are ignored.
        /// </summary>
        public IPhase RetrievePhase(string phaseName, IDictionary<string, object> phaseParameters)
        {
            var phaseType = RetrievePhaseType(phaseName);

            if (phaseType != null)
            {
                var constructorInfos = phaseType.GetConstructors();

                foreach (var constructorInfo in constructorInfos)
                {
                    bool matchedTypes = true;
                    var paramInfos = constructorInfo.GetParameters();

                    // Each constructor parameter needs an entry with the same name whose value has
                    // exactly the parameter's type. Type.Equals does not accept subclasses, so a
                    // string value fails a constructor parameter declared as object.
                    foreach (var paramInfo in paramInfos)
                    {
                        if (!phaseParameters.ContainsKey(paramInfo.Name) ||
                            !phaseParameters[paramInfo.Name].GetType().Equals(paramInfo.ParameterType))
                        {
                            matchedTypes = false;
                            break;
                        }
                    }

                    // Requiring equal counts rejects a dictionary that has extra entries. For
                    // example, {"path": "x"} matches ctor(string path) but not ctor(), and a
                    // parameterless constructor matches only an empty dictionary.
                    if (matchedTypes && phaseParameters.Count == paramInfos.Length)
                    {
                        var parameters = new object[paramInfos.Length];

                        for (int i = 0; i < paramInfos.LongLength; i++)
                        {
                            string paramName = paramInfos[i].Name;
                            // Arguments are placed by the constructor's parameter position, not by
                            // the dictionary's enumeration order.
                            parameters[i] = phaseParameters[paramName];
                        }

                        var phase = (IPhase)constructorInfo.Invoke(parameters);
                        return phase;
                    }
                }
            }

            // This point is reached when the name was not found or when no constructor matched. In
            // the first case the caller sees both the earlier Message and this Error.
            _runnableContext.ValidationReporter.Report(Severity.Error, Resources.ErrorPhaseLacksSpecifiedConstructor,
                phaseName);

            return null;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Static, so every PhasePluginLoader passes the same list of file names to its
        /// PluginLoader as the blacklist argument.
        /// </summary>
        private static readonly List<string> _assemblyBlackList = new List<string>
        {
            //Native libraries:
            @"d3dcompiler_43.dll",
            @"d3dcompiler_47.dll",
            @"git2-a5cf255.dll",
            @"libcef.dll",
            @"libEGL.dll",
            @"libGLESv2.dll",
            @"widevinecdmadapter.dll",

            //External SDK:
            @"ActiproSoftware.DataGrid.Contrib.Wpf.dll",
            @"ActiproSoftware.Docking.Wpf.dll",
            @"ActiproSoftware.Editors.Wpf.dll",
            @"ActiproSoftware.Navigation.Wpf.dll",
            @"ActiproSoftware.PropertyGrid.Wpf.dll",
            @"ActiproSoftware.Ribbon.Wpf.dll",
            @"ActiproSoftware.Shared.Wpf.dll",
            @"ActiproSoftware.SyntaxEditor.Addons.DotNet.Wpf.dll",
            @"ActiproSoftware.SyntaxEditor.Addons.Xml.Wpf.dll",
            @"ActiproSoftware.SyntaxEditor.Wpf.dll",
            @"ActiproSoftware.Text.Addons.Antlr.Wpf.dll",
            @"ActiproSoftware.Text.Addons.DotNet.Wpf.dll",
            @"ActiproSoftware.Text.Addons.Xml.Wpf.dll",
            @"ActiproSoftware.Text.LLParser.Wpf.dll",
            @"ActiproSoftware.Text.Wpf.dll",
            @"ActiproSoftware.Themes.Metro.Wpf.dll",
            @"Antlr3.Runtime.dll",
            @"CefSharp.BrowserSubprocess.Core.dll",
            @"CefSharp.Core.dll",
            @"CefSharp.dll",
            @"CefSharp.Winforms.dll",
            @"CefSharp.Wpf.dll",
            @"Interop.IWshRuntimeLibrary.dll",
            @"Ionic.Zip.Reduced.dll",
            @"LogicNP.CryptoLicensing.Generator.dll",
            @"Microsoft.Data.Schema.ScriptDom.dll",
            @"Microsoft.Data.Schema.ScriptDom.Sql.dll",
            @"Microsoft.Msagl.dll",
            @"Microsoft.Owin.Diagnostics.dll",
            @"Microsoft.Owin.dll",
            @"Microsoft.Owin.FileSystems.dll",
            @"Microsoft.Owin.Host.HttpListener.dll",
            @"Microsoft.Owin.Hosting.dll",
            @"Microsoft.Owin.StaticFiles.dll",
            @"Microsoft.Owin.Testing.dll",
            @"Microsoft.WindowsAPICodePack.dll",
            @"Microsoft.WindowsAPICodePack.Shell.dll",
            @"Mindscape.WpfElements.dll",
            @"Newtonsoft.Json.dll",
            @"Owin.dll",
            @"PostSharp.dll",
            @"System.Net.Http.Formatting.dll",
            @"System.Web.Http.dll",
            @"System.Web.Http.Owin.dll",
            @"System.Windows.Interactivity.dll",

            //Flow Libraries:
            @"Biml.dll",
            @"BimlControls.dll",
            @"BimlExtensions.dll",
            @"BimlResources.dll",
            @"DataflowDiagramSurface.dll",
            @"Languages.dll",
            @"Utility.dll",
            @"WpfControls.dll"
        };

        private readonly PluginLoader<IPhase, PhaseFriendlyNameAttribute> _pluginLoader;
        private readonly RunnableContext _runnableContext;

        #endregion
    }
}
