using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Bundles;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating;

namespace Ixvatro.Flow.FlowFramework.Lowering
{
    /// <summary>
    /// Base text transformation class for generated classes.
    /// </summary>
    public abstract class FlowTextTransformation : TextTransformation
    {
        /// <summary>
        /// Gets the runnable context of the template host.
        /// </summary>
        public RunnableContext RunnableContext => ((LoweringTemplateHost) Host).RunnableContext;

        /// <summary>
        /// This is the host's reporter, handed to every nested script call below. Like every member
        /// here, it casts Host to LoweringTemplateHost, so any other host type makes it throw
        /// InvalidCastException.
        /// </summary>
        public Ixvatro.Flow.FlowFramework.Validation.ValidationReporter ValidationReporter => ((LoweringTemplateHost) Host).ValidationReporter;

        /// <summary>
        /// Property to get the root item set for this text transformation.
        /// </summary>
        /// <remarks>
        /// The root item is the top-level item in the template host heierarchy.
        /// Root item can be set using module setup event in the template
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public object RootItem => ((LoweringTemplateHost) Host).RootItem;

        /// <summary>
        /// Property to get the target item set for this text transformation.
        /// </summary>
        /// <remarks>
        /// The target item is the item passed in to the template during a lowering request call.
        /// Target item can be set using module setup event in the template.
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public object TargetItem => ((LoweringTemplateHost) Host).TargetItem;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string RootItemPropertyName => ((LoweringTemplateHost) Host).RootItemPropertyName;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string TargetItemPropertyName => ((LoweringTemplateHost) Host).TargetItemPropertyName;

        /// <summary>
        /// Property to get the compiler settings set for this exection context.
        /// </summary>
        public IDictionary<string, object> CompilerSettings => ((LoweringTemplateHost) Host).CompilerSettings;

        /// <summary>
        /// Property that gets whether the compiler has been instructed to execute in background mode.  Background mode
        /// compilations behave more like interactive compilations: the compiler uses less memory, is more interruptible,
        /// and won't report compile failures if the compile doesn't succeed by ommissions (only files that fail to compile
        /// are reported).
        /// </summary>
        public bool IsBackgroundCompilation => ((LoweringTemplateHost) Host).IsBackgroundCompilation;

        /// <summary>
        /// Returns the file name resoved as per the context the template is called.
        /// It searches the BimlScriptContainingFolder first and then the SolutionDirectory.
        /// </summary>
        /// <param name="relativePath">Relative path of the file to be resolved</param>
        /// <returns>Fully qualified path of the file</returns>
        /// <exception cref="FileNotFoundException">If the file is not resolved</exception>
        public string ResolveRelativePath(string relativePath) => ResolveRelativePath(relativePath, null);

        /// <summary>
        /// Returns the file name resoved as per the context the template is called.
        /// It searches the BimlScriptContainingFolder first and then the SolutionDirectory.
        /// Searches the files in the bundle if the template is part of the bundle.
        /// </summary>
        /// <param name="relativePath">Relative path of the file to be resolved</param>
        /// <param name="validationReporter">Instance of validation reporter</param>
        /// <returns>Fully qualified path of the file</returns>
        /// <exception cref="FileNotFoundException">If the file is not resolved</exception>
        public string ResolveRelativePath(string relativePath, Ixvatro.Flow.FlowFramework.Validation.ValidationReporter validationReporter)
        {
            // The search starts from the directory of the template file that is running now.
            // Assembly.GetExecutingAssembly returns the assembly that holds this base class, not
            // the one compiled from the derived script. The single-argument overload passes a null
            // validationReporter through.
            return PathResolver.GetAmbiguousFilePath(null, Path.GetDirectoryName(this.CurrentFilePath), Assembly.GetExecutingAssembly(), null, relativePath, validationReporter);
        }

        /// <summary>
        /// Path to the current text transformation being executed.
        /// </summary>
        public string CurrentFilePath => Host.TemplateFile;

        /// <summary>
        /// Calls the specified BimlScript transformation, with no output from the BimlScript.
        /// </summary>
        /// <param name="bimlScriptFilePath">Path to the base BimlScript transformation.</param>
        /// <param name="properties">A comma-separated list of names and values to pass to the called BimlScript.</param>
        /// <returns>The text of the lowering, or a blank string if there are no lowering results.</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        /// <remarks>
        /// PropertyList is an array of name/value pairs to be passed as child scope values to the specified template.
        /// For example, if the template being called needs a string called "fileName", you might call with the following:
        ///
        /// <code>CallBimlScript("Foo.bimlscript", new {fileName = "TestFile.txt"});</code>
        ///
        /// Anonymous types
        /// are used to help show that these don't need to be explicitly declared in the class, and also to provide a loose type check.
        /// That means the following would fail to compile:
        ///
        /// <code>CallBimlScript("Foo.bimlscript", new {FileName=someIntegerValue});</code>
        ///
        /// </remarks>
        public string CallBimlScript(string bimlScriptFilePath, params object[] properties)
            => CallBimlScriptWithOutput(bimlScriptFilePath, out _, properties);

        /// <summary>
        ///  Calls the specified BimlScript with output.
        /// </summary>
        /// <param name="bimlScriptFilePath">Path to the base BimlScript transformation.</param>
        /// <param name="customOutput">Any output that transformation may store in the custom output variable.</param>
        /// <param name="properties">A comma-separated list of names and values to pass to the called BimlScript.</param>
        /// <returns>The text of the lowering, or a blank string if there are no lowering results.</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        /// <remarks>
        /// PropertyList is an array of name/value pairs to be passed as child scope values to the specified template.
        /// For example, if the template being called needs a string called "fileName", you might call with the following:
        ///
        /// <code>CallBimlScript("Foo.bimlscript", new {fileName = "TestFile.txt"});</code>
        ///
        /// Anonymous types
        /// are used to help show that these don't need to be explicitly declared in the class, and also to provide a loose type check.
        /// That means the following would fail to compile:
        ///
        /// <code>CallBimlScript("Foo.bimlscript", new {FileName=someIntegerValue});</code>
        ///
        /// </remarks>
        public string CallBimlScriptWithOutput(string bimlScriptFilePath, out object customOutput, params object[] properties)
        {
            LoweringTemplateHost host    = (LoweringTemplateHost) Host;
            // Despite its name, rootItem holds the assembly compiled for the current template. It
            // is null when the host has no templating results or no compiled template yet.
            Assembly             rootItem =
                host.TemplatingResults?.CompiledTemplate == null
                    ? null
                    : host.TemplatingResults.CompiledTemplate.Assembly;

            return Transformer.CallBimlScript(this.IsBackgroundCompilation, ValidationReporter, host.TemplateDirectory, bimlScriptFilePath,
                RootItem, TargetItem, host.BimlFiles, host.BspcapRoot,
                Host.StandardAssemblyReferences, Host.StandardImports, rootItem, host.ReferencedDotNetCodeFileNames, out customOutput, properties);
        }

        /// <summary>
        /// Calls the specified BimlScript found within the Bundle as a template (along with its BimlScript extensions), with no output from the BimlScript.
        /// </summary>
        /// <param name="bundleName">Name of bundle containing the transformation that has the extension</param>
        /// <param name="bimlScriptFilePath">Path to the transformation that has extension defined.</param>
        /// <param name="properties">A comma-separated list of names and values to pass to the called BimlScript.</param>
        /// <returns>The text of the lowering, or a blank string if there are no lowering results.</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        /// <remarks>
        /// PropertyList is an array of name/value pairs to be passed as child scope values to the specified template.
        /// For example, if the template being called needs a string called "fileName", you might call with the following:
        ///
        /// <code>CallBimlScriptFromBundle("BundleName", "Foo.bimlscript", new {fileName = "TestFile.txt"});</code>
        ///
        /// Anonymous types
        /// are used to help show that these don't need to be explicitly declared in the class, and also to provide a loose type check.
        /// That means the following would fail to compile:
        ///
        /// <code>CallBimlScriptFromBundle("BundleName", "Foo.bimlscript", new {FileName=someIntegerValue});</code>
        ///
        /// </remarks>
        public string CallBimlScriptFromBundle(string bundleName, string bimlScriptFilePath, params object[] properties) =>
            CallBimlScriptFromBundleWithOutput(bundleName, bimlScriptFilePath, out _, properties);

        /// <summary>
        ///  Calls the specified BimlScript found within the Bundle as a template (along with its BimlScript extensions) with output.
        /// </summary>
        /// <param name="bundleName">Name of bundle containing the transformation that has the extension</param>
        /// <param name="bimlScriptFilePath">Path to the transformation that has an extension defined, relative to the bundle file path.</param>
        /// <param name="customOutput">Any output that transformation may store in the custom output variable.</param>
        /// <param name="properties">A comma-separated list of names and values to pass to the called BimlScript.</param>
        /// <returns>The text of the lowering, or a blank string if there are no lowering results.</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        /// <remarks>
        /// PropertyList is an array of name/value pairs to be passed as child scope values to the specified template.
        /// For example, if the template being called needs a string called "fileName", you might call with the following:
        ///
        /// <code>CallBimlScriptFromBundle("BundleName", "Foo.bimlscript", new {fileName = "TestFile.txt"});</code>
        ///
        /// Anonymous types
        /// are used to help show that these don't need to be explicitly declared in the class, and also to provide a loose type check.
        /// That means the following would fail to compile:
        ///
        /// <code>CallBimlScriptFromBundle("BundleName", "Foo.bimlscript", new {FileName=someIntegerValue});</code>
        ///
        /// </remarks>
        public string CallBimlScriptFromBundleWithOutput(string bundleName, string bimlScriptFilePath, out object customOutput, params object[] properties)
        {
            var host = (LoweringTemplateHost)Host;

            // Without a file list no bundle file can be found, and control falls through to the
            // not-found result.
            if (host.BimlFiles != null)
            {
                //Path is relative the the bundle, but assumes the bundle name as the root.
                string bundleQualifiedPath = Path.Combine(bundleName, bimlScriptFilePath);
                // The bundle name must match exactly and case-sensitively, while the path is
                // matched case-insensitively as a suffix of the file's full path. For bundle
                // "Core" and path "Tables\Load.bimlscript" the suffix is
                // "Core\Tables\Load.bimlscript", so a file at
                // "C:\Work\Core\Tables\Load.bimlscript" matches. When several files match, the
                // first in BimlFiles order wins.
                var bundleExtension = host.BimlFiles.FirstOrDefault(i => i.ParentBundleFile != null &&
                                                                         i.ParentBundleFile.Name == bundleName && i.FilePath != null
                                                                         && i.FilePath.EndsWith(bundleQualifiedPath, StringComparison.OrdinalIgnoreCase));

                if (bundleExtension != null)
                {
                    // This is null when no compiled template exists yet, as in
                    // CallBimlScriptWithOutput.
                    Assembly rootItem =
                        host.TemplatingResults?.CompiledTemplate == null
                            ? null
                            : host.TemplatingResults.CompiledTemplate.Assembly;

                    // Unlike the extension calls, this passes the found file's own bundle and path
                    // rather than the caller's directory. The final flag is true only when the
                    // calling template is not itself inside a bundle.
                    return Transformer.CallBimlScriptWithContent(IsBackgroundCompilation,
                                                                  ValidationReporter,
                                                                  bundleExtension.ParentBundleFile, bundleExtension.FilePath,
                                                                  bundleExtension.Text, RootItem, TargetItem,
                                                                  host.BimlFiles,
                                                                  Host.StandardAssemblyReferences,
                                                                  Host.StandardImports, rootItem, host.BspcapRoot, host.ReferencedDotNetCodeFileNames, host.ParentBundleFile == null,
                                                                  out customOutput, properties);
                }
            }

            // When nothing matches, the result is null rather than an empty string, and
            // customOutput is an empty ExpandoObject, never null.
            customOutput = new ExpandoObject();
            return null;
        }

        /// <summary>
        /// Evaluates the specified BimlScript content contained within a Bundle as a template (along with its BimlScript extensions).
        /// </summary>
        /// <param name="content">BimlScript Content</param>
        /// <param name="properties">Set of properties used in script</param>
        /// <returns>Output of script</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        public string CallBimlScriptContent(string content, params object[] properties) => CallBimlScriptContentWithOutput(content, out _, properties);

        /// <summary>
        /// Evaluates the specified BimlScript content contained within a Bundle as a template (along with its BimlScript extensions) with output.
        /// </summary>
        /// <param name="content">BimlScript Content</param>
        /// <param name="customOutput">Any output that transformation may store in the custom output variable</param>
        /// <param name="properties">Set of properties used in script</param>
        /// <returns>Output of script</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        public string CallBimlScriptContentWithOutput(string content, out object customOutput, params object[] properties)
        {
            var host = (LoweringTemplateHost) Host;

            // This is null when no compiled template exists yet, as in CallBimlScriptWithOutput.
            Assembly rootItem =
                host.TemplatingResults?.CompiledTemplate == null
                    ? null
                    : host.TemplatingResults.CompiledTemplate.Assembly;

            // Unlike the bundle-file overload, this passes the host itself and its template
            // directory, and no BimlFiles list. The flag is always false.
            return Transformer.CallBimlScriptWithContent(IsBackgroundCompilation,
                                                          ValidationReporter, host.ParentBundleFile, host,
                                                          host.TemplateDirectory, content, RootItem, TargetItem, rootItem, host.BspcapRoot,false,
                                                          out customOutput, properties);
        }

        /// <summary>
        /// Calls the specified BimlScript resource, with no output from the BimlScript.
        /// </summary>
        /// <param name="assemblyPath">Assembly path prepended to point to the resource located in the assembly.</param>
        /// <param name="resourceName">Name of the Bimlscript resource</param>
        /// <param name="properties">A comma-separated list of names and values to pass to the called BimlScript.</param>
        /// <returns>The text of the lowering, or a blank string if there are no lowering results.</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        /// <exception cref="ExecutionException">Cannot locate the resource</exception>
        /// <remarks>
        /// PropertyList is an array of name/value pairs to be passed as child scope values to the specified template.
        /// For example, if the template being called needs a string called "fileName", you might call with the following:
        ///
        /// <code>CallBimlScriptFromResource("Assembly/Path", "Ixvatro.Nozzle.BIDS.Default.BimlScripts.Nozzle.Package.bimlscript", new {fileName = "TestFile.txt"});</code>
        ///
        /// Anonymous types
        /// are used to help show that these don't need to be explicitly declared in the class, and also to provide a loose type check.
        /// That means the following would fail to compile:
        ///
        /// <code>CallBimlScript("Foo.bimlscript", new {FileName=someIntegerValue});</code>
        ///
        /// </remarks>
        public string CallBimlScriptFromResource(string assemblyPath, string resourceName, params object[] properties)
        {
            return CallBimlScriptFromResourceWithOutput(assemblyPath, resourceName, out _, properties);
        }

        /// <summary>
        /// Calls the specified BimlScript resource.
        /// </summary>
        /// <param name="assemblyPath">Assembly path prepended to point to the resource located in the assembly.</param>
        /// <param name="resourceName">Name of the Bimlscript resource</param>
        /// <param name="customOutput">Any output that transformation may store in the custom output variable.</param>
        /// <param name="properties">A comma-separated list of names and values to pass to the called BimlScript.</param>
        /// <returns>The text of the lowering, or a blank string if there are no lowering results.</returns>
        /// <exception cref="BimlScriptException">The template that is called must inherit from the Transformation class, but it doesn't.</exception>
        /// <exception cref="ScriptLanguageCompilationException">The BimlScript/.cs file doesn't compile.</exception>
        /// <exception cref="ExecutionException">Cannot locate the resource</exception>
        /// <remarks>
        /// PropertyList is an array of name/value pairs to be passed as child scope values to the specified template.
        /// For example, if the template being called needs a string called "fileName", you might call with the following:
        ///
        /// <code>CallBimlScriptFromResource("Assembly/Path", "Ixvatro.Nozzle.BIDS.Default.BimlScripts.Nozzle.Package.bimlscript", new {fileName = "TestFile.txt"});</code>
        ///
        /// </remarks>
        public string CallBimlScriptFromResourceWithOutput(string assemblyPath, string resourceName, out object customOutput, params object[] properties)
        {
            LoweringTemplateHost host    = (LoweringTemplateHost) Host;
            // This is null when no compiled template exists yet, as in CallBimlScriptWithOutput.
            Assembly             rootItem =
                host.TemplatingResults?.CompiledTemplate == null
                    ? null
                    : host.TemplatingResults.CompiledTemplate.Assembly;

            return Transformer.CallBimlScriptFromResource(this.IsBackgroundCompilation, ValidationReporter, host.TemplateDirectory, assemblyPath, resourceName,
                RootItem, TargetItem, host.BimlFiles,
                Host.StandardAssemblyReferences, Host.StandardImports, rootItem, host.ReferencedDotNetCodeFileNames, out customOutput, properties);
        }


        /// <summary>
        /// Determines whether a BimlScript extension with the given extension point and target exists on the current Bundle.
        /// </summary>
        /// <param name="extensionPoint">The name of the extension point to find extension points for.</param>
        /// <param name="target">
        /// The target of the extension point. This works with the "*" wild card, and comma-separated targets.
        /// </param>
        /// <returns>Returns true if match is found, false otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool HasExtension(string extensionPoint, string target)
        {
            var host = (LoweringTemplateHost) Host;

            // This returns false whenever the current template is not inside a bundle, even if
            // matching extensions exist elsewhere. Use HasExtensionForBundle to search a named
            // bundle. The predicate must stay identical to the one in CallExtensionWithOutput, or
            // HasExtension could report an extension that CallExtension then fails to find. The
            // extension point is compared case-insensitively and the bundle name with case. How
            // the target matches is left to the Contains of the target list.
            return
                ((host.ParentBundleFile != null) &&
                 host.BimlFiles != null && host.BimlFiles.Any
                     (i => i.IsBundleExtension &&
                           i.ExtendedBundleName == host.ParentBundleFile.Name &&
                           i.ExtendedBundleExtensionPoint.Equals(extensionPoint, StringComparison.OrdinalIgnoreCase) &&
                           i.ExtendedBundleExtensionTargetList != null &&
                           i.ExtendedBundleExtensionTargetList.Contains(target)));
        }
        
        /// <summary>
        /// Find and calls one BimlScript with the given extension point and target.
        /// </summary>
        /// <param name="extensionPoint">The name of the extension point to find extension points for.</param>
        /// <param name="target">
        /// The target of the extension point. This works with the "*" wild card, and comma-separated targets.
        /// </param>
        /// <param name="properties">The properties.</param>
        /// <returns>The output of the extension point.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string CallExtension(string extensionPoint, string target, params object[] properties)
        {
            // customOutput is discarded. The result is null, not an empty string, when no
            // extension matches.
            return CallExtensionWithOutput(extensionPoint, target, out _, properties);
        }
        /// <summary>
        /// Find and calls one BimlScript with the given extension point, and target.
        /// </summary>
        /// <param name="extensionPoint">The name of the extension point to find extension points for</param>
        /// <param name="target">The target of the extension point.This works with the "*" wild card, and comma-separated targets.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="customOutput">The custom output</param>
        /// <returns>The output of the extension point.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string CallExtensionWithOutput(string extensionPoint, string target, out object customOutput, params object[] properties)
        {
            var host = (LoweringTemplateHost) Host;

            // Only extensions of the calling template's own bundle are considered. If several
            // match, the first in BimlFiles order runs and the others are ignored.
            if ((host.ParentBundleFile != null) && (host.BimlFiles != null))
            {
                //As single target, return the first file found
                BimlFile bundleExtension = host.BimlFiles.FirstOrDefault(i => i.IsBundleExtension &&
                    i.ExtendedBundleName == host.ParentBundleFile.Name &&
                    i.ExtendedBundleExtensionPoint.Equals(extensionPoint, StringComparison.OrdinalIgnoreCase) &&
                    i.ExtendedBundleExtensionTargetList != null &&
                    i.ExtendedBundleExtensionTargetList.Contains(target));

                if (bundleExtension != null)
                {
                    Assembly rootItem =
                        host.TemplatingResults?.CompiledTemplate == null
                            ? null
                            : host.TemplatingResults.CompiledTemplate.Assembly;

                    // The extension's text runs with the calling template's bundle and directory,
                    // not with the extension file's own path, and the flag is false.
                    return Transformer.CallBimlScriptWithContent(IsBackgroundCompilation,
                        ValidationReporter,
                        host.ParentBundleFile, host.TemplateDirectory, bundleExtension.Text, RootItem, TargetItem, host.BimlFiles,
                        Host.StandardAssemblyReferences,
                        Host.StandardImports, rootItem, host.BspcapRoot, host.ReferencedDotNetCodeFileNames, false, out customOutput, properties);
                }
            }

            // This follows the same not-found rule as CallBimlScriptFromBundleWithOutput: a null
            // result and an empty ExpandoObject.
            customOutput = new ExpandoObject();
            return null;
        }

        /// <summary>
        /// Finds and calls one BimlScript with the given extension point and target defined on the indicated Bundle.
        /// </summary>
        /// <param name="bundleName">Name of Bundle to search for extensions</param>
        /// <param name="extensionPoint">The extension point.</param>
        /// <param name="target">The target of the extension point. This works with the
        /// "*" wild card, and comma-separated targets.</param>
        /// <param name="properties">The properties.</param>
        /// <returns>The output of the extension point.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string CallExtensionForBundle(string bundleName, string extensionPoint, string target, params object[] properties)
        {
            // customOutput is discarded. The result is null when no extension on that bundle
            // matches.
            return CallExtensionForBundleWithOutput(bundleName, extensionPoint, target, out _, properties);
        }

        /// <summary>
        /// Finds and calls one BimlScript with the given extension point and target defined on the indicated Bundle.
        /// </summary>
        /// <param name="bundleName">Name of Bundle to search for extensions</param>
        /// <param name="extensionPoint">The extension point.</param>
        /// <param name="target">The target of the extension point. This works with the
        /// "*" wild card, and comma-separated targets.</param>
        /// <param name="customOutput">The custom output.</param>
        /// <param name="properties">The properties.</param>
        /// <returns>The output of the extension point.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string CallExtensionForBundleWithOutput(string bundleName, string extensionPoint, string target, out object customOutput, params object[] properties)
        {
            var host = (LoweringTemplateHost) Host;

            // Unlike CallExtensionWithOutput, the caller does not have to be inside a bundle.
            // host.ParentBundleFile may be null and is passed on unchanged. The first match in
            // BimlFiles order wins.
            if (host.BimlFiles != null)
            {
                //As single target, return the first file found.
                BimlFile bundleExtension = host.BimlFiles.FirstOrDefault(i => i.IsBundleExtension &&
                                                                              i.ExtendedBundleName == bundleName &&
                                                                              i.ExtendedBundleExtensionPoint.Equals(extensionPoint, StringComparison.OrdinalIgnoreCase) &&
                                                                              i.ExtendedBundleExtensionTargetList != null &&
                                                                              i.ExtendedBundleExtensionTargetList.Contains(target));

                if (bundleExtension != null)
                {
                    Assembly rootItem =
                        host.TemplatingResults?.CompiledTemplate == null
                            ? null
                            : host.TemplatingResults.CompiledTemplate.Assembly;

                    return Transformer.CallBimlScriptWithContent(IsBackgroundCompilation,
                        ValidationReporter,
                        host.ParentBundleFile, host.TemplateDirectory, bundleExtension.Text, RootItem, TargetItem, host.BimlFiles,
                        Host.StandardAssemblyReferences,
                        Host.StandardImports, rootItem, host.BspcapRoot, host.ReferencedDotNetCodeFileNames, false, out customOutput, properties);
                }
            }

            // This follows the same not-found rule: a null result and an empty ExpandoObject.
            customOutput = new ExpandoObject();
            return null;
        }

        /// <summary>
        /// Determines if a BimlScript extension and target exists on the indicated Bundle.
        /// </summary>
        /// <param name="bundleName">Name of Bundle to search for extensions</param>
        /// <param name="extensionPoint">The extension point.</param>
        /// <param name="target">The target of the extension point. This works with the
        /// "*" wild card, and comma-separated targets.</param>
        /// <returns>Returns true if match is found, false otherwise.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool HasExtensionForBundle(string bundleName, string extensionPoint, string target)
        {
            var host = (LoweringTemplateHost) Host;
            // This uses the same predicate as CallExtensionForBundleWithOutput, with the bundle
            // named by the caller instead of the current one. Keep the two in step.
            return ((host.BimlFiles != null) &&
                    host.BimlFiles.Any(i => i.IsBundleExtension &&
                                            i.ExtendedBundleName == bundleName &&
                                            i.ExtendedBundleExtensionPoint.Equals(extensionPoint, StringComparison.OrdinalIgnoreCase) &&
                                            (i.ExtendedBundleExtensionTargetList != null) &&
                                            i.ExtendedBundleExtensionTargetList.Contains(target)));
        }

        /// <summary>
        /// Retrieves the value of a setting defined on a Bundle.
        /// </summary>
        /// <param name="bundleName">Name of Bundle to look for setting</param>
        /// <param name="namespaceName">The namespace.</param>
        /// <param name="name">The name of the setting.</param>
        /// <returns>The setting value as text, or an empty string if it is not found or has no value.</returns>
        public string GetBundleSetting(string bundleName, string namespaceName, string name)
        {
            var host = (LoweringTemplateHost)Host;

            if (host.BimlFiles != null)
            {
                // Bundle names are compared with case. A null bundleName matches only files whose
                // parent bundle name is null.
                BimlFile bundle = host.BimlFiles.FirstOrDefault(i => i.ParentBundleFile != null && i.ParentBundleFile.Name == bundleName);

                if (bundle != null)
                {
                    // With a null, empty or whitespace namespaceName, a setting with a null
                    // Namespace matches. Otherwise, and also in that case, a setting matches when
                    // its Namespace equals namespaceName exactly. The name must always match
                    // exactly. Only the settings of the first file whose parent bundle has this
                    // name are searched.
                    BundleSettingBase setting = bundle.ParentBundleFile.Settings.FirstOrDefault(i => ((i.Namespace == null && string.IsNullOrWhiteSpace(namespaceName)) || (i.Namespace == namespaceName)) && i.Name == name);

                    if (setting != null)
                    {
                        object value = setting.GetValue();

                        if (value != null)
                        {
                            return value.ToString();
                        }

                        // A missing bundle, a missing setting and a setting whose value is null
                        // all give an empty string, so callers cannot tell these cases apart.
                        return string.Empty;
                    }
                }
            }

            return string.Empty;
        }
    }
}
