/*
 * Compiles templates stored as embedded resources, each named by an assembly and a resource name,
 * into a single shared assembly. Callers register each pair with RegisterScript and then call
 * PreCompile. PreCompile reads each resource into its own ParameterizedTemplateHost with the
 * shared references and imports, collects one CodeDOM unit per script, merges the hosts' settings
 * and builds everything through one ScriptBuilder call. Each script's TemplatingResults then gets
 * a CompiledTemplate made from that assembly and its host's TypeName. GetTemplatingResults serves
 * those cached results by the same pair and can compile a missing pair alone on request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Xml.Xsl;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class BatchScriptCompiler
    {
        /// <summary>
        /// Keyed by Tuple, which compares its items structurally, so a freshly built tuple with the
        /// same assembly and name finds an existing entry.
        /// </summary>
        private readonly Dictionary<Tuple<Assembly, string>, TemplatingResults> results;
        /// <summary>
        /// Kept in registration order; the first entry's results are the ones handed to the
        /// assembly build.
        /// </summary>
        private readonly List<Tuple<Assembly, string>> _registeredScripts;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;


        /// <summary>
        /// Either collection may be null; the loops that feed hosts skip a null collection.
        /// </summary>
        public BatchScriptCompiler(IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
        {
            this._standardAssemblyReferences = standardAssemblyReferences;
            this._standardImports = standardImports;
            results = new Dictionary<Tuple<Assembly, string>, TemplatingResults>();
            _registeredScripts = new List<Tuple<Assembly, string>>();
        }

        /// <summary>
        /// Puts the specified template into the batch transformer.
        /// </summary>
        /// <param name="resourceAssembly">resourceAssembly</param>
        /// <param name="resourceName">resourceName</param>
        public void RegisterScript(Assembly resourceAssembly, string resourceName)
        {
            var tuple = new Tuple<Assembly, string>(resourceAssembly, resourceName);
            // Registering the same assembly and name twice adds nothing, because Tuple equality
            // compares the items.
            if (!_registeredScripts.Contains(tuple))
            {
                _registeredScripts.Add(tuple);
            }
        }


        /// <summary>
        /// Pre-compiles an assembly containing all registered templates for execution.
        /// </summary>
        public void PreCompile()
        {
            // Prevent remoting objects from expiring before finishing very large build
            try
            {
                // Only a global lease time above three minutes is lowered. For example, five
                // minutes becomes one minute with one-minute renewal, while two minutes is left
                // alone. Any exception from these setters is ignored so that compilation still
                // proceeds.
                if (LifetimeServices.LeaseTime > new TimeSpan(0, 3, 0))
                {
                    LifetimeServices.LeaseTime = new TimeSpan(0, 1, 0); // Set default lease time
                    LifetimeServices.RenewOnCallTime = new TimeSpan(0, 1, 0); // Renew lease on call within 1 min
                }
            }
            catch (Exception)
            {
            }
            List<System.CodeDom.CodeCompileUnit> codeCompileUnits = new List<System.CodeDom.CodeCompileUnit>();

            // Accumulates the settings of every host so that the single assembly build sees the
            // union of their requirements.
            var compiledDefinition = new TemplateSettings();
            // Lets the second loop find each script's host after the shared assembly exists.
            Dictionary<Tuple<Assembly, string>, DefaultTemplateHost> hostDictionary = new Dictionary<Tuple<Assembly, string>, DefaultTemplateHost>();

            foreach (var kvp in _registeredScripts)
            {
                var host = new ParameterizedTemplateHost();

                if (_standardAssemblyReferences != null)
                    foreach (string standardAssemblyReference in _standardAssemblyReferences)
                        host.AddStandardAssemblyReference(standardAssemblyReference);

                if (_standardImports != null)
                    foreach (string standardImport in _standardImports)
                        host.AddStandardImport(standardImport);

                // GetManifestResourceStream returns null for an unknown resource name, and
                // StreamReader then throws ArgumentNullException, which ends the whole precompile.
                using (var manifestStream = new StreamReader(kvp.Item1.GetManifestResourceStream(kvp.Item2)))
                {
                    host.PreprocessTemplate(manifestStream.ReadToEnd());
                }

                // The choice follows the running CLR: on CLR 4.x the major version is 4, giving
                // "v4.0"; on CLR 2.0 it is 2, giving "v3.5".
                if (Environment.Version.Major > 3)
                    host.TemplateSettings.DefaultCompilerVersion = "v4.0";
                else
                    host.TemplateSettings.DefaultCompilerVersion = "v3.5";

                // Generating codedom graph
                codeCompileUnits.Add(host.GenerateCompileUnit());

                // Collecting all required templating configurations
                compiledDefinition.MergeFrom(host.TemplateSettings);

                // Dictionary.Add throws on a repeated key. PreCompile therefore can run only once,
                // and it fails if GetTemplatingResults has already compiled one of these pairs
                // dynamically.
                hostDictionary.Add(kvp, host);
                results.Add(kvp, host.TemplatingResults);
            }

            // Generate overall assembly
            if (_registeredScripts.Count > 0)
            {
                // No input paths, bundle file or referenced code files apply here; every
                // registered script compiles into one assembly, whose errors go to the first
                // registered script's results.
                Assembly generatedAssembly = ScriptBuilder.GenerateAssembly(null, null, compiledDefinition,
                                        results[_registeredScripts[0]], codeCompileUnits.ToArray(), null);

                // Every script shares one generated assembly; each CompiledTemplate selects its
                // own class by the TypeName recorded in that script's host.
                foreach (var kvp in _registeredScripts)
                {
                    var templateHost = hostDictionary[kvp];
                    this.results[kvp].CompiledTemplate = new CompiledTemplate(templateHost, generatedAssembly, null, templateHost.TemplateSettings.TypeName);
                }
            }
        }

        /// <summary>
        /// Returns cached results for the pair. A pair that was not precompiled throws unless
        /// permitDynamicCompilation is true, in which case it is processed alone and cached.
        /// </summary>
        public TemplatingResults GetTemplatingResults(Assembly resourceAssembly, string resourceName, bool permitDynamicCompilation)
        {
            var tuple = new Tuple<Assembly, string>(resourceAssembly, resourceName);
            if (!this.results.ContainsKey(tuple))
            {
                if (!permitDynamicCompilation)
                {
                    throw new InvalidOperationException(String.Format("All batch scripts must be precompiled.  Cannot find '{0}'.", resourceName));
                }

                // This host gets the same standard references and imports as in PreCompile, so a
                // dynamically compiled script sees the same environment.
                var host = new ParameterizedTemplateHost();

                if (_standardAssemblyReferences != null)
                    foreach (var s in _standardAssemblyReferences)
                        host.AddStandardAssemblyReference(s);

                if (_standardImports != null)
                    foreach (var s in _standardImports)
                        host.AddStandardImport(s);


                // A null resourceAssembly falls back to the assembly containing this code, but the
                // cache key keeps the null, so later lookups must also pass null.
                using (var manifestStream = new StreamReader((resourceAssembly ?? Assembly.GetExecutingAssembly()).GetManifestResourceStream(resourceName)))
                {
                    // ProcessTemplate handles this one template by itself instead of adding it to
                    // the shared batch assembly.
                    var templatingResults = host.ProcessTemplate(manifestStream.ReadToEnd());
                    results.Add(tuple, templatingResults);
                }
            }

            return results[tuple];
        }
    }
}
