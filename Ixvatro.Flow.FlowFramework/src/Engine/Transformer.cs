/*
 * Compiles and runs text templates through LoweringTemplateHost, then parses the XML they produce
 * into framework items that are merged into, added to, or swapped in for parts of a root item.
 * Three static dictionaries keep compiled templates so later calls skip compilation: one keyed by
 * resolved file path plus last write time, one by assembly and resource name, and one by full
 * template text. ApplyAllTemplates drives a whole build in two phases: it compiles every eligible
 * file's template first, then runs the results in ascending tier order, merges each output through
 * ApplyTemplate, resolves references after every run and rebuilds dynamic objects once each tier
 * is done. Parsing and replacement helpers switch SideEffectManager to no side effects while
 * building items and back to consistency side effects when they finish, and rebinding helpers
 * carry incoming references across an item replacement.
 */
using System;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Lowering;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Utility;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.TextTemplating.Engine.Tokens;
using Ixvatro.Utility.TextTemplating.DirectiveProcessors;
using Ixvatro.Utility.Validation;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine 
{
    /// <summary>
    /// Every member is static; the only state the class holds itself is the three cache
    /// dictionaries, so they are shared by every caller in the process and live as long as it does.
    /// </summary>
    public static class Transformer
    {
        /// <summary>
        /// Cache for CallBimlScript keyed by the resolved script path. The tuple pairs the file's
        /// UTC last write time, read just before compilation, with the compiled results, so an
        /// entry is reused only while the file on disk is not newer than that stored time.
        /// </summary>
        private static Dictionary<string, Tuple<DateTime, TemplatingResults>> _cachedBimlScriptFiles = new Dictionary<string, Tuple<DateTime, TemplatingResults>>();
        /// <summary>
        /// Cache for CallBimlScriptFromResource keyed by the resolved assembly together with the
        /// resource name. Nothing in this class removes or invalidates these entries, and no time
        /// or item type check is made on a hit.
        /// </summary>
        private static Dictionary<Tuple<Assembly, string>, TemplatingResults> _cachedBimlScriptResources = new Dictionary<Tuple<Assembly, string>, TemplatingResults>();
        /// <summary>
        /// Cache for CallBimlScriptWithContent keyed by the complete template text, so identical
        /// text reaching the method from different paths or callers shares one compilation.
        /// CachedTemplatingResults records when the entry was built so later changes to dynamic
        /// object code can force a recompile.
        /// </summary>
        private static Dictionary<string, CachedTemplatingResults> _cachedBimlScriptContent = new Dictionary<string, CachedTemplatingResults>();

        /// <summary>
        /// Runs a script file found through PathResolver and returns its text output. It tries, in
        /// order, the path-keyed cache, a precompiled entry in bspcapRoot looked up by file name,
        /// and finally compiling the file from disk; every route ends in RunTemplatingResults,
        /// which maps the positional properties onto the template's declared properties before
        /// running it. On a resolution failure it returns an empty string and an empty
        /// ExpandoObject.
        /// </summary>
        public static string CallBimlScript(
            bool isBackgroundCompilation,
            ValidationReporter validationReporter,
            string basePath, 
            string bimlScriptFilePath, 
            object rootItem, 
            object targetItem, 
            IEnumerable<BimlFile> bimlFiles, 
            BspcapRoot bspcapRoot,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Assembly callingTemplateAssembly,
            IEnumerable<string> alreadyReferencedDotNetCodeFileNames, 
            out dynamic customOutput, 
            params object[] properties)
        {
            // Resolution errors go to a private reporter so HasErrors reflects only this lookup;
            // Report then forwards them to the caller's reporter, or throws an
            // InvalidOperationException listing them when the caller passed no reporter.
            var internalValidationReporter = new ValidationReporter();
            string resolvedScriptFilePath = PathResolver.GetAmbiguousFilePath("CallBimlScript", basePath, Assembly.GetExecutingAssembly(), null, bimlScriptFilePath, internalValidationReporter);

            if (internalValidationReporter.HasErrors)
            {
                Report(validationReporter, internalValidationReporter);
                // customOutput is an out parameter and must be assigned on every return path, so
                // failures hand back an empty ExpandoObject rather than null.
                customOutput = new ExpandoObject();
                return String.Empty;
            }

            TranslatedTextMappings sourceToTransformedMappings;
            // The timestamp is read before any cache check and before compiling; storing this
            // earlier value with a new entry means an edit made while compiling leaves the file
            // newer than the entry, so the next call recompiles.
            var lastWriteTimeUtc = File.GetLastWriteTimeUtc(resolvedScriptFilePath);
            TemplatingResults templatingResults = null;

            try
            {
                if (_cachedBimlScriptFiles.TryGetValue(resolvedScriptFilePath, out Tuple<DateTime, TemplatingResults> results))
                {
                    var cachedLastUpdated = results.Item1;
                    // A hit needs three things: the file has not been written since the entry was
                    // stored, the entry has results, and those results carry a CompiledTemplate.
                    // An entry failing any of these is skipped and later overwritten by the fresh
                    // result.
                    if (lastWriteTimeUtc <= cachedLastUpdated && results.Item2 != null && results.Item2.CompiledTemplate != null)
                    {
                        // A LoweringTemplateHost is constructed for one root item type and one
                        // target item type. Example: an entry compiled with root type R and target
                        // type T is reused for a call with R and T, but a call with R and U
                        // misses, recompiles and replaces the entry under the same path.
                        if (results.Item2.CompiledTemplate.Host is LoweringTemplateHost loweringTemplateHost)
                        {
                            if (loweringTemplateHost.RootItemType == rootItem.GetType() && loweringTemplateHost.TargetItemType == targetItem.GetType())
                            {
                                templatingResults = results.Item2;
                            }
                        }
                        else
                        {
                            templatingResults = results.Item2;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Unexpected, but we have a secondary detection mechanism, this is just an optimization
            }

            if (templatingResults != null)
            {
                // The cached template is still run through RunTemplatingResults, which rewrites
                // the host's properties and items for this call before running.
                return RunTemplatingResults(validationReporter, resolvedScriptFilePath, rootItem, targetItem, properties, templatingResults, out customOutput, out sourceToTransformedMappings);
            }

            try
            {
                // The package is searched by bare file name, not by the resolved path, so scripts
                // in different folders that share a name resolve to the same package entry.
                string bimlScriptFileName = Path.GetFileName(bimlScriptFilePath);
                // The null-conditional yields a nullable bool; comparing with true treats a
                // missing package the same as a package without this file.
                if (bspcapRoot?.HasBimlFileByName(bimlScriptFileName) == true)
                {
                    // The host here gets no parent bundle and requests dynamic object code files;
                    // it supplies references, imports and item context for the precompiled
                    // template that the package hands back.
                    LoweringTemplateHost loweringTemplateHost = GetTemplateHostForCallBimlScript(
                        isBackgroundCompilation,
                        validationReporter,
                        null,
                        bspcapRoot,
                        rootItem,
                        targetItem,
                        standardAssemblyReferences,
                        standardImports,
                        callingTemplateAssembly,
                        alreadyReferencedDotNetCodeFileNames,
                        bimlFiles,
                        true,
                        TemplateIncludeGlobals.NotSpecified);

                    // The last argument tells the package whether the root item is tier-filtered;
                    // GenerateBimlScriptPrecompiledAssemblyPackage records both a ClassName and a
                    // TierFilteredClassName for every file it packages.
                    TemplatingResults bspcappedTemplatingResults = bspcapRoot.GetTemplatingResultsByName(loweringTemplateHost, bimlScriptFileName, rootItem is ITierFilteredRootItem);
                    // Stored under the resolved path with the timestamp read above, so the next
                    // call with matching item types is served from the first cache check without
                    // consulting the package again.
                    _cachedBimlScriptFiles[resolvedScriptFilePath] = new Tuple<DateTime, TemplatingResults>(lastWriteTimeUtc, bspcappedTemplatingResults);
                    templatingResults = bspcappedTemplatingResults;
                }
            }
            catch (Exception)
            {
                // Unexpected, but we have a secondary detection mechanism, this is just an optimization
            }

            if (templatingResults != null)
            {
                return RunTemplatingResults(validationReporter, resolvedScriptFilePath, rootItem, targetItem, properties, templatingResults, out customOutput, out sourceToTransformedMappings);
            }

            // Last route: read the script from disk and compile it. Exceptions from this read and
            // from compilation are not caught here and reach the caller, unlike the two optional
            // lookups above.
            var templateContent = File.ReadAllText(resolvedScriptFilePath);
            // bspcapRoot is still passed, so when a package exists its code files are marked as
            // already referenced and its on-disk assembly becomes a reference of the new host.
            templatingResults = GetTemplatingResultsForCallBimlScript(
                isBackgroundCompilation, 
                validationReporter, 
                null,
                bspcapRoot, 
                resolvedScriptFilePath, 
                templateContent, 
                rootItem, 
                targetItem, 
                standardAssemblyReferences,
                standardImports,
                callingTemplateAssembly,
                alreadyReferencedDotNetCodeFileNames, 
                bimlFiles, 
                true,
                TemplateIncludeGlobals.NotSpecified);
            
            // The entry is stored whatever the compile outcome; the checks at the top decide
            // whether a later call can reuse it.
            _cachedBimlScriptFiles[resolvedScriptFilePath] = new Tuple<DateTime, TemplatingResults>(lastWriteTimeUtc, templatingResults);
            return RunTemplatingResults(validationReporter, resolvedScriptFilePath, rootItem, targetItem, properties, templatingResults, out customOutput, out sourceToTransformedMappings);
        }

        /// <summary>
        /// Runs a script embedded as a resource in an assembly located through PathResolver
        /// relative to basePath. Results are cached by assembly and resource name; the template is
        /// compiled without a package, without forced dynamic object code files, and with
        /// CallResource as its default include globals. Resolution or read failures return an empty
        /// string and an empty ExpandoObject.
        /// </summary>
        public static string CallBimlScriptFromResource(
            bool isBackgroundCompilation,
            ValidationReporter validationReporter,
            string basePath, 
            string assemblyPath, 
            string resourceName, 
            object rootItem, 
            object targetItem, 
            IEnumerable<BimlFile> bimlFiles,
            IEnumerable<string> standardAssemblyReferences, 
            IEnumerable<string> standardImports,
            Assembly callingTemplateAssembly,
            IEnumerable<string> alreadyReferencedDotNetCodeFileNames, 
            out dynamic customOutput, 
            params object[] properties)
        {
            var internalValidationReporter = new ValidationReporter();
            Assembly resolvedAssembly = PathResolver.GetAssembly("CallBimlScriptFromResource", Assembly.GetExecutingAssembly(), assemblyPath, basePath, internalValidationReporter, false);

            if (internalValidationReporter.HasErrors)
            {
                Report(validationReporter, internalValidationReporter);
                customOutput = new ExpandoObject();
                return String.Empty;
            }

            TranslatedTextMappings sourceToTransformedMappings;
            // A synthetic path built as assembly location, a dot, then resource name; it names the
            // template for compilation and error reports. Example: location Lib.dll and resource
            // Scripts.Gen.biml give Lib.dll.Scripts.Gen.biml.
            string resolvedScriptFilePath = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", resolvedAssembly.Location, resourceName);
            // Tuple equality compares both components, so the key matches only the same Assembly
            // object with the same resource name; a second load of the same assembly file gets its
            // own entry.
            var tuple = new Tuple<Assembly, string>(resolvedAssembly, resourceName);
            TemplatingResults templatingResults;

            // A hit is used without checking item types or times, so the first compilation for
            // this assembly and resource serves every later call.
            if (_cachedBimlScriptResources.TryGetValue(tuple, out templatingResults))
            {
                return RunTemplatingResults(validationReporter, resolvedScriptFilePath, rootItem, targetItem, properties, templatingResults, out customOutput, out sourceToTransformedMappings);
            }

            // The internal reporter is reused; it had no errors at this point, so HasErrors below
            // reflects only the resource read.
            string templateContent = PathResolver.GetResourceText("CallBimlScriptFromResource", resolvedAssembly, resourceName, internalValidationReporter);

            if (internalValidationReporter.HasErrors)
            {
                Report(validationReporter, internalValidationReporter);
                customOutput = new ExpandoObject();
                return String.Empty;
            }

            // Passes no parent bundle and no package, sets addDynamicObjectCodeFiles to false and
            // selects CallResource for the host's default include globals.
            templatingResults = GetTemplatingResultsForCallBimlScript(
                isBackgroundCompilation,
                validationReporter, 
                null,
                null, 
                resolvedScriptFilePath, 
                templateContent, 
                rootItem, 
                targetItem, 
                standardAssemblyReferences,
                standardImports,
                callingTemplateAssembly,
                alreadyReferencedDotNetCodeFileNames,
                bimlFiles, 
                false,
                TemplateIncludeGlobals.CallResource);

            // Stored even when compilation produced errors; RunTemplatingResults then reports
            // those errors on each later call.
            _cachedBimlScriptResources[tuple] = templatingResults;
            return RunTemplatingResults(validationReporter, resolvedScriptFilePath, rootItem, targetItem, properties, templatingResults, out customOutput, out sourceToTransformedMappings);
        }

        /// <summary>
        /// Convenience overload that takes the Biml files, standard assembly references, standard
        /// imports and referenced code file names from the calling host, then forwards everything
        /// else unchanged to the full overload.
        /// </summary>
        public static string CallBimlScriptWithContent(
            bool isBackgroundCompilation,
            ValidationReporter validationReporter, 
            IBundleFile parentBundleFile, 
            LoweringTemplateHost callingHost, 
            string templatePath, 
            string templateContent, 
            object rootItem, 
            object targetItem, 
            Assembly callingTemplateAssembly,
            BspcapRoot bspcapRoot,
            bool forceAddDynamicObjects,
            out dynamic customOutput, 
            params object[] properties)
        {
            return CallBimlScriptWithContent(
                isBackgroundCompilation,
                validationReporter, 
                parentBundleFile, 
                templatePath, 
                templateContent, 
                rootItem, 
                targetItem, 
                callingHost.BimlFiles, 
                callingHost.StandardAssemblyReferences, 
                callingHost.StandardImports, 
                callingTemplateAssembly,
                bspcapRoot,
                callingHost.ReferencedDotNetCodeFileNames,
                forceAddDynamicObjects,
                out customOutput, 
                properties);
        }

        /// <summary>
        /// Runs template text supplied directly, caching compiled results by that text. On a hit it
        /// recompiles only when a supplied property is an IDynamicObject and dynamic object code
        /// changed after the entry was built; otherwise it compiles, caches and runs. Dynamic
        /// object code files are requested when the caller forces them or when no calling template
        /// assembly is given.
        /// </summary>
        public static string CallBimlScriptWithContent(
            bool isBackgroundCompilation,
            ValidationReporter validationReporter,
            IBundleFile parentBundleFile,
            string templatePath, 
            string templateContent, 
            object rootItem, 
            object targetItem,
            IEnumerable<BimlFile> bimlFiles, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Assembly callingTemplateAssembly,
            BspcapRoot bspcapRoot,
            IEnumerable<string> callingTemplateCodeFiles,
            bool forceAddDynamicObjects,
            out dynamic customOutput, 
            params object[] properties)
        {
            TranslatedTextMappings sourceToTransformedMappings;
            CachedTemplatingResults templatingResults;

            // The key is the text alone: template path, item types and references are not part of
            // it, so identical text called with different item types reuses whatever was compiled
            // first.
            if (_cachedBimlScriptContent.TryGetValue(templateContent, out templatingResults))
            {
                // Despite its name this holds the cached TemplatingResults, possibly replaced
                // below by a recompilation.
                var templateSettings = templatingResults.TemplatingResults;

                // Recompilation is considered only when at least one supplied property is an
                // IDynamicObject; a null properties array or one without such values always reuses
                // the cached results.
                if (properties != null && properties.Any(i => i is IDynamicObject))
                {
                    // Compares the entry's build time with the dynamic object manager's last code
                    // file change for the root item's assembly. Example: built at T1, code changed
                    // at T2 after T1, so it recompiles; with no manager the change time is
                    // DateTime.MinValue and the test is always false.
                    if (templatingResults.LastUpdated < GetLastDynamicObjectCodeFileChangeDateTime(rootItem?.GetType()))
                    {
                        templateSettings = GetTemplatingResultsForCallBimlScript(
                            isBackgroundCompilation, 
                            validationReporter, 
                            parentBundleFile,
                            null,
                            templatePath, 
                            templateContent, 
                            rootItem, 
                            targetItem, 
                            standardAssemblyReferences,
                            standardImports,
                            callingTemplateAssembly,
                            callingTemplateCodeFiles,
                            bimlFiles, 
                            forceAddDynamicObjects || callingTemplateAssembly == null,
                            TemplateIncludeGlobals.NotSpecified);
                        // Update replaces the results inside the existing cache object and
                        // restamps LastUpdated, so later calls with the same text reuse the
                        // recompiled template until the code changes again.
                        templatingResults.Update(templateSettings);
                    }
                }

                return RunTemplatingResults(validationReporter, templatePath, rootItem, targetItem, properties, templateSettings, out customOutput, out sourceToTransformedMappings);
            }

            // Cache miss: compile with the parent bundle and package supplied by the caller.
            TemplatingResults templatingResultsTyped = GetTemplatingResultsForCallBimlScript(
                isBackgroundCompilation, 
                validationReporter, 
                parentBundleFile,
                bspcapRoot,
                templatePath, 
                templateContent, 
                rootItem, 
                targetItem, 
                standardAssemblyReferences,
                standardImports,
                callingTemplateAssembly,
                callingTemplateCodeFiles,
                bimlFiles, 
                forceAddDynamicObjects || callingTemplateAssembly == null,
                TemplateIncludeGlobals.NotSpecified);

            // Any earlier entry for the same text is overwritten with a new
            // CachedTemplatingResults stamped with the current UTC time.
            _cachedBimlScriptContent[templateContent] = new CachedTemplatingResults(templatingResultsTyped);
            return RunTemplatingResults(validationReporter, templatePath, rootItem, targetItem, properties, templatingResultsTyped, out customOutput, out sourceToTransformedMappings);
        }

        /// <summary>
        /// Shared final step of every CallBimlScript route. It stops at compile errors, then writes
        /// the properties, root item and target item onto the compiled template's host through
        /// ApplyProperties, and only then runs the template. Because a cached template keeps its
        /// host, every call overwrites what the previous call set, and the write must happen
        /// immediately before Run.
        /// </summary>
        private static string RunTemplatingResults(
            ValidationReporter validationReporter,
            string templatePath, 
            object rootItem, 
            object targetItem, 
            object[] properties, 
            TemplatingResults templatingResults,
            out dynamic customOutput,
            out TranslatedTextMappings sourceToTransformedMappings)
        {
            // Compile errors end the call: they are reported, or thrown when no reporter was
            // given, and empty output is returned without touching the host.
            if (templatingResults.Errors.HasErrors)
            {
                Report(validationReporter, templatingResults);
                customOutput = new ExpandoObject();
                sourceToTransformedMappings = null;
                return String.Empty;
            }

            // The properties are written onto the host the compiled template belongs to, which is
            // the host reused from the cache on later calls.
            var loweringTemplateHost = templatingResults.CompiledTemplate.Host as LoweringTemplateHost;
            // ApplyProperties has already reported the mismatch when it returns false, so this
            // path only supplies the empty outputs.
            if (!ApplyProperties(validationReporter, templatePath, rootItem, targetItem, properties, templatingResults.ExpectedProperties, loweringTemplateHost))
            {
                customOutput = new ExpandoObject();
                sourceToTransformedMappings = null;
                return String.Empty;
            }
            
            // Produces the template's text output along with customOutput and the source-to-output
            // text mappings.
            return templatingResults.CompiledTemplate.Run(out customOutput, out sourceToTransformedMappings);
        }

        /// <summary>
        /// Builds the LoweringTemplateHost used by the CallBimlScript routes: standard assemblies
        /// and imports, the calling template's code files and assembly, the package's code files
        /// and assembly, and the root and target items.
        /// </summary>
        private static LoweringTemplateHost GetTemplateHostForCallBimlScript(
            bool isBackgroundCompilation,
            ValidationReporter validationReporter,
            IBundleFile parentBundleFile, 
            BspcapRoot bspcapRoot, 
            object rootItem, 
            object targetItem, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Assembly callingTemplateAssembly,
            IEnumerable<string> callingTemplateCodeFiles,
            IEnumerable<BimlFile> bimlFiles,
            bool addDynamicObjectCodeFiles,
            TemplateIncludeGlobals defaultTemplateIncludeGlobals)
        {
            // Set whenever a package is supplied; it decides below whether the package's on-disk
            // assembly is added as a reference.
            bool forceCopyDotNetCodeFiles = bspcapRoot != null;
            bool debugTranspilation = false;

            Type rootItemType = rootItem.GetType();
            // The first argument is true where GetLoweringTemplateHost passes its isCallBimlScript
            // flag, and the last is false where that method passes true, so debug transpilation is
            // off for these calls.
            var loweringTemplateHost = new LoweringTemplateHost(
                true, 
                isBackgroundCompilation, 
                rootItemType, 
                targetItem.GetType(), 
                validationReporter, 
                parentBundleFile, 
                bspcapRoot, 
                bimlFiles, 
                debugTranspilation);

            // Resource calls pass CallResource here; the file and content routes pass
            // NotSpecified.
            loweringTemplateHost.DefaultTemplateIncludeGlobals = defaultTemplateIncludeGlobals;

            // The target item type is passed so its assembly is referenced, in addition to the
            // framework's and the root type's assemblies.
            AddStandardAssembliesAndImports(loweringTemplateHost, standardAssemblyReferences, standardImports, rootItemType, targetItem.GetType());

            // Code files the calling template already references are registered on the new host as
            // already referenced.
            if (callingTemplateCodeFiles != null)
            {
                foreach (string codeFile in callingTemplateCodeFiles)
                {
                    loweringTemplateHost.AddAlreadyReferencedDotNetCodeFile(codeFile);
                }
            }

            // The package's code file entries name the code files compiled into its assembly by
            // GenerateBimlScriptPrecompiledAssemblyPackage; they are marked as already referenced
            // here and the assembly itself is referenced below.
            if (bspcapRoot != null)
            {
                foreach (var codeFile in bspcapRoot.Files.OfType<BspcapCodeFileEntry>())
                {
                    loweringTemplateHost.AddAlreadyReferencedDotNetCodeFile(codeFile.Name);
                    forceCopyDotNetCodeFiles = true;
                }
            }

            // CodeBase is a file URI; Uri.LocalPath turns it into a plain file system path for the
            // reference, letting the called script use types compiled into the caller.
            if (callingTemplateAssembly != null)
            {
                loweringTemplateHost.AddStandardAssemblyReference(new Uri(callingTemplateAssembly.CodeBase).LocalPath);
            }

            if (forceCopyDotNetCodeFiles)
            {
                // Reached only when bspcapRoot is non-null, because the flag is only ever set to
                // true from a non-null package.
                loweringTemplateHost.AddStandardAssemblyReference(bspcapRoot.GetAssemblyOnDiskPath());
            }

            loweringTemplateHost.RootItem = rootItem;
            loweringTemplateHost.TargetItem = targetItem;

            return loweringTemplateHost;
        }

        /// <summary>
        /// Builds the host with the same arguments and compiles templateContent under templatePath,
        /// returning the compiled results including any errors.
        /// </summary>
        private static TemplatingResults GetTemplatingResultsForCallBimlScript(
            bool isBackgroundCompilation,
            ValidationReporter validationReporter,
            IBundleFile parentBundleFile, 
            BspcapRoot bspcapRoot, 
            string templatePath, 
            string templateContent, 
            object rootItem, 
            object targetItem, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Assembly callingTemplateAssembly,
            IEnumerable<string> callingTemplateCodeFiles,
            IEnumerable<BimlFile> bimlFiles,
            bool addDynamicObjectCodeFiles,
            TemplateIncludeGlobals defaultTemplateIncludeGlobals)
        {
            return GetTemplateHostForCallBimlScript(isBackgroundCompilation, validationReporter, parentBundleFile, bspcapRoot, rootItem, targetItem, standardAssemblyReferences, standardImports, callingTemplateAssembly, callingTemplateCodeFiles, bimlFiles, addDynamicObjectCodeFiles, defaultTemplateIncludeGlobals).ProcessTemplate(templateContent, templatePath);
        }

        /// <summary>
        /// Maps positional property values onto a template's declared properties. Required
        /// properties take values first in declared order, then optional ones in declared order
        /// take what remains. Example: declared A required, B optional, C required, D optional,
        /// with values x, y, z: two required and four total allow two to four values, so A gets x,
        /// C gets y, B gets z and D is not set. Mismatches throw without a reporter, or are
        /// reported and return false.
        /// </summary>
        public static bool ApplyProperties(ValidationReporter validationReporter,
            string templatePath, object rootItem, object targetItem, object[] properties, IList<BimlScriptProperty> expectedProperties,
            LoweringTemplateHost templateGenerator)
        {
            // The host may come from a cache and still hold the previous call's values, so it is
            // cleared first even when the call later fails.
            templateGenerator.ProvidedProperties.Clear();
            int expectedRequiredProperties = expectedProperties.Count(i => i.IsRequired);
            // A null array is accepted only when nothing is required; an empty array is not null
            // and goes through the range check below.
            if (properties == null)
            {
                if (expectedRequiredProperties > 0)
                {
                    string error = String.Format(CultureInfo.InvariantCulture, "BimlScript expected {0} required properties, but none were supplied", expectedRequiredProperties);
                    if (validationReporter == null)
                    {
                        throw new InvalidOperationException(error);
                    }

                    validationReporter.Report(templatePath, templatePath, 1, 1, Severity.Error, null, error, "Provide required properties");
                    return false;
                }
            }
            else
            {
                var suppliedProperties = properties.ToList();

                // Accepts from the required count up to the total declared count. Example: two
                // required and four declared reject one value and five values, and accept two,
                // three or four.
                if (suppliedProperties.Count < expectedRequiredProperties || suppliedProperties.Count > expectedProperties.Count)
                {
                    string error = String.Format(CultureInfo.InvariantCulture, "BimlScript expected {0} required properties and up to {1} total properties, but {2} properties were supplied",
                        expectedRequiredProperties, expectedProperties.Count, suppliedProperties.Count);
                    if (validationReporter == null)
                    {
                        throw new InvalidOperationException(error);
                    }
                    validationReporter.Report(templatePath, templatePath, 1, 1, Severity.Error, null, error, "Provide required properties");
                    return false;
                }
                var realPropertyIndex = 0;
                // The range check guarantees at least as many values as required properties, so
                // this loop never indexes past the list.
                foreach (var property in expectedProperties.Where(i => i.IsRequired))
                {
                    templateGenerator.ProvidedProperties.Add(property.Name, suppliedProperties[realPropertyIndex]);
                    realPropertyIndex++;
                }

                // Remaining values fill optional properties in declared order; optional properties
                // left without a value are simply not added, and the upper bound check leaves no
                // value unused.
                foreach (var property in expectedProperties.Where(i => !i.IsRequired))
                {
                    if (realPropertyIndex < suppliedProperties.Count)
                    {
                        templateGenerator.ProvidedProperties.Add(property.Name, suppliedProperties[realPropertyIndex]);
                        realPropertyIndex++;
                    }
                }
            }
            // Root and target items are only written when the mapping succeeded.
            templateGenerator.RootItem = rootItem;
            templateGenerator.TargetItem = targetItem;

            return true;
        }

        /// <summary>
        /// Copies a list of standard assembly references into a template host.
        /// 
        /// Standard assembly references are the assembly references that are added to every Biml parse.
        /// </summary>
        /// <param name="loweringTemplateHost"></param>
        /// <param name="standardAssemblyReferences"></param>
        /// <param name="rootItemType"></param>
        /// <param name="targetItemType"></param>
        public static void AddStandardAssembliesAndImports(LoweringTemplateHost loweringTemplateHost, 
            IEnumerable<string> standardAssemblyReferences, 
            IEnumerable<string> standardImports, 
            Type rootItemType, 
            Type targetItemType)
        {
            // Add the framework's own assembly
            loweringTemplateHost.AddStandardAssemblyReference(new Uri(typeof(IFrameworkItem).Assembly.CodeBase).LocalPath);
            
            // Add rootItemType's assembly
            loweringTemplateHost.AddStandardAssemblyReference(new Uri(rootItemType.Assembly.CodeBase).LocalPath);

            // Add targetItemType's assembly
            if (targetItemType != null)
            {
                // The target type is optional: ApplyAllTemplates and PrecompileFile pass null
                // because their target is the root item.
                loweringTemplateHost.AddStandardAssemblyReference(new Uri(targetItemType.Assembly.CodeBase).LocalPath);
            }

            if (standardAssemblyReferences != null)
            {
                foreach (var assembly in standardAssemblyReferences)
                {
                    loweringTemplateHost.AddStandardAssemblyReference(assembly);
                }
            }
            
            // Assemblies loaded by the model plugin loader are referenced by their file location
            // on every host built through this method.
            foreach (var assembly in Utility.ModelPluginLoader.PluginAssemblies)
            {
                loweringTemplateHost.AddStandardAssemblyReference(assembly.Location);
            }

            // Imports are added after all references; a null sequence adds none.
            if (standardImports != null)
            {
                foreach (var import in standardImports)
                {
                    loweringTemplateHost.AddStandardImport(import);
                }
            }
        }

        /// <summary>
        /// Returns when dynamic object code files last changed for the manager tied to the given
        /// type's assembly. With no manager it returns DateTime.MinValue, which no cache timestamp
        /// precedes, so CallBimlScriptWithContent never recompiles on its account.
        /// </summary>
        public static DateTime GetLastDynamicObjectCodeFileChangeDateTime(Type rootItemType)
        {
            var dynamicObjectManager = DynamicObjectManager.GetInstance(rootItemType.Assembly);

            if (dynamicObjectManager != null)
            {
                return dynamicObjectManager.LastDynamicObjectCodeFileChangeDateTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Adds the dynamic object code files for one code nugget language to the host. Nothing is
        /// added when the assembly has no manager, when the host has no TemplateSettings yet, or
        /// when the manager returns no files for that language.
        /// </summary>
        public static void AddDynamicObjectCodeFiles(LoweringTemplateHost loweringTemplateHost, Type rootItemType, string codeNuggetLanguage)
        {
            var dynamicObjectManager = DynamicObjectManager.GetInstance(rootItemType.Assembly);

            if (dynamicObjectManager != null && loweringTemplateHost.TemplateSettings != null)
            {
                var codeFiles = dynamicObjectManager.GetDynamicLanguageObjectCodeFiles(codeNuggetLanguage);
                if(codeFiles != null)
                {
                    foreach (var dynamicLanguageObjectCodeFile in codeFiles)
                    {
                        loweringTemplateHost.DynamicLanguageObjectCodeFiles.Add(dynamicLanguageObjectCodeFile);
                    }
                }
            }
        }

        /// <summary>
        /// Surfaces compile errors: with no reporter it throws one InvalidOperationException whose
        /// message lists every CompilerError on its own line; otherwise each error is wrapped in a
        /// ValidationItem and reported individually.
        /// </summary>
        private static void Report(ValidationReporter validationReporter, TemplatingResults templatingResults)
        {
            if (validationReporter == null)
            {
                var errorMessages = new StringBuilder();
                errorMessages.AppendLine("Errors were generated while compiling the BimlScript:");
                foreach (CompilerError item in templatingResults.Errors)
                {
                    errorMessages.AppendLine(item.ToString());
                }
                throw new InvalidOperationException(errorMessages.ToString());
            }

            foreach (CompilerError item in templatingResults.Errors)
            {
                validationReporter.Report(new ValidationItem(item));
            }
        }

        /// <summary>
        /// Same rule for errors collected in a private reporter: throw a combined message when the
        /// caller gave no reporter, otherwise hand the whole reporter over in one call.
        /// </summary>
        private static void Report(ValidationReporter validationReporter, ValidationReporter internalValidationReporter)
        {
            if (validationReporter == null)
            {
                var errorMessages = new StringBuilder();
                errorMessages.AppendLine("Errors were generated while compiling the BimlScript:");
                foreach (var item in internalValidationReporter.ValidationItems)
                {
                    errorMessages.AppendLine(item.ToString());
                }
                throw new InvalidOperationException(errorMessages.ToString());
            }

            validationReporter.Report(internalValidationReporter);
        }

        /// <summary>
        /// Parses the provided Xml markup that is the IF IRootItem element (Biml, etc. node).
        /// </summary>
        /// <param name="bimlFile">Biml file parsing (reporting errors and parsing attributes from)</param>
        /// <param name="outputContent">Xml markup to parse</param>
        /// <param name="defaultNamespace">Default XML namespace to use when parsing nodes that don't have a namespace attached</param>
        /// <param name="rootType"></param>
        /// <param name="newUnboundReferences">Collection to store any XName binding items encountered (for defered reference resolution)</param>
        /// <param name="forceDisableIncrementalChangeTracking">Disable the node being parsed from registering itself in the incremental change tracker</param>
        /// <param name="schemaSet">Schema set used to validate the XML markup</param>
        /// <param name="validationReporter">Validation reporter to report errors to if the parsing can't be completed</param>
        /// <returns>The root IF item (Biml, etc node) produced from the provided XML markup ready to be merged into another root item instance</returns>
        public static IRootItem ParseRoot(BimlFile bimlFile, string outputContent, string defaultNamespace, Type rootType, UnboundReferences newUnboundReferences, bool forceDisableIncrementalChangeTracking, XmlSchemaSet schemaSet, ValidationReporter validationReporter)
        {
            // Consistency side effects are switched off while the parser builds the new root and
            // switched back on once it returns.
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;
            IRootItem returnRoot = AstParser.Parse(bimlFile, outputContent, defaultNamespace, rootType, newUnboundReferences, forceDisableIncrementalChangeTracking, schemaSet, validationReporter);
            SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
            return returnRoot;
        }

        /// <summary>
        /// Parses the provided XML markup into one or more new items that can take the place of the target node.
        /// </summary>
        public static Collection<IFrameworkItem> ParseItem(IFrameworkItem targetNode, string input, string defaultNamespace, Type rootType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking)
        {
            // Same side effect switch as ParseRoot, held for the whole parse so items created here
            // do not trigger consistency updates until all of them exist.
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;

            // Replacement items are created under the old item's parent and typed by the property
            // the old item occupies.
            IFrameworkItem parentItem = targetNode.ParentItem;
            string targetPropertyName = targetNode.XmlMapping.PropertyName;
            // No file or schema is given, so the markup is parsed as plain XML with line info and
            // whitespace kept, and elements without a namespace are moved into the default one.
            XElement partialRoot = LoadAndPatchXElement(input, defaultNamespace, null, null);

            bool isCollection;
            Type targetType = GetTargetType(parentItem, targetPropertyName, partialRoot.Name.LocalName, out isCollection);
            var parsedItems = new Collection<IFrameworkItem>();

            // One item is built when the property is not a collection or when the root element's
            // name resolves to an item type. Otherwise the root is treated as a wrapper and each
            // child element becomes its own item.
            if (!isCollection || targetType != null)
            {
                IFrameworkItem newItem = Utility.CreateFrameworkItemInstance(parentItem, parentItem.BimlFile, targetType, forceDisableIncrementalChangeTracking);
                var languageSettings = new LanguageSettings(defaultNamespace, rootType);
                AstParser.ParseElement(partialRoot, newItem, parentItem.BimlFile, unboundReferences, languageSettings, false);
                parsedItems.Add(newItem);
            }
            else
            {
                foreach (XElement element in partialRoot.Elements())
                {
                    // The type is resolved per child element, so a wrapper holding different
                    // element names yields items of different types.
                    targetType = GetTargetType(parentItem, targetPropertyName, element.Name.LocalName, out isCollection);
                    IFrameworkItem newItem = Utility.CreateFrameworkItemInstance(parentItem, parentItem.BimlFile, targetType, forceDisableIncrementalChangeTracking);
                    var languageSettings = new LanguageSettings(defaultNamespace, rootType);
                    AstParser.ParseElement(element, newItem, parentItem.BimlFile, unboundReferences, languageSettings, false);
                    parsedItems.Add(newItem);
                }
            }

            SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
            return parsedItems;
        }

        /// <summary>
        /// Loads markup for parsing. With both a file and a schema set the text is validated
        /// through BimlFileValidator against the file's reporter and text mappings, and a failed
        /// validation returns null, which callers must check. Otherwise XElement.Parse is used,
        /// which throws on malformed XML.
        /// </summary>
        private static XElement LoadAndPatchXElement(string input, string defaultNamespace, BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            XElement partialRoot = null;

            if (schemaSet != null && bimlFile != null)
            {
                var xDocument = BimlFileValidator.Validate(bimlFile.TemplateExpansionValidationReporter, bimlFile.Name, bimlFile.FilePath, input, bimlFile.SourceToTransformedMappings, schemaSet);
                if (xDocument != null)
                {
                    partialRoot = xDocument.Root;
                }
            }
            else
            {
                partialRoot = XElement.Parse(input, LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace);
            }
            if (partialRoot != null)
            {
                // Every element without a namespace, the root included, is moved into the default
                // namespace; elements that already have one keep it, and an empty default leaves
                // all names unchanged. Example: Package with default namespace N becomes Package
                // in N.
                foreach (XElement element in partialRoot.DescendantsAndSelf())
                {
                    if (!String.IsNullOrEmpty(defaultNamespace) && String.IsNullOrEmpty(element.Name.NamespaceName))
                        element.Name = XName.Get(element.Name.LocalName, defaultNamespace);
                }
            }
            return partialRoot;
        }

        /// <summary>
        /// Resolves the item type for an element from the parent's property through reflection.
        /// isCollection reports whether CommonUtility.IsContainerOf matches the property type
        /// against ICollection of object; a null parent yields no type and false.
        /// </summary>
        private static Type GetTargetType(IFrameworkItem parentItem, string parentPropertyName, string elementName, out bool isCollection)
        {
            if (parentItem != null)
            {
                var parentPropertyInfo = parentItem.GetType().GetProperty(parentPropertyName);

                isCollection = CommonUtility.IsContainerOf(typeof(ICollection<object>), parentPropertyInfo.PropertyType);  

                var type = Utility.GetFrameworkItemType(parentPropertyInfo, elementName, isCollection, false);
                return type;
            }

            isCollection = false;
            return null;
        }

        /// <summary>
        /// Parses back and over the provided XML markup (for the same IF IRootItem element--Biml, Template, etc.) into the (preexisting) targetNode provided.
        /// </summary>
        /// <param name="targetItem"></param>
        /// <param name="bimlFile"></param>
        /// <param name="input"></param>
        /// <param name="defaultNamespace"></param>
        /// <param name="rootType"></param>
        /// <param name="unboundReferences"></param>
        /// <param name="forceDisableIncrementalChangeTracking">Turns off the incremental change tracking code.  It is faster not to track the changes normally being temporarily turned off by script code.</param>
        /// <param name="changeTypes"></param>
        /// <param name="addToHeadOfCollectionByDefault"></param>
        /// <param name="schemaSet"></param>
        private static void ParseIntoItem(IFrameworkItem targetItem, BimlFile bimlFile, string input, string defaultNamespace, Type rootType, 
            UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, bool changeTypes, bool addToHeadOfCollectionByDefault, XmlSchemaSet schemaSet, BimlFileManager bimlFileManager)
        {
            // Side effects stay off until the merge below completes, so partially merged items do
            // not run consistency updates.
            SideEffectManager.SideEffectMode = AstSideEffectMode.NoSideEffects;

            // Schema validation happens only when both a file and a schema set are passed;
            // ApplyLocalMerge passes no schema, so only the root add path validates.
            XElement partialRoot = LoadAndPatchXElement(input, defaultNamespace, bimlFile, schemaSet);

            // A null root means validation failed and was already reported, so nothing is merged.
            if (partialRoot != null)
            {
                // An item without an XmlMapping, such as a root item, has no parent property and
                // skips type resolution.
                if (targetItem.XmlMapping != null)
                {
                    bool isCollection;
                    Type typeToCheck = GetTargetType(targetItem.ParentItem, targetItem.XmlMapping.PropertyName, partialRoot.Name.LocalName, out isCollection);

                    // Type changes happen only for LocalMergeAndTypeReplace and only for items
                    // that have a parent to hold the replacement.
                    if (changeTypes && targetItem.ParentItem != null)
                    {
                        //If the markup (partialRoot) can't be used to determine the type of the target item,
                        //check to see if it can be used to determine a property that it could be.
                        //Example: Importing an SSIS package, the first element is Package, and the Package
                        //type is used directly to change the type of the TargetNode.
                        if (typeToCheck == null)
                        {
                            // Searches the parent's properties for a child XName binding whose
                            // name equals the markup's root element; the first match decides the
                            // new type and property, and the item is moved there.
                            foreach (var propertyInfo in targetItem.ParentItem.GetType().GetProperties())
                            {
                                var xNameBindingAttributes = CustomAttributeProvider.Global.GetAttribute<AstXNameBindingAttribute>(propertyInfo, false);
                                AstXNameBindingAttribute xNameBindingAttribute = xNameBindingAttributes.FirstOrDefault();
                                if (xNameBindingAttribute != null)
                                {
                                    if (xNameBindingAttribute.Name == partialRoot.Name.LocalName && xNameBindingAttribute.PropertyRole == PropertyRole.Child && xNameBindingAttribute.SchemaType != SchemaType.None && xNameBindingAttribute.SchemaType != SchemaType.None)
                                    {
                                        typeToCheck = GetTargetType(targetItem.ParentItem, propertyInfo.Name, partialRoot.Name.LocalName, out isCollection);
                                        targetItem = ChangeNodeType(targetItem, typeToCheck, unboundReferences, forceDisableIncrementalChangeTracking, propertyInfo.Name, bimlFileManager);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The type is known from the current property, so the item is replaced
                            // in place under that same property.
                            targetItem = ChangeNodeType(targetItem, typeToCheck, unboundReferences, forceDisableIncrementalChangeTracking, (BimlFileManager)null);
                        }
                    }

                    // Checked after any type change, against the item's current property. Example:
                    // a target held in property Items whose markup root is also named Items is
                    // refused, since the markup describes the collection rather than one item.
                    if (isCollection && targetItem.XmlMapping.PropertyName == partialRoot.Name.LocalName)
                        throw new Exception("Cannot merge a collection into a TargetNode using LocalMerge or LocalMergeAndTypeReplace.  " +
                                            "Consider using LocalReplace, instead.");
                }

                // Passes the head-of-collection choice to the parser through its language
                // settings.
                var languageSettings = new LanguageSettings(defaultNamespace, rootType);
                languageSettings.AddToHeadOfCollectionByDefault = addToHeadOfCollectionByDefault;

                // Parses into targetItem, which may now be the replacement created by
                // ChangeNodeType, so the markup merges into the existing item rather than creating
                // a new one.
                AstParser.ParseElement(partialRoot, targetItem, bimlFile, unboundReferences, languageSettings, false);
            }

            SideEffectManager.SideEffectMode = AstSideEffectMode.ConsistencySideEffects;
        }

        /// <summary>
        /// Overload that keeps the item in its current property.
        /// </summary>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, Type targetType, BimlFileManager bimlFileManager)
        {
            var targetPropertyName = targetItem.XmlMapping.PropertyName;
            return ChangeNodeType(targetItem, targetType, targetPropertyName, bimlFileManager);
        }

        /// <summary>
        /// Overload that collects the bindings raised by the type change in its own set and
        /// resolves them at once against the item's symbol table, so the caller receives a rebound
        /// item.
        /// </summary>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, Type targetType, string targetPropertyName, BimlFileManager bimlFileManager)
        {
            var unboundReferences = new UnboundReferences();
            var returnRootItem = ChangeNodeType(targetItem, targetType, unboundReferences, false, targetPropertyName, bimlFileManager);
            unboundReferences.ResolveAll(targetItem.SymbolTableProvider.SymbolTable);
            return returnRootItem;
        }

        /// <summary>
        /// Overload that keeps the current property and leaves resolving bindings to the caller's
        /// unbound reference set.
        /// </summary>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, Type targetType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, BimlFileManager bimlFileManager)
        {
            var targetPropertyName = targetItem.XmlMapping.PropertyName;
            return ChangeNodeType(targetItem, targetType, unboundReferences, forceDisableIncrementalChangeTracking, targetPropertyName, bimlFileManager);
        }

        /// <summary>
        /// Changes the IF IFrameworkItem in a node, dependent on the provided type (create a new IFrameworkItem instance of that type and copy the items over from the old one)
        /// </summary>
        /// <param name="targetItem"></param>
        /// <param name="targetType"></param>
        /// <param name="unboundReferences"></param>
        /// <param name="forceDisableIncrementalChangeTracking"></param>
        /// <param name="targetPropertyName"></param>
        /// <returns></returns>
        public static IFrameworkItem ChangeNodeType(IFrameworkItem targetItem, Type targetType, UnboundReferences unboundReferences, bool forceDisableIncrementalChangeTracking, string targetPropertyName, BimlFileManager bimlFileManager)
        {
            // The manager is told a type change is starting for the item's file and told it ended
            // after the replacement below; passing null skips both notifications.
            if (bimlFileManager != null)
            {
                bimlFileManager.StartChangeNodeType(targetItem.BimlFile);
            }

            IFrameworkItem finalItem = targetItem;

            // An item already of the requested type is returned unchanged, with no copy made and
            // no references touched.
            if (targetItem.GetType() != targetType)
            {
                IFrameworkItem parentItem = targetItem.ParentItem;

                // The new instance gets the old item's parent and file.
                finalItem = Utility.CreateFrameworkItemInstance(parentItem, targetItem.BimlFile, targetType, forceDisableIncrementalChangeTracking);

                // With no property name the new instance is returned without being placed in the
                // parent or filled from the old item.
                if (targetPropertyName != null)
                {
                    // For a generic property the element type is its first generic argument.
                    // Example: a property of type Collection of Task checks assignability against
                    // Task.
                    Type targetPropertyType = parentItem.GetType().GetProperty(targetPropertyName).PropertyType;
                    if (targetPropertyType.IsGenericType)
                        targetPropertyType = targetPropertyType.GetGenericArguments()[0];

                    // Incoming references are gathered while the old item is still in the tree and
                    // its scoped names are still valid.
                    UnboundReferences rebinding = RebindIncomingReferences(targetItem);

                    // The new item is placed only if the property can hold its type; it is still
                    // filled from the old item either way.
                    if (targetPropertyType.IsAssignableFrom(targetType))
                    {
                        // The new property may differ from the one the old item sits in, which
                        // lets ParseIntoItem move an item into another property while changing its
                        // type.
                        InternalReplaceItem(new Collection<IFrameworkItem>() { finalItem }, targetItem, targetPropertyName, targetItem.XmlMapping.PropertyName);
                    }

                    // Contents are copied after placement; bindings raised by the copy are added
                    // to unboundReferences for later resolution.
                    finalItem.CopyFrom(targetItem, unboundReferences);

                    // Incoming references gathered earlier are added to the same set so they bind
                    // to the new instance when it is resolved.
                    PatchReboundItems(finalItem, rebinding, unboundReferences);
                }
            }

            if (bimlFileManager != null)
            {
                bimlFileManager.EndChangeNodeType();
            }

            return finalItem;
        }

        /// <summary>
        /// Replaces a given item with another given item
        /// </summary>
        /// <param name="newItem"></param>
        /// <param name="oldItem"></param>
        /// <param name="targetUnboundReferences"></param>
        public static void ReplaceItem(IFrameworkItem newItem, IFrameworkItem oldItem, UnboundReferences targetUnboundReferences)
        {
            ReplaceItem(new Collection<IFrameworkItem>() { newItem }, oldItem, false, targetUnboundReferences, null);
        }

        /// <summary>
        /// Replaces one item with one or more new items in the same property. Incoming references
        /// are gathered before the old item is removed and the old item is told about the
        /// replacement before and after. Bindings are merged into the symbol table only when
        /// mergeAndResolveBindings is true, as ApplyLocalReplace requests.
        /// </summary>
        public static void ReplaceItem(Collection<IFrameworkItem> newItems, IFrameworkItem oldItem, bool mergeAndResolveBindings, UnboundReferences newUnboundReferences, UnboundReferences targetUnboundReferences)
        {
            string targetPropertyName = oldItem.XmlMapping.PropertyName;
            // Gathered before removal, while the old item's scoped names still resolve.
            UnboundReferences rebinding = RebindIncomingReferences(oldItem);

            oldItem.PreviewRebindReplacementToCollection(newItems);

            InternalReplaceItem(newItems, oldItem, targetPropertyName, targetPropertyName);

            // Incoming references are redirected only when there is exactly one replacement; with
            // several, or none, the gathered references are not added to any set.
            if (newItems.Count == 1)
            {
                PatchReboundItems(newItems[0], rebinding, newUnboundReferences);

                if (mergeAndResolveBindings)
                {
                    // Merges the new items' bindings into the old item's symbol table before the
                    // old item rebinds to its replacements.
                    BimlFileManager.MergeBindings(null, oldItem.SymbolTableProvider.SymbolTable, newUnboundReferences, targetUnboundReferences, false);
                }

                oldItem.RebindReplacementToCollection(newItems);
            }
            else
            {
                if (mergeAndResolveBindings)
                {
                    BimlFileManager.MergeBindings(null, oldItem.SymbolTableProvider.SymbolTable, newUnboundReferences, targetUnboundReferences, false);
                }

                oldItem.RebindReplacementToCollection(newItems);
            }
        }

        /// <summary>
        /// Replacement differs by property shape. For a generic property, treated as a list, the
        /// old item is removed at its index and the new items are inserted there in order when both
        /// properties hold the same list, or appended to the new property's list otherwise. For any
        /// other property the new property is set to the first new item.
        /// </summary>
        private static void InternalReplaceItem(Collection<IFrameworkItem> newItems, IFrameworkItem oldItem, string newPropertyName, string oldPropertyName)
        {
            //Assume all incoming references are redirected to the new item
            IFrameworkItem parentItem = oldItem.ParentItem;
            PropertyInfo newItemPropertyInfo = parentItem.GetType().GetProperty(newPropertyName);
            PropertyInfo oldItemPropertyInfo = oldPropertyName == null ? null : parentItem.GetType().GetProperty(oldPropertyName);

            // Example for the list case: old item at index 2 in a, b, old, c, replaced by x and y,
            // gives a, b, x, y, c.
            if (newItemPropertyInfo.PropertyType.IsGenericType)
            {
                IList oldCollection = oldItemPropertyInfo == null ? null : oldItemPropertyInfo.GetValue(parentItem, null) as IList;
                IList newCollection = newItemPropertyInfo.GetValue(parentItem, null) as IList;

                int unboxedIndex = -1;

                if (oldCollection != null)
                {
                    // The old item's position is remembered before removal so the replacements can
                    // take it.
                    unboxedIndex = oldCollection.IndexOf(oldItem);

                    oldCollection.RemoveAt(unboxedIndex);
                }

                if (newCollection != null)
                {
                    foreach (IFrameworkItem newItem in newItems)
                    {
                        // Each new item is attached to the old item's parent before its mapping
                        // and Emit value are set.
                        newItem.ParentItem = parentItem;

                        if (newItem.XmlMapping == null)
                        {
                            // A mapping is created only when the item has none, using the index
                            // the item is about to take; in the example above x gets 2 and y gets
                            // 3.
                            newItem.XmlMapping = new XmlMapping(newItem, newPropertyName, unboxedIndex);
                        }

                        // Copies the old item's Emit value onto the new item when both are
                        // emittable.
                        PatchSpecialProperties(newItem, oldItem);

                        // Inserting at the old index only makes sense in the same list; the index
                        // moves forward after each insert so the new items keep their given order.
                        if (newCollection == oldCollection && unboxedIndex > -1)
                        {
                            newCollection.Insert(unboxedIndex, newItem);
                            unboxedIndex++;
                        }
                        else
                        {
                            newCollection.Add(newItem);
                        }
                    }
                }
            }
            else
            {
                // When the item moves to a different single-valued property, the old property is
                // cleared so the parent does not hold it twice.
                if (newItemPropertyInfo != oldItemPropertyInfo && oldItemPropertyInfo != null)
                {
                    oldItemPropertyInfo.SetValue(parentItem, null, null);
                }

                newItemPropertyInfo.SetValue(parentItem, newItems[0], null);
            }
        }

        /// <summary>
        /// Adds each rebound binding to the target set when the new item is referenceable; if the
        /// new item is not, none of them are added.
        /// </summary>
        private static void PatchReboundItems(IFrameworkItem newItem, UnboundReferences rebound, UnboundReferences targetUnboundReferences)
        {
            foreach (BindingItem rebindingItem in rebound)
            {
                var referenceableItem = newItem as IReferenceableItem;

                if (referenceableItem != null)
                {
                    string rebindingBindingReference = rebindingItem.XValue;

                    if (String.IsNullOrEmpty(rebindingBindingReference))
                    {
                        rebindingBindingReference = referenceableItem.ScopedName;
                    }
                    else
                    {
                        IScopeBoundary newScope = referenceableItem as IScopeBoundary ?? referenceableItem.ScopeBoundary;
                        string newScopedName = newScope == null ? String.Empty : newScope.ScopedName;
                        if (rebindingBindingReference.StartsWith(newScopedName, StringComparison.Ordinal))
                        {
                            rebindingBindingReference = rebindingBindingReference.Substring(newScopedName.Length);
                            if(String.IsNullOrEmpty(rebindingBindingReference))
                            {
                                rebindingBindingReference = newScopedName;
                            }
                        }
                        else
                        {
                            rebindingBindingReference = newScopedName + (newScope == null ? String.Empty : ".") + rebindingBindingReference;
                        }
                    }

                    targetUnboundReferences.Add(rebindingItem);
                }
            }
        }

        /// <summary>
        /// Walks parent links starting from baseItem itself, so an item counts as its own ancestor.
        /// </summary>
        private static bool IsAncestor(IFrameworkItem baseItem, IFrameworkItem candidateAncestor)
        {
            for (IFrameworkItem currentAncestor = baseItem; currentAncestor != null; currentAncestor = currentAncestor.ParentItem)
            {
                if (currentAncestor == candidateAncestor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gathers incoming references into a new set with no renaming.
        /// </summary>
        public static UnboundReferences RebindIncomingReferences(IFrameworkItem item)
        {
            return RebindIncomingReferences(item, new UnboundReferences(), null);
        }

        /// <summary>
        /// Adds all outside references to the current item that have to be rebound in order to prepare the item for
        /// a complete (different object) replacement.  
        /// 
        /// The provided string itemNewScopedName should be used when there is a new scoped name that will be used
        /// for the incomming reference.  This causes the reference to be updated in advance.
        /// </summary>
        /// <param name="itemNewScopedName">Used to specify a new item name for incoming references</param>
        /// <param name="unboundReferences">Any references that are found are added to this object collection</param>
        /// <param name="item">Item to check for incoming references for</param>
        /// <returns></returns>
        public static UnboundReferences RebindIncomingReferences(IFrameworkItem item, UnboundReferences unboundReferences, string itemNewScopedName)
        {
            // A non-referenceable item has no incoming references, so the supplied set is returned
            // unchanged.
            var referenceableItem = item as IReferenceableItem;
            if (referenceableItem != null)
            {
                string itemScopedName = referenceableItem.ScopedName;
                // The scope is the item itself when it is a scope boundary, otherwise its
                // enclosing boundary; with no boundary the prefix is empty and no text is
                // stripped.
                IScopeBoundary originalScope = referenceableItem as IScopeBoundary ?? referenceableItem.ScopeBoundary;
                string originalScopedName = originalScope == null ? String.Empty : originalScope.ScopedName;
                // The stack is filled once from the item's defined successors that are
                // referenceable and never refilled, so exactly those items are visited, in reverse
                // order.
                var pendingItems = new Stack<IReferenceableItem>(referenceableItem.AllDefinedSuccessors().OfType<IReferenceableItem>());
                while (pendingItems.Count > 0)
                {
                    referenceableItem = pendingItems.Pop();

                    foreach (var refer in referenceableItem.References)
                    {
                        // Reference text is made relative to the original scope. Example: scope
                        // Root.Pkg and referenced name Root.Pkg.Task1 give Task1, with the leading
                        // dot removed.
                        string bindingReference = refer.ReferencedItem.ScopedName;
                        if (bindingReference.StartsWith(originalScopedName, StringComparison.Ordinal))
                        {
                            bindingReference = bindingReference.Substring(originalScopedName.Length);
                            if (bindingReference.StartsWith(".", StringComparison.Ordinal))
                            {
                                bindingReference = bindingReference.Substring(1);
                            }
                        }
                        // When the referenced item is the scope itself, stripping leaves nothing,
                        // so the full scoped name is used.
                        if(String.IsNullOrEmpty(bindingReference))
                        {
                            bindingReference = refer.ReferencedItem.ScopedName;
                        }

                        // Applied only when a new name is supplied. Example: item scoped name
                        // Item1, new name Item2 and reference text Item1.Col give Item2.Col.
                        if (itemNewScopedName != null && bindingReference.StartsWith(itemScopedName, StringComparison.Ordinal))
                        {
                            string originalRest = bindingReference.Substring(itemScopedName.Length);
                            bindingReference = itemNewScopedName + originalRest;
                        }

                        // Making the assumption that there won't ever be a case where a binding reference exists from
                        // within an item and points within the same item (as a sibling reference can exist from an
                        // item within a scoping boundary)

                        if (!IsAncestor(refer.ReferencingItem, item))
                        {
                            // The placeholder attribute carries the computed reference text; the
                            // binding records the referencing item, its property and collection
                            // index so resolution writes the reference back to the same place.
                            var bindingItem = new BindingItem(refer.PropertyName, refer.PropertyName, false, false, new XAttribute("Placeholder", bindingReference), refer.ReferencingItem, null, 0, refer.CollectionIndex);
                            unboundReferences.Add(bindingItem);
                        }
                    }
                }
            }

            return unboundReferences;
        }

        /// <summary>
        /// Copies Emit from the old item, passed second, onto the new item, passed first; nothing
        /// happens unless both are IEmittableAstNode.
        /// </summary>
        private static void PatchSpecialProperties(IFrameworkItem sourceItem, IFrameworkItem targetItem)
        {
            var sourceAstNode = sourceItem as IEmittableAstNode;
            var targetAstNode = targetItem as IEmittableAstNode;

            if (sourceAstNode != null && targetAstNode != null)
            {
                sourceAstNode.Emit = targetAstNode.Emit;
            }
        }

        #region Process Template

        /// <summary>
        /// Shorthand with no reporter, no standard references and no imports.
        /// </summary>
        public static TemplatingResults GetExpandedTemplate(
            IEnumerable<BimlFile> bimlFiles,
            BundleFile parentBundleFile,
            BspcapRoot bspcapRoot,
            string templateCode, 
            string templateFileName, 
            object targetItem, 
            object rootItem, 
            Dictionary<string, object> providedProperties)
        {
            return GetExpandedTemplate(bimlFiles, parentBundleFile, bspcapRoot, null, templateCode, templateFileName, targetItem, rootItem, null, null, providedProperties);
        }

        /// <summary>
        /// Shorthand that takes the target type from the target item.
        /// </summary>
        public static TemplatingResults GetExpandedTemplate(
            IEnumerable<BimlFile> bimlFiles, 
            BundleFile parentBundleFile, 
            BspcapRoot bspcapRoot,
            ValidationReporter validationReporter, 
            string templateCode, 
            string templateFileName, 
            object targetItem, 
            object rootItem, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Dictionary<string, object> providedProperties)
        {
            return GetExpandedTemplate(bimlFiles, parentBundleFile, bspcapRoot, validationReporter, templateCode, templateFileName, targetItem, rootItem, standardAssemblyReferences, standardImports, providedProperties, targetItem.GetType());
        }

        /// <summary>
        /// Compiles template text into TemplatingResults on a background-compilation host. Text
        /// without a code block marker is not a template and yields null, so callers must handle
        /// null. A ParserException becomes results holding one CompilerError at the parser's
        /// location; other exceptions propagate.
        /// </summary>
        public static TemplatingResults GetExpandedTemplate(
            IEnumerable<BimlFile> bimlFiles,
            BundleFile parentBundleFile,
            BspcapRoot bspcapRoot,
            ValidationReporter validationReporter,
            string templateCode,
            string templateFileName,
            object targetItem,
            object rootItem,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Dictionary<string, object> providedProperties,
            Type targetItemType)
        {
            try
            {
                if (templateCode.Contains("<#"))
                {
                    // The host is not a CallBimlScript host and is marked as background
                    // compilation.
                    LoweringTemplateHost loweringTemplateHost = GetLoweringTemplateHost(false, true, bimlFiles, parentBundleFile, bspcapRoot, rootItem, targetItem, targetItemType, validationReporter, standardAssemblyReferences, standardImports, providedProperties);
                    // A package contributes its on-disk assembly as a reference, and its code
                    // files are marked as already referenced so they are not compiled again.
                    if (bspcapRoot != null)
                    {
                        loweringTemplateHost.AddStandardAssemblyReference(bspcapRoot.GetAssemblyOnDiskPath());
                        foreach (var codeFile in bspcapRoot.Files.OfType<BspcapCodeFileEntry>())
                        {
                            loweringTemplateHost.AddAlreadyReferencedDotNetCodeFile(codeFile.Name);
                        }
                    }
                    return loweringTemplateHost.ProcessTemplate(templateCode, templateFileName);
                }
            }
            catch (ParserException pex)
            {
                return new TemplatingResults()
                {
                    Errors =
                    {
                        new CompilerError(templateFileName, pex.Location.Line, pex.Location.Column, "NA", pex.Message)
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Shorthand that passes no target type, so the host uses the target item's own type.
        /// </summary>
        public static string GetTemplateClassCode(IEnumerable<BimlFile> bimlFiles,
            BundleFile parentBundleFile,
            BspcapRoot bspcapRoot,
            string templateCode,
            string templateFileName,
            object targetItem,
            object rootItem,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Dictionary<string, object> providedProperties,
            out TemplateSettings templateSettings,
            out TranslatedTextMappings translatedTextMappings,
            out IEnumerable<string> referencedDotNetCodeFileNames)
        {
            return GetTemplateClassCode(bimlFiles, parentBundleFile, bspcapRoot, templateCode, templateFileName, targetItem, null, rootItem, standardAssemblyReferences, standardImports, providedProperties, out templateSettings, out translatedTextMappings, out referencedDotNetCodeFileNames);
        }

        /// <summary>
        /// Produces the generated C# for a template without compiling it, along with the host's
        /// settings, text mappings and referenced code file names. Text without a code block
        /// marker, and any exception while generating, give null for the result and every out
        /// value.
        /// </summary>
        public static string GetTemplateClassCode(IEnumerable<BimlFile> bimlFiles,
            BundleFile parentBundleFile,
            BspcapRoot bspcapRoot,
            string templateCode,
            string templateFileName,
            object targetItem,
            Type targetItemType,
            object rootItem,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Dictionary<string, object> providedProperties,
            out TemplateSettings templateSettings,
            out TranslatedTextMappings translatedTextMappings,
            out IEnumerable<string> referencedDotNetCodeFileNames)
        {
            try
            {
                if (templateCode.Contains("<#"))
                {
                    LoweringTemplateHost loweringTemplateHost = GetLoweringTemplateHost(false, true, bimlFiles, parentBundleFile, bspcapRoot, rootItem, targetItem, targetItemType, null, standardAssemblyReferences, standardImports, providedProperties);
                    string retVal = loweringTemplateHost.GenerateCSharpCode(templateCode, templateFileName, out translatedTextMappings);
                    templateSettings = loweringTemplateHost.TemplateSettings;
                    referencedDotNetCodeFileNames = loweringTemplateHost.ReferencedDotNetCodeFileNames;
                    return retVal;
                }
            }
            catch (Exception)
            {
            }

            templateSettings = null;
            translatedTextMappings = null;
            referencedDotNetCodeFileNames = null;
            return null;
        }

        /// <summary>
        /// Gathers what a code editor shows for a template: processed content and generated code,
        /// each with text mappings, plus settings and referenced code files. Plain text without a
        /// code block marker returns the text itself as content with every other out value null; a
        /// template that throws returns null for all of them.
        /// </summary>
        public static void GetEverythingForCodeEditor(
            string templateCode,
            string templateFileName,
            object targetItem,
            Type targetItemType,
            object rootItem,
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Dictionary<string, object> providedProperties,
            out TemplateSettings templateSettings,
            out string content,
            out TranslatedTextMappings contentTextMappings,
            out string code,
            out TranslatedTextMappings codeTextMappings,
            out IEnumerable<string> referencedDotNetCodeFileNames)
        {
            // Starts true so an exception leaves content null; only the plain-text branch clears
            // it so the original text is handed back.
            bool hasTransform = true;

            try
            {
                if (templateCode.Contains("<#"))
                {
                    LoweringTemplateHost loweringTemplateHost = GetLoweringTemplateHost(false, true, null, null, null, rootItem, targetItem, targetItemType, null, standardAssemblyReferences, standardImports, providedProperties);
                    loweringTemplateHost.GetEverythingForCodeEditor(templateCode, templateFileName, out content, out contentTextMappings, out code, out codeTextMappings);
                    templateSettings = loweringTemplateHost.TemplateSettings;
                    referencedDotNetCodeFileNames = loweringTemplateHost.ReferencedDotNetCodeFileNames;
                    return;
                }
                else
                {
                    hasTransform = false;
                }
            }
            catch (Exception)
            {
            }

            templateSettings = null;
            content = hasTransform ? null : templateCode;
            contentTextMappings = null;
            code = null;
            codeTextMappings = null;
            referencedDotNetCodeFileNames = null;
        }

        /// <summary>
        /// Builds a host for the given items and types: the target type overrides the target item's
        /// runtime type when supplied, standard assemblies and imports are added, and provided
        /// properties are copied onto the host. The last constructor argument is true, unlike the
        /// CallBimlScript host.
        /// </summary>
        public static LoweringTemplateHost GetLoweringTemplateHost(
            bool isCallBimlScript,
            bool isBackgroundCompilation,
            IEnumerable<BimlFile> bimlFiles,
            BundleFile parentBundleFile,
            BspcapRoot bspcapRoot,
            object rootItem, 
            object targetItem,
            Type targetItemType,
            ValidationReporter validationReporter, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            Dictionary<string, object> providedProperties)
        {
            var itemType = targetItemType ?? targetItem.GetType();
            var rootItemType = rootItem.GetType();

            var loweringTemplateHost = new LoweringTemplateHost(isCallBimlScript, isBackgroundCompilation, rootItemType, itemType, validationReporter, parentBundleFile, bspcapRoot, bimlFiles, true);
            
            AddStandardAssembliesAndImports(loweringTemplateHost, standardAssemblyReferences, standardImports, rootItemType, itemType);
            
            loweringTemplateHost.RootItem = rootItem;
            loweringTemplateHost.TargetItem = targetItem;

            // Properties are copied pair by pair onto the host; a null dictionary adds none.
            if (providedProperties != null)
            {
                foreach (var providedProperty in providedProperties)
                {
                    loweringTemplateHost.ProvidedProperties.Add(providedProperty.Key, providedProperty.Value);
                }
            }

            return loweringTemplateHost;
        }
        #endregion

        #region ApplyTemplate
        /// <summary>
        /// Runs every eligible template in the build and merges its output into the root item.
        /// Phase one compiles each Include or Source file that has a template and is not a global
        /// include, or takes its precompiled results from the package, and groups error-free
        /// results by tier. Phase two runs them tier by tier in ascending order, merges each output
        /// through ApplyTemplate, resolves references after every template and rebuilds dynamic
        /// objects after each tier. Each file's template messages are then copied to the main
        /// reporter.
        /// </summary>
        public static void ApplyAllTemplates(
            BspcapRoot bspcapRoot,
            bool isBackgroundCompilation,
            IEnumerable<BimlFile> bimlFiles, 
            Type rootItemType, 
            IRootItem rootItem, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            ValidationReporter validationReporter, 
            string defaultXmlNamespace, 
            UnboundReferences unboundReferences, 
            Dictionary<BimlFile, BimlFileIncrementalParserContext> bimlFileIncrementalParserContexts, 
            XmlSchemaSet schemaSet, 
            BimlFileManager bimlFileManager,
            Dictionary<BimlFile, TemplatingResults> bundleCache)
        {
            // Maps each compiled result back to its file so phase two can merge output and report
            // errors against the right file.
            var templateClassCodeLookup = new Dictionary<TemplatingResults, BimlFile>();
            // SortedList enumerates tiers in ascending key order; within a tier the results run in
            // the order the HashSet enumerates them.
            var compilationPriorities = new SortedList<int, HashSet<TemplatingResults>>();

            var bimlFilesList = bimlFiles.ToList();
            // Progress counter covering one expansion step and one run step per templated file,
            // counted down after each. Example: three templated files start the count at 5; with
            // none it starts at -1.
            var totalItemsCount = (bimlFilesList.Count(item => item.HasTemplate) * 2) - 1;
            foreach (var bimlFile in bimlFilesList)
            {
                // We don't want to run templates for IRDocumentType.SubTemplate docs, they are included as part of the regular prep in the StartupManager
                if (bimlFile.EmitType == XmlIRDocumentType.Include || bimlFile.EmitType == XmlIRDocumentType.Source)
                {
                    // Global includes are skipped; only templates of other files are expanded
                    // here.
                    if (bimlFile.HasTemplate && !bimlFile.IsGlobalInclude)
                    {
                        try
                        {
                            BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.StartBimlScriptExpansion, bimlFile, null, totalItemsCount, false, "items");
                            // Root and target both use the root item type because the root item is
                            // the merge target for whole-file templates; errors go to the file's
                            // own template reporter.
                            var templateGenerator = new LoweringTemplateHost(false, isBackgroundCompilation, rootItemType, rootItemType, bimlFile.TemplateExpansionValidationReporter, bimlFile.ParentBundleFile, bspcapRoot, bimlFilesList, true);
                            // No target type is passed, since the root type's assembly is already
                            // referenced.
                            AddStandardAssembliesAndImports(templateGenerator, standardAssemblyReferences, standardImports, rootItemType, null);
                            templateGenerator.RootItem = rootItem;
                            templateGenerator.TargetItem = rootItem;

                            TemplatingResults templatingResults;
                            // A file present in the package uses its precompiled results; any
                            // other file is compiled from its current text.
                            if (bspcapRoot != null && bspcapRoot.HasBimlFile(bimlFile))
                            {
                                templatingResults = bspcapRoot.GetTemplatingResults(templateGenerator, bimlFile, false);
                            }
                            else
                            {
                                templatingResults = templateGenerator.ProcessTemplate(bimlFile.Text, bimlFile.FilePath);
                            }

                            // Report the results
                            bimlFile.TemplateExpansionValidationReporter.Report(bimlFile, templatingResults.Errors);
                            // Files inside a bundle keep their results, with errors or not, in the
                            // caller's bundle cache.
                            if (bundleCache != null && bimlFile.IsInBundle)
                            {
                                bundleCache[bimlFile] = templatingResults;
                            }

                            // Only results without errors are scheduled to run; files with errors
                            // have already been reported and are not merged.
                            if (!templatingResults.Errors.HasErrors)
                            {
                                templateClassCodeLookup[templatingResults] = bimlFile;

                                // The tier comes from the settings the host read from this
                                // template.
                                if (!compilationPriorities.ContainsKey(templateGenerator.TemplateSettings.Tier))
                                {
                                    compilationPriorities.Add(templateGenerator.TemplateSettings.Tier, new HashSet<TemplatingResults>());
                                }

                                compilationPriorities[templateGenerator.TemplateSettings.Tier].Add(templatingResults);
                            }

                            continue;
                        }
                        catch (ScriptSyntaxErrorException ex)
                        {
                            // Syntax errors carry their own file, line and column and are reported
                            // there.
                            bimlFile.TemplateExpansionValidationReporter.Report(Path.GetFileName(ex.FilePath), ex.FilePath, ex.Line, ex.Column, Severity.Error, ex, ex.Message, string.Empty);
                            continue;
                        }
                        catch (Exception exception)
                        {
                            // Other compile exceptions are reported at the first stack frame's
                            // line and column, which are zero when that frame has no file
                            // information.
                            var frame = new StackTrace(exception, true).GetFrame(0);

                            var lineNumber = frame.GetFileLineNumber();
                            var columnNumber = frame.GetFileColumnNumber();
                            var message = String.Format(CultureInfo.InvariantCulture, "An exception was generated while compiling the script code: {0}", exception.Message);
                            bimlFile.TemplateExpansionValidationReporter.Report(bimlFile.FilePath, bimlFile.FilePath, lineNumber, columnNumber, Severity.Error, exception, message, String.Empty);
                            continue;
                        }
                        finally
                        {
                            // Runs on success and failure alike, so every started expansion event
                            // is ended and the counter moves on.
                            BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.EndBimlScriptExpansion, bimlFile, null, totalItemsCount, false, "items");
                            totalItemsCount--;
                        }
                    }
                }
            }

            // Phase two: all templates of one tier run before any of the next tier.
            foreach (var kvp in compilationPriorities)
            {
                foreach (var compiledTemplate in kvp.Value)
                {
                    BimlFile file = templateClassCodeLookup[compiledTemplate];

                    if (bimlFileIncrementalParserContexts != null)
                    {
                        // The file's references are recorded for incremental parsing before it
                        // runs, when a context map was supplied.
                        UpdateIncrementalParserContext(bimlFiles, file, compiledTemplate.ReferencingFileNames, bimlFileIncrementalParserContexts);
                    }

                    try
                    {
                        BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.StartCompile, file, null, totalItemsCount, false, "items");
                        // Marked parseable before running and set back to false if the run or
                        // merge throws.
                        file.IsParseable = true;

                        TranslatedTextMappings sourceToTransformedMappings;
                        // Runs the compiled template and keeps its text mappings on the file so
                        // later errors can point back into the template source.
                        string expandedTemplateText = compiledTemplate.CompiledTemplate.Run(out sourceToTransformedMappings);
                        file.SourceToTransformedMappings = sourceToTransformedMappings;

                        // After the template is in Xml format, merge it into the target.
                        ApplyTemplate(file, expandedTemplateText, compiledTemplate.Settings.MergeMode, compiledTemplate.Settings.AddToHeadOfCollections, compiledTemplate.Settings.AutomaticallyCreatePaths, rootItem, rootItem, defaultXmlNamespace, rootItemType, false, unboundReferences, schemaSet, bimlFileManager, false);

                        // Resolve all unbound references after each template is run because each is
                        // a specific unit that can either overwrite or resolve
                        // The reason this is after each template is it gets very expensive when you do it at the end
                        // of an entire generation

                        unboundReferences.ResolveAll(rootItem.SymbolTable);
                        continue;
                    }
                    catch (Exception exception)
                    {
                        // Looks for the first stack frame that has a file name, normally a frame
                        // from the template's own code; line and column stay -1 when the trace has
                        // no frames.
                        var stackTrace = new StackTrace(exception, true);
                        int lineNumber = -1;
                        int columnNumber = -1;

                        string templatePath = null;

                        for (int index = 0; index < stackTrace.FrameCount; index++)
                        {
                            var frame = stackTrace.GetFrame(index);

                            lineNumber = frame.GetFileLineNumber();
                            columnNumber = frame.GetFileColumnNumber();
                            templatePath = frame.GetFileName();

                            if (!String.IsNullOrWhiteSpace(templatePath)) break;
                        }

                        // Falls back to the Biml file's path when no frame named a file.
                        templatePath = templatePath ?? file.FilePath;
                        string templateName = templatePath != null ? Path.GetFileName(templatePath) ?? file.Name : file.Name;
                        // The message includes a stack trace adjusted by ScriptBuilder to the
                        // template rather than the raw one.
                        var errorMessage = String.Format(CultureInfo.InvariantCulture, "BimlScript code produced an exception: {0}\r\n{1}", exception.Message, ScriptBuilder.GetTemplateAdjustedStackTrace(exception));

                        file.TemplateExpansionValidationReporter.Report(templateName, templatePath, lineNumber, columnNumber, Severity.Error, exception, errorMessage, String.Empty);
                        // The failed file is left unparseable; the loop moves on to the next
                        // template.
                        file.IsParseable = false;
                        continue;
                    }
                    finally
                    {
                        BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.EndCompile, file, null, totalItemsCount, false, "items");
                        totalItemsCount--;
                    }
                }

                // Dynamic objects are rebuilt from the items of this tier's files before the next
                // tier runs; the finally ensures the end event is raised even if generation
                // throws.
                try
                {
                    BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.StartDynamicObjectGeneration, null, null, totalItemsCount, false, "items");
                    GenerateDynamicObjectsForTier(rootItemType, rootItem, kvp.Key);
                }
                finally
                {
                    BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.EndDynamicObjectGeneration, null, null, totalItemsCount, false, "items");
                }
            }

            // Copy template collection messages over to validation collection
            foreach (var bimlFile in bimlFiles.Where(item => item.HasTemplate))
            {
                // Every templated file is included, also those skipped or failed above, so their
                // messages reach the main reporter.
                validationReporter.Report(bimlFile.TemplateExpansionValidationReporter);
            }
        }

        /// <summary>
        /// Builds a new BspcapRoot. Every eligible templated file is turned into code compile units
        /// twice, once for the root item type and once for the tier-filtered root type; both unit
        /// sets, the referenced code files and any C# dynamic object code files are compiled into
        /// one assembly stored in the package, with one template entry per file and one code entry
        /// per code file. Files whose precompile failed get no template entry.
        /// </summary>
        public static BspcapRoot GenerateBimlScriptPrecompiledAssemblyPackage(IEnumerable<BimlFile> bimlFiles,
            Type rootItemType, 
            IRootItem rootItem, 
            IEnumerable<string> standardAssemblyReferences,
            IEnumerable<string> standardImports,
            ValidationReporter validationReporter, 
            bool onlyPrecompileLiveBimlScriptFiles)
        {
            // The tier-filtered root type drives the second compile of each file, whose class name
            // is stored as TierFilteredClassName.
            var tierFilteredRootType = rootItem.TierFilteredRootItemType;

            var bimlFilesList = bimlFiles.ToList();
            var totalItemsCount = (bimlFilesList.Count(item => item.HasTemplate) * 2) - 1;

            var ccus = new List<CodeCompileUnit>();
            var netReferencedDotNetCodeFileNames = new List<string>();
            // The first file's settings become the shared settings passed to GenerateAssembly;
            // every later file adds its assemblies to that same object.
            TemplateSettings templateSettings = null;

            bool bimlScriptFilesPresent = false;

            var bspcapRoot = new BspcapRoot(null);

            var templateSettingsUnfilteredLookup = new Dictionary<BimlFile, TemplateSettings>();
            var templateSettingsFilteredLookup = new Dictionary<BimlFile, TemplateSettings>();

            foreach (var bimlFile in bimlFilesList)
            {
                // We don't want to run templates for IRDocumentType.SubTemplate docs, they are included as part of the regular prep in the StartupManager
                if (bimlFile.HasTemplate && !bimlFile.IsGlobalInclude)
                {
                    // Without the live-only option every templated non-global-include file is
                    // precompiled; with it only Include and Source files are.
                    if (!onlyPrecompileLiveBimlScriptFiles || bimlFile.EmitType == XmlIRDocumentType.Include || bimlFile.EmitType == XmlIRDocumentType.Source)
                    {
                        try
                        {
                            // Process main layer
                            bimlScriptFilesPresent = PrecompileFile(templateSettingsUnfilteredLookup, rootItemType, standardAssemblyReferences, standardImports, bimlFilesList, totalItemsCount, ccus, ref netReferencedDotNetCodeFileNames, ref templateSettings, bspcapRoot, bimlFile) || bimlScriptFilesPresent;

                            // Process tier filtered layer
                            bimlScriptFilesPresent = PrecompileFile(templateSettingsFilteredLookup, tierFilteredRootType, standardAssemblyReferences, standardImports, bimlFilesList, totalItemsCount, ccus, ref netReferencedDotNetCodeFileNames, ref templateSettings, bspcapRoot, bimlFile) || bimlScriptFilesPresent;
                            continue;
                        }
                        catch (ScriptSyntaxErrorException ex)
                        {
                            bimlFile.TemplateExpansionValidationReporter.Report(Path.GetFileName(ex.FilePath), ex.FilePath, ex.Line, ex.Column, Severity.Error, ex, ex.Message, string.Empty);
                            continue;
                        }
                        catch (Exception exception)
                        {
                            var frame = new StackTrace(exception, true).GetFrame(0);

                            var lineNumber = frame.GetFileLineNumber();
                            var columnNumber = frame.GetFileColumnNumber();
                            var message = String.Format(CultureInfo.InvariantCulture, "An exception was generated while compiling the script code: {0}", exception.Message);
                            bimlFile.TemplateExpansionValidationReporter.Report(bimlFile.FilePath, bimlFile.FilePath, lineNumber, columnNumber, Severity.Error, exception, message, String.Empty);
                            continue;
                        }
                        finally
                        {
                            BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.EndBimlScriptExpansion, bimlFile, null, totalItemsCount, false, "items");
                            totalItemsCount--;
                        }
                    }
                }
            }

            // Second pass, run only after every file has compiled. It reads both settings lookups,
            // which hold an entry for each file precompiled above. A file whose precompile threw
            // has no entry and is left out of the package.
            foreach (var bimlFile in bimlFilesList)
            {
                // We don't want to run templates for IRDocumentType.SubTemplate docs, they are included as part of the regular prep in the StartupManager
                if (bimlFile.HasTemplate && !bimlFile.IsGlobalInclude)
                {
                    if (!onlyPrecompileLiveBimlScriptFiles || bimlFile.EmitType == XmlIRDocumentType.Include || bimlFile.EmitType == XmlIRDocumentType.Source)
                    {
                        if (!templateSettingsUnfilteredLookup.ContainsKey(bimlFile) || !templateSettingsFilteredLookup.ContainsKey(bimlFile))
                        {
                            continue;
                        }

                        // Add to the BSPCAP - This must happen last since the classnames must be consistent
                        var bimlScriptFileEntry = new BspcapTemplateFileEntry(bspcapRoot) 
                            { 
                                Name = bimlFile.Name,
                                RelativePath = bimlFile.FilePath,
                                ClassName = "Ixvatro.Utility.TextTemplating." + templateSettingsUnfilteredLookup[bimlFile].Name,
                                TierFilteredClassName = "Ixvatro.Utility.TextTemplating." + templateSettingsFilteredLookup[bimlFile].Name,
                                FileHash = bimlFile.GetChecksum(),
                            };

                        // The entry's tier comes from the unfiltered compile only.
                        var bimlScriptTemplateSettings = new BscapTemplateFileEntrySettings(bimlScriptFileEntry) 
                            { 
                                Tier = templateSettingsUnfilteredLookup[bimlFile].Tier 
                            };

                        bimlScriptFileEntry.TemplateSettings = bimlScriptTemplateSettings;

                        bspcapRoot.Files.Add(bimlScriptFileEntry);
                    }
                }
            }

            // One code file entry per distinct full path referenced by any template;
            // GetTemplateHostForCallBimlScript later marks these as already referenced when the
            // package is used.
            foreach (var dotNetReference in netReferencedDotNetCodeFileNames)
            {
                var codeFileEntry = new BspcapCodeFileEntry(bspcapRoot) { Name = dotNetReference, RelativePath = dotNetReference };

                bspcapRoot.Files.Add(codeFileEntry);
            }

            // C# dynamic object code files are compiled into the same assembly, and their presence
            // alone is enough to build one even when no template was precompiled.
            var dynamicObjectManager = DynamicObjectManager.GetInstance(rootItemType.Assembly);
            IList<string> dynamicLanguageObjectCodeFiles = null;
            if (dynamicObjectManager != null)
            {
                dynamicLanguageObjectCodeFiles = dynamicObjectManager.GetDynamicLanguageObjectCodeFiles("C#");
                bimlScriptFilesPresent = bimlScriptFilesPresent || (dynamicLanguageObjectCodeFiles != null && dynamicLanguageObjectCodeFiles.Count > 0);
            }

            // The property-changed infrastructure is disabled while the assembly is generated and
            // restored to its earlier value afterwards.
            var vulcanNotifyPropertyChangedDisableAllChangedEventInfrastructure = VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure;
            VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure = true;

            if (bimlScriptFilesPresent)
            {
                var templatingResults = new TemplatingResults();

                // A single assembly is generated from every collected compile unit, using the
                // merged settings, the referenced code files and the dynamic object code files.
                var assembly = ScriptBuilder.GenerateAssembly(null, null, templateSettings, templatingResults, ccus.ToArray(), netReferencedDotNetCodeFileNames, dynamicLanguageObjectCodeFiles);

                if (assembly != null)
                {
                    bspcapRoot.StoreAssembly(assembly, 0);
                }

                // Errors from generating the assembly belong to no single file, so they are
                // reported with a null file.
                if (templatingResults.Errors.HasErrors)
                {
                    validationReporter.Report((BimlFile)null, templatingResults.Errors);
                }
            }

            VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure = vulcanNotifyPropertyChangedDisableAllChangedEventInfrastructure;


            // Copy template collection messages over to validation collection
            foreach (var bimlFile in bimlFiles.Where(item => item.HasTemplate))
            {
                validationReporter.Report(bimlFile.TemplateExpansionValidationReporter);
            }

            return bspcapRoot;
        }

        /// <summary>
        /// Turns one file's template into a code compile unit for the given root type, on a host
        /// without a package and not in background mode. It adds the unit to ccus, appends
        /// referenced code file paths not yet listed, merges the host's assemblies into the shared
        /// settings and records the host's settings for the file. It always returns true when it
        /// completes.
        /// </summary>
        private static bool PrecompileFile(Dictionary<BimlFile, TemplateSettings> templateSettingsLookup, Type rootItemType, IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports, List<BimlFile> bimlFilesList, int totalItemsCount, List<CodeCompileUnit> ccus, ref List<string> netReferencedDotNetCodeFileNames, ref TemplateSettings templateSettings, BspcapRoot bspcapRoot, BimlFile bimlFile)
        {
            bool bimlScriptFilesPresent = true;

            BimlFileManager.RegisterBimlFileEvent(BimlFileEventType.StartBimlScriptExpansion, bimlFile, null, totalItemsCount, false, "items");
            var templateGenerator = new LoweringTemplateHost(false, false, rootItemType, rootItemType, bimlFile.TemplateExpansionValidationReporter, bimlFile.ParentBundleFile, null, bimlFilesList, true);
            AddStandardAssembliesAndImports(templateGenerator, standardAssemblyReferences, standardImports, rootItemType, null);
            var codeCompileUnit = templateGenerator.ProcessCodeCompileUnit(bimlFile.Text, bimlFile.FilePath);
            foreach (var netReferencedDotNetCodeFileName in templateGenerator.GetNetReferencedDotNetCodeFileNames())
            {
                // Paths are compared in full form, resolved against the current directory, so the
                // same file reached through different relative paths is listed once.
                var fullPath = Path.GetFullPath(netReferencedDotNetCodeFileName);
                if (!netReferencedDotNetCodeFileNames.Contains(fullPath))
                {
                    netReferencedDotNetCodeFileNames.Add(fullPath);
                }
            }

            ccus.Add(codeCompileUnit);

            if (templateSettings == null)
            {
                templateSettings = templateGenerator.TemplateSettings;
            }
            else
            {
                // Merge
                foreach (var assembly in templateGenerator.TemplateSettings.Assemblies)
                {
                    templateSettings.Assemblies.Add(assembly);
                }
            }

            // Overwrites any earlier entry for the file; the settings' Name later becomes the
            // class name recorded in the package.
            templateSettingsLookup[bimlFile] = templateGenerator.TemplateSettings;

            return bimlScriptFilesPresent;
        }

        /// <summary>
        /// Rebuilds dynamic objects from items in files that have no template and are not in a
        /// bundle.
        /// </summary>
        public static void GenerateDynamicObjects(Type rootItemType, IRootItem rootItem)
        {
            GenerateDynamicObjectsForFilter(rootItemType, rootItem, (BimlFile i) => !i.HasTemplate && !i.IsInBundle);
        }

        /// <summary>
        /// Rebuilds dynamic objects from items in files of one tier, excluding bundled files;
        /// ApplyAllTemplates calls it after each tier runs.
        /// </summary>
        public static void GenerateDynamicObjectsForTier(Type rootItemType, IRootItem rootItem, int tier)
        {
            GenerateDynamicObjectsForFilter(rootItemType, rootItem, (BimlFile i) => (i.Tier == tier) && !i.IsInBundle);
        }

        /// <summary>
        /// Does nothing unless the license enables metadata models. Each matching item that
        /// provides dynamic objects is registered with the root type's manager, then all dynamic
        /// objects are rebuilt once. An exception is reported against the last item registered, so
        /// a failure in the rebuild itself is attributed to that item.
        /// </summary>
        private static void GenerateDynamicObjectsForFilter(Type rootItemType, IRootItem rootItem, Predicate<BimlFile> filter)
        {
            if (LicensedFeatureManager.GetInstance().EnableMetadataModels)
            {

                IFrameworkItem lastProcessedItem = null;
                try
                {
                    if (rootItem != null && rootItem.Items != null)
                    {
                        var dynamicObjectManager = DynamicObjectManager.GetInstance(rootItemType.Assembly);
                        foreach (var frameworkItem in rootItem.Items.Where(i => filter(i.BimlFile)).OfType<IDynamicObjectProvider>()) // Non BN items can be included through EmitTypes
                        {
                            dynamicObjectManager.RegisterChange(frameworkItem);
                            lastProcessedItem = frameworkItem as IFrameworkItem;
                        }
                        dynamicObjectManager.RebuildDynamicObjects();
                    }
                }
                catch (Exception e)
                {
                    if (lastProcessedItem != null)
                    {
                        var bimlFile = lastProcessedItem.BimlFile;
                        var message = String.Format(CultureInfo.InvariantCulture, "An exception occurred while creating dynamic objects for '{0}': {1}\r\n{2}", lastProcessedItem.ItemLabel, e.Message, ScriptBuilder.GetTemplateAdjustedStackTrace(e));

                        bimlFile.TemplateExpansionValidationReporter.Report(lastProcessedItem, Severity.Error, message, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps two-way links between files in the incremental parser contexts:
        /// ReferencedBimlFiles holds the paths a file uses and ReferencingBimlFiles the paths that
        /// use it. Old links are removed from both sides, then each referenced name is resolved
        /// again and linked. A file without a context is left untouched.
        /// </summary>
        public static void UpdateIncrementalParserContext(IEnumerable<BimlFile> bimlFiles, BimlFile bimlFile, IEnumerable<string> referencedFileNames, Dictionary<BimlFile, BimlFileIncrementalParserContext> bimlFileIncrementalParserContexts)
        {
            if (bimlFileIncrementalParserContexts.ContainsKey(bimlFile))
            {
                foreach (var oldReferencedBimlFilePath in bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles)
                {
                    // Files are matched by exact FilePath string equality.
                    var oldReferencedBimlFile = bimlFiles.FirstOrDefault(file => file.FilePath == oldReferencedBimlFilePath);

                    if (oldReferencedBimlFile != null)
                    {
                        bimlFileIncrementalParserContexts[oldReferencedBimlFile].ReferencingBimlFiles.Remove(bimlFile.FilePath);
                    }
                }

                // Cleared only after the reverse links were removed, since that loop reads this
                // list.
                bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles.Clear();

                if (referencedFileNames != null)
                {
                    foreach (var fileName in referencedFileNames)
                    {
                        // Names resolve relative to the file's directory and bundle; resolution
                        // problems go to the file's template reporter and yield null, which is
                        // skipped.
                        var fullReferencedFileName = PathResolver.GetAmbiguousFilePath("Background Biml compiler", Path.GetDirectoryName(bimlFile.FilePath), Assembly.GetExecutingAssembly(), bimlFile.ParentBundleFile, fileName, bimlFile.TemplateExpansionValidationReporter);

                        if (fullReferencedFileName != null)
                        {
                            // The path is recorded even when no loaded file matches it; only the
                            // reverse link needs a loaded file.
                            string fullResolvedFileName = Path.GetFullPath(PathResolver.GetBundleResolvedPath(bimlFile.ParentBundleFile, fullReferencedFileName));
                            var newReferencedBimlFile = bimlFiles.FirstOrDefault(file => file.FilePath == fullResolvedFileName);
                            bimlFileIncrementalParserContexts[bimlFile].ReferencedBimlFiles.Add(fullResolvedFileName);

                            if (newReferencedBimlFile != null)
                            {
                                bimlFileIncrementalParserContexts[newReferencedBimlFile].ReferencingBimlFiles.Add(bimlFile.FilePath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges expanded template output into the model according to the merge mode. Root modes
        /// act on rootItem and local modes on frameworkItem; ApplyAllTemplates passes the root item
        /// for both. Empty or whitespace-only output does nothing, whatever the mode.
        /// </summary>
        public static void ApplyTemplate(BimlFile bimlFile, string expandedTemplateText, 
            MergeMode mergeMode, bool addToHeadOfCollections, bool automaticallyCreatePaths, 
            IRootItem rootItem, IFrameworkItem frameworkItem, string defaultXmlNamespace, 
            Type rootItemType, bool forceDisableIncrementalChangeTracking, 
            UnboundReferences targetUnboundReferences, XmlSchemaSet schemaSet, 
            BimlFileManager bimlFileManager, bool isInteractive)
        {
            // Merge the expanded contents into the actual object graph
            if (!expandedTemplateText.IsNullOrWhiteSpace())
            {
                switch (mergeMode)
                {
                    // Parses a separate root and merges it into the existing root.
                    case MergeMode.RootLocalMerge:
                    {
                        ApplyRootMerge(bimlFile, rootItem, expandedTemplateText,
                            defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, 
                            targetUnboundReferences, schemaSet); 
                        break;
                    }
                    // Parses the output directly into the existing root.
                    case MergeMode.RootAdd:
                    {
                        ApplyRootAdd(bimlFile, rootItem, expandedTemplateText,
                            defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, 
                            targetUnboundReferences, schemaSet, bimlFileManager, isInteractive);
                        break;
                    }
                    // Merges into the target item while keeping its type.
                    case MergeMode.LocalMerge:
                    {
                        ApplyLocalMerge(
                            frameworkItem, 
                            expandedTemplateText, 
                            defaultXmlNamespace, 
                            rootItemType, 
                            forceDisableIncrementalChangeTracking, 
                            false, 
                            addToHeadOfCollections, 
                            automaticallyCreatePaths, 
                            targetUnboundReferences,
                            bimlFileManager);
                        break;
                    }
                    // Merges into the target item, first changing its type when the markup calls
                    // for one.
                    case MergeMode.LocalMergeAndTypeReplace:
                    {
                        ApplyLocalMerge(
                            frameworkItem, 
                            expandedTemplateText, 
                            defaultXmlNamespace, 
                            rootItemType, 
                            forceDisableIncrementalChangeTracking, 
                            true, 
                            addToHeadOfCollections, 
                            automaticallyCreatePaths, 
                            targetUnboundReferences,
                            bimlFileManager);
                        break;
                    }
                    // Parses the output into new items that take the target item's place.
                    case MergeMode.LocalReplace:
                    {
                        ApplyLocalReplace(
                            frameworkItem, 
                            expandedTemplateText, 
                            defaultXmlNamespace, 
                            rootItemType, 
                            forceDisableIncrementalChangeTracking, 
                            targetUnboundReferences);
                        break;
                    }
                    default:
                    {
                        // Reached only with non-empty output, since empty output returns before
                        // the switch.
                        throw new InvalidOperationException(String.Format(CultureInfo.InvariantCulture, "Unsupported Merge Mode: {0}", mergeMode));
                    }
                }
            }
        }

        /// <summary>
        /// Parses expanded output straight into the existing root, with read-only items temporarily
        /// writable, then merges the new bindings. A null file outside interactive use is replaced
        /// by an in-memory placeholder file.
        /// </summary>
        private static void ApplyRootAdd(BimlFile bimlFile, IRootItem oldRootItem, 
            string expandedTemplateText, 
            string defaultXmlNamespace, Type rootItemType, 
            bool forceDisableIncrementalChangeTracking, UnboundReferences targetUnboundReferences, 
            XmlSchemaSet schemaSet, BimlFileManager bimlFileManager, bool isInteractive)
        {
            var newUnboundReferences = new UnboundReferences();

            if (bimlFile == null && !isInteractive)
            {
                bimlFile = new BimlFile(XmlIRDocumentType.Source, "Unknown", false, false, true, true) { IsInMemoryOnly = true };
            }

            var overrideTemp = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            // No type change and no head-of-collection insertion; the schema set applies because a
            // file is always present here outside interactive use.
            ParseIntoItem(oldRootItem, bimlFile, expandedTemplateText, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking, false, false, schemaSet, bimlFileManager);
            // The new bindings are merged into the root's symbol table and the caller's set.
            BimlFileManager.MergeBindings(null, oldRootItem.SymbolTable, newUnboundReferences, targetUnboundReferences, true);

            // Restores the earlier read-only override value rather than assuming it was off.
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = overrideTemp;
        }

        /// <summary>
        /// Parses the output into a separate new root, with read-only items writable only during
        /// that parse, then merges it into the existing root and merges the bindings. The file must
        /// be non-null, since its template reporter receives the parse errors.
        /// </summary>
        private static void ApplyRootMerge(BimlFile bimlFile, IRootItem oldRootItem, 
            string expandedTemplateText, 
            string defaultXmlNamespace, Type rootItemType, 
            bool forceDisableIncrementalChangeTracking, UnboundReferences targetUnboundReferences, 
            XmlSchemaSet schemaSet)
        {
            var newUnboundReferences = new UnboundReferences();

            var origVal = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            var newRootItem = ParseRoot(bimlFile, expandedTemplateText, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking, schemaSet, bimlFile.TemplateExpansionValidationReporter);

            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = origVal;

            // The root is told it is merged into, so items of the same name from other files take
            // the merge rather than being added beside them.
            oldRootItem.TransformerNotifyLocalMerging(false, false);
            // Merges the new root's items into the old root; bindings raised by the merge go to
            // the new binding set merged below.
            oldRootItem.MergeFrom(newRootItem, newUnboundReferences, true);
            oldRootItem.TransformerNotifyLocalMerged(null, false, false);
            BimlFileManager.MergeBindings(null, oldRootItem.SymbolTable, newUnboundReferences, targetUnboundReferences, true);
        }

        /// <summary>
        /// Merges output into an existing item between the item's merging and merged notifications,
        /// then merges the new bindings into its symbol table. No schema is used, and changeTypes
        /// selects the type-replace behaviour.
        /// </summary>
        private static void ApplyLocalMerge(IFrameworkItem targetItem,
            string templateContent,
            string defaultXmlNamespace, Type rootItemType, bool forceDisableIncrementalChangeTracking,
            bool changeTypes,  bool addToHeadOfCollectionByDefault, bool automaticallyCreatePaths, 
            UnboundReferences targetUnboundReferences, BimlFileManager bimlFileManager)
        {
            targetItem.TransformerNotifyLocalMerging(addToHeadOfCollectionByDefault, automaticallyCreatePaths);

            var newUnboundReferences = new UnboundReferences();

            ParseIntoItem(targetItem, targetItem.BimlFile, templateContent, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking, changeTypes, addToHeadOfCollectionByDefault, null, bimlFileManager);

            BimlFileManager.MergeBindings(null, targetItem.SymbolTableProvider.SymbolTable, newUnboundReferences, targetUnboundReferences, true);
            targetItem.TransformerNotifyLocalMerged(null, addToHeadOfCollectionByDefault, automaticallyCreatePaths);
        }

        /// <summary>
        /// Parses the output into replacement items typed by the target's property, then swaps them
        /// in for the target and merges the new bindings into the caller's set.
        /// </summary>
        private static void ApplyLocalReplace(IFrameworkItem targetItem,
            string templateContent,
            string defaultXmlNamespace, Type rootItemType, bool forceDisableIncrementalChangeTracking,
            UnboundReferences targetUnboundReferences)
        {
            var newUnboundReferences = new UnboundReferences();

            Collection<IFrameworkItem> newItems = ParseItem(targetItem, templateContent, defaultXmlNamespace, rootItemType, newUnboundReferences, forceDisableIncrementalChangeTracking);
            ReplaceItem(newItems, targetItem, true, newUnboundReferences, targetUnboundReferences);
        }
        #endregion

        /// <summary>
        /// A cache entry whose results can be replaced in place; LastUpdated is the UTC time the
        /// current results were stored, which CallBimlScriptWithContent compares with the dynamic
        /// object code change time.
        /// </summary>
        public class CachedTemplatingResults
        {
            public TemplatingResults TemplatingResults { get; private set; }
            public DateTime LastUpdated { get; private set; }

            public CachedTemplatingResults(TemplatingResults templatingResults)
            {
                this.TemplatingResults = templatingResults;
                this.LastUpdated = DateTime.UtcNow;
            }

            /// <summary>
            /// Replaces the results and restamps the time, so an entry that was recompiled counts
            /// as fresh.
            /// </summary>
            public void Update(TemplatingResults templatingResults)
            {
                this.TemplatingResults = templatingResults;
                this.LastUpdated = DateTime.UtcNow;
            }
        }
    }
}
