/*
 * Compiles transformer scripts in bulk against a root item type, whose assembly supplies the
 * target types. RegisterScript stores each script with its PathResolver as a CompilationUnit.
 * PreCompile then reads each template, preprocesses it in a LoweringTemplateHost, resolves its
 * target type and collects CodeDOM units, referenced code files and merged settings. It builds one
 * assembly and attaches a CompiledTemplate to each script's results. The
 * ...ForFrameworkSettingsEngine methods fill the same _targetTypes and _results caches on demand
 * for one script at a time. GetTargetType looks a name up in the language assembly first and then
 * in plugin assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Xml.Xsl;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Lowering;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;


namespace Ixvatro.Flow.FlowFramework.Engine 
{
    public class BulkTransformer
    {
        /// <summary>
        /// Holds one entry per script, filled either by PreCompile with Add or on demand with the
        /// indexer.
        /// </summary>
        private readonly Dictionary<TransformerBimlScript, TemplatingResults> _results;
        /// <summary>
        /// A value may be null when no type could be resolved for the name.
        /// </summary>
        private readonly Dictionary<TransformerBimlScript, Type> _targetTypes;
        private readonly List<CompilationUnit> _registeredTransformerBimlScripts;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;
        private readonly Type _rootItemType;
        private readonly RunnableContext _runnableContext;
        private readonly string _rootItemName;
        private readonly string _targetItemName;
        private readonly IDictionary<string, object> _compilerSettings;
        /// <summary>
        /// Taken from the root item type's assembly; every target type name is looked up here
        /// first.
        /// </summary>
        private readonly Assembly _languageAssembly;


        /// <summary>
        /// Uses "RootNode" and "TargetNode" as the item names passed to every host.
        /// </summary>
        public BulkTransformer(Type rootItemType,
            RunnableContext runnableContext,
            IDictionary<string, object> compilerSettings,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports)
            : this(rootItemType, runnableContext, compilerSettings, standardAssemblyReferences, standardImports, "RootNode", "TargetNode")
        {
            
        }

        public BulkTransformer(Type rootItemType,
            RunnableContext runnableContext,
            IDictionary<string, object> compilerSettings,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            string rootItemName,
            string targetItemName)
        {
            // rootItemType must not be null; reading its Assembly would throw
            // NullReferenceException.
            _languageAssembly = rootItemType.Assembly;
            _rootItemType = rootItemType;
            _runnableContext = runnableContext;
            _standardAssemblyReferences = standardAssemblyReferences;
            _standardImports = standardImports;
            _rootItemName = rootItemName;
            _targetItemName = targetItemName;
            _compilerSettings = compilerSettings;
            _results = new Dictionary<TransformerBimlScript, TemplatingResults>();
            _targetTypes = new Dictionary<TransformerBimlScript, Type>();
            _registeredTransformerBimlScripts = new List<CompilationUnit>();
        }

        /// <summary>
        /// Puts the specified template into the bulk transformer.
        /// </summary>
        /// <param name="pathResolver">The path resolver.</param>
        /// <param name="transformerBimlScript">The TransformerBimlScript.</param>
        public void RegisterScript(PathResolver pathResolver, TransformerBimlScript transformerBimlScript)
        {
            // Compares with the == operator of TransformerBimlScript, so a script already present
            // is ignored and keeps its first PathResolver.
            if(!_registeredTransformerBimlScripts.Any(item => (item.TransformerBimlScript == transformerBimlScript)))
            {
                _registeredTransformerBimlScripts.Add(new CompilationUnit(pathResolver, transformerBimlScript));
            }
        }


        /// <summary>
        /// Pre-compiles an assembly containing all registered templates for execution.
        /// </summary>
        public void PreCompile(ValidationReporter validationReporter)
        {
            // Prevent remoting objects from expiring before finishing very large build
            try 
            {
                // Only a global lease time above three minutes is lowered; for example, five
                // minutes becomes one minute with one-minute renewal. Any exception from these
                // setters is ignored.
                if(LifetimeServices.LeaseTime > new TimeSpan(0, 3, 0))
                {
                    LifetimeServices.LeaseTime = new TimeSpan(0, 1, 0); // Set default lease time
                    LifetimeServices.RenewOnCallTime = new TimeSpan(0, 1, 0); // Renew lease on call within 1 min
                }
            }
            catch (Exception)
            {
            }

            // A HashSet removes repeats across scripts. Each path is added as given, so
            // differently written paths to one file stay distinct.
            var referencedDotNetCodeFileNames = new HashSet<string>();
            var codeCompileUnits = new List<System.CodeDom.CodeCompileUnit>();
            var inputFilePaths = new List<string>();

            var compiledDefinition = new TemplateSettings();
            var hostDictionary = new Dictionary<TransformerBimlScript, DefaultTemplateHost>();
            // Overwritten on every pass, so the assembly build receives the ParentBundleFile of
            // the last registered unit.
            IBundleFile bundleFile = null;

            
            foreach(var unit in this._registeredTransformerBimlScripts)
            {
                TransformerBimlScript transformerBimlScript = unit.TransformerBimlScript;
                // The root type is passed as both root and target at first; the real target type
                // is unknown until the template has been preprocessed.
                LoweringTemplateHost host = new LoweringTemplateHost(false, false,
                                                                        _compilerSettings,
                                                                        _runnableContext, _rootItemType, _rootItemType,
                                                                        _rootItemName, _targetItemName,
                                                                        _runnableContext.ValidationReporter,
                                                                        unit.PathResolver.ParentBundleFile);

                // GetTemplatePath and GetTemplateText can return null when the script names
                // neither a resource nor a file.
                bundleFile = unit.PathResolver.ParentBundleFile;
                string templatePath = GetTemplatePath(unit.PathResolver, transformerBimlScript);
                string templateText = GetTemplateText(unit.PathResolver, transformerBimlScript);

                host.TemplateFile = templatePath;
                inputFilePaths.Add(templatePath);

                // A null target type is passed here because resolution needs the preprocessed
                // settings from the next line.
                Transformer.AddStandardAssembliesAndImports(host, _standardAssemblyReferences, _standardImports, _rootItemType, null);
                // Preprocessing must come before RegisterTargetTypeMapping, which may read the
                // target type name from the template's own settings.
                host.PreprocessTemplate(templateText, templatePath);

                // This also records the type in _targetTypes, so later on-demand lookups reuse it.
                Type templateTargetType = RegisterTargetTypeMapping(host, transformerBimlScript); 

                if (templateTargetType != null) // This can currently happen if there is no target and no target type
                {
                    host.TargetItemType = templateTargetType;
                }

                // On CLR 4.x the major version is 4, giving "v4.0"; on earlier runtimes the
                // compiler version is "v3.5".
                if (Environment.Version.Major > 3)
                    host.TemplateSettings.DefaultCompilerVersion = "v4.0";
                else
                    host.TemplateSettings.DefaultCompilerVersion = "v3.5";

                // Generating codedom graph
                codeCompileUnits.Add(host.GenerateCompileUnit());

                // Collecting references
                foreach (var referencedDotNetCodeFile in host.ReferencedDotNetCodeFileNames)
                {
                    // A file whose name matches that of a file the host has already referenced is skipped;
                    // the HashSet also removes duplicates across scripts.
                    if (!host.AlreadyReferencedDotNetCodeFileNames.Any(i => String.Equals(Path.GetFileName(i), Path.GetFileName(referencedDotNetCodeFile)))) referencedDotNetCodeFileNames.Add(referencedDotNetCodeFile);
                }

                // Collecting all required templating configurations
                compiledDefinition.MergeFrom(host.TemplateSettings);

                // Dictionary.Add throws on a repeated key. PreCompile must run only once and
                // before any on-demand call has cached one of these scripts.
                hostDictionary.Add(transformerBimlScript, host);
                this._results.Add(transformerBimlScript, host.TemplatingResults);
            }

            // Generate overall assembly
            if (_registeredTransformerBimlScripts.Count > 0)
            {
                // All compile units go into a single assembly, so a compile error in one script
                // fails the whole batch; the first registered script's results are the ones handed
                // to the builder.
                Assembly generatedAssembly = ScriptBuilder.GenerateAssembly(inputFilePaths, (BundleFile) bundleFile, compiledDefinition,
                                        _results[_registeredTransformerBimlScripts[0].TransformerBimlScript], codeCompileUnits.ToArray(), referencedDotNetCodeFileNames);


                // Every script's CompiledTemplate points at the same assembly and picks its class
                // by the TypeName its host recorded.
                foreach(var unit in this._registeredTransformerBimlScripts)
                {
                    TransformerBimlScript transformerBimlScript = unit.TransformerBimlScript;
                    DefaultTemplateHost templateHost = hostDictionary[transformerBimlScript];
                    this._results[transformerBimlScript].CompiledTemplate = new CompiledTemplate(templateHost, generatedAssembly, null, templateHost.TemplateSettings.TypeName);
                }
            }
        }

        /// <summary>
        /// A target type name on the script itself wins over the one in the template's settings.
        /// For example, an empty script name with a template naming "X" looks up "X". The indexer
        /// overwrites any earlier cache entry instead of throwing.
        /// </summary>
        private Type RegisterTargetTypeMapping(LoweringTemplateHost host, TransformerBimlScript transformerBimlScript)
        {
            Type targetType;

            if(String.IsNullOrEmpty(transformerBimlScript.TargetTypeName)) 
            {
                targetType = GetTargetType(_languageAssembly, host.TemplateSettings.TargetTypeName);
                this._targetTypes[transformerBimlScript] = targetType;
                return targetType;
            }

            Type targetType2 = GetTargetType(_languageAssembly, transformerBimlScript.TargetTypeName);
            this._targetTypes[transformerBimlScript] = targetType2;
            return targetType2;
        }

        /// <summary>
        /// Returns the cached type when present. Otherwise it uses the script's own name, or
        /// preprocesses the template to read its directive. When neither names a type, it reports
        /// an error and returns null without caching, so the next call repeats the check and the
        /// report. A name that resolves to nothing is cached as null.
        /// </summary>
        public Type GetTargetTypeForFrameworkSettingsEngine(PathResolver pathResolver, TransformerBimlScript transformerBimlScript)
        {
            if (!_targetTypes.ContainsKey(transformerBimlScript))
            {
                if(String.IsNullOrEmpty(transformerBimlScript.TargetTypeName)) 
                {
                    // Create a host for extracting properties from the template.  The host isn't permitted to emit additional logging/validation as this is a pre-requisite step.
                    LoweringTemplateHost host = new LoweringTemplateHost(false, false,
                                                        _compilerSettings,
                                                        _runnableContext, _rootItemType, _rootItemType,
                                                        _rootItemName, _targetItemName,
                                                        _runnableContext.ValidationReporter,
                                                        pathResolver.ParentBundleFile);

                    // Only the settings are needed here, so this host gets no standard references
                    // or imports and no template path.
                    host.PreprocessTemplate(GetTemplateText(pathResolver, transformerBimlScript));

                    if (String.IsNullOrEmpty(host.TemplateSettings.TargetTypeName))
                    {
                        // This prefers the file path over the resource path for the report, while
                        // GetTemplatePath checks the resource path first.
                        string templatePath = transformerBimlScript.TransformerBimlScriptFilePath ?? transformerBimlScript.TransformerBimlScriptResourcePath;
                        _runnableContext.ValidationReporter.Report(templatePath, templatePath, -1, -1, Severity.Error, null, "BimlScript Transformer did not specify a target type either using the <#@ target #> directive or the Framework Settings file.", "Specify a target type for the BimlScript Transformer.");
                        return null;
                    }

                    this._targetTypes[transformerBimlScript] = GetTargetType(_languageAssembly, host.TemplateSettings.TargetTypeName);   
                }
                else
                {
                    this._targetTypes[transformerBimlScript] = GetTargetType(_languageAssembly, transformerBimlScript.TargetTypeName);
                }
            }

            return _targetTypes[transformerBimlScript];
        }

        /// <summary>
        /// Resolves the target type first so that the host compiles against the concrete target
        /// instead of the root type. The script is then processed alone and cached with the
        /// indexer. Reports go to the supplied validationReporter, while the target type lookup
        /// reports through the context's reporter.
        /// </summary>
        public TemplatingResults GetTemplatingResultsForFrameworkSettingsEngine(PathResolver pathResolver, TransformerBimlScript transformerBimlScript, ValidationReporter validationReporter)
        {
            if (!this._results.ContainsKey(transformerBimlScript))
            {
                Type cachedTargetType = GetTargetTypeForFrameworkSettingsEngine(pathResolver, transformerBimlScript);

                LoweringTemplateHost host = new LoweringTemplateHost(false, false,
                                                    _compilerSettings,
                                                    _runnableContext, _rootItemType, cachedTargetType,
                                                    _rootItemName, _targetItemName,
                                                    validationReporter,
                                                    pathResolver.ParentBundleFile);

                Transformer.AddStandardAssembliesAndImports(host, _standardAssemblyReferences, _standardImports, _rootItemType, cachedTargetType);
            
                string templatePath = GetTemplatePath(pathResolver, transformerBimlScript);
                string templateText = GetTemplateText(pathResolver, transformerBimlScript);

                // A null target type from the lookup above is passed through unchanged to the host
                // and to the assembly and import setup.
                var templatingResults = host.ProcessTemplate(templateText, templatePath);
                this._results[transformerBimlScript] = templatingResults;
            }

            return this._results[transformerBimlScript];
        }

        
        /// <summary>
        /// A resource path takes priority. With a named resource assembly, the text is read from
        /// that assembly through the resolver. Without one, the resolver's base resource assembly
        /// is used, or an error is reported and null returned when there is none. Otherwise a file
        /// path is read; with neither, the result is null.
        /// </summary>
        private String GetTemplateText(PathResolver pathResolver, TransformerBimlScript transformerBimlScript)
        {
            if (!transformerBimlScript.TransformerBimlScriptResourcePath.IsNullOrWhiteSpace())
            {
                if (!transformerBimlScript.TransformerBimlScriptResourceAssembly.IsNullOrWhiteSpace())
                {
                    Assembly resourceAssembly = pathResolver.GetAssembly(transformerBimlScript.TransformerBimlScriptResourceAssembly);
                    return pathResolver.GetResourceText(resourceAssembly, transformerBimlScript.TransformerBimlScriptResourcePath);
                }

                if (pathResolver.BaseResourceAssembly == null)
                {
                    _runnableContext.ValidationReporter.Report(null, null, -1, -1, Severity.Error, null,
                                                "Template specified resource name with no assembly, but there is no default template assembly",
                                                "Supply a template resource assembly or load template configuration from a resource assembly");
                    return null;
                }

                return pathResolver.GetResourceText(transformerBimlScript.TransformerBimlScriptResourcePath);
            }

            if (!transformerBimlScript.TransformerBimlScriptFilePath.IsNullOrWhiteSpace())
            {
                return pathResolver.GetAmbiguousFilePathText(transformerBimlScript.TransformerBimlScriptFilePath);
            }

            return null;
        }

        /// <summary>
        /// A resource path is returned as written, while a file path goes through the resolver. The
        /// order matches GetTemplateText, so the path and text describe the same source.
        /// </summary>
        private static string GetTemplatePath(PathResolver pathResolver, TransformerBimlScript transformerBimlScript)
        {
            if (!transformerBimlScript.TransformerBimlScriptResourcePath.IsNullOrWhiteSpace())
            {
                return transformerBimlScript.TransformerBimlScriptResourcePath;
            }

            if (!transformerBimlScript.TransformerBimlScriptFilePath.IsNullOrWhiteSpace())
            {
                return pathResolver.GetAmbiguousFilePath(transformerBimlScript.TransformerBimlScriptFilePath);
            }

            return null;
        }


        /// <summary>
        /// Attempts to load a target type from the specified language assembly.
        /// </summary>
        /// <param name="languageAssembly"> Assembly containing the target </param>
        /// <param name="targetTypeName"> Name of the target type </param>
        /// <returns></returns>
        public static Type GetTargetType(Assembly languageAssembly, string targetTypeName)
        {
            // Null, empty and whitespace-only names give null; for example, "  " trims to "" and
            // returns null.
            if (string.IsNullOrEmpty(targetTypeName) || string.IsNullOrEmpty(targetTypeName.Trim()))
            {
                return null;
            }
            try
            {
                // A name absent from the language assembly leaves result null, and the plugin
                // assemblies are then searched in order until the first match.
                Type result = languageAssembly.GetType(targetTypeName);
                if (result == null)
                {
                    foreach (Assembly pluginAssembly in Utility.ModelPluginLoader.PluginAssemblies)
                    {
                        result = pluginAssembly.GetType(targetTypeName);
                        if (result != null) break;
                    }
                }

                return result;
            }
            catch (Exception)
            {
                // Cound not find type ... oh well!
            }

            return null;
        }

    }
}
