/*
 * Compiles template code into assemblies through CodeDom and provides helpers around that
 * compilation. The GenerateAssembly overloads build CompilerParameters and resolve each template's
 * referenced assemblies against the template's directory, then call the core overload. The core
 * overload either compiles the compile units directly or, when extra C# files or
 * dynamic-language-object sources are supplied, compiles their generated source text together with
 * those files. Compiler errors are copied into the TemplatingResults, and null is returned on any
 * error. Temporary compiler files go under a per-process folder beneath BaseTempDirectory, which
 * callers can redirect with OverridenBaseTempDirectory.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CSharp;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating.Engine;

namespace Ixvatro.Utility.TextTemplating.Hosts
{
    public static class ScriptBuilder
    {
        /// <summary>
        /// Any exception during generation is swallowed, and whatever text was written before it is
        /// returned, which may be empty.
        /// </summary>
        public static string GenerateCSharpCode(TemplateSettings templateSettings, CodeCompileUnit codeCompileUnit)
        {
            StringBuilder classCode = new StringBuilder();

            using (StringWriter sw = new StringWriter(classCode, CultureInfo.InvariantCulture))
            {
                try
                {
                    // Writing the generated code throws an exception for some language types
                    templateSettings.CodeDomProvider.GenerateCodeFromCompileUnit(codeCompileUnit, sw, templateSettings.CodeGeneratorOptions);
                }
                catch (Exception)
                {
                }
            }

            return classCode.ToString();
        }

        /// <summary>
        /// Stops at the first unresolved assembly, logging an error and returning false; references
        /// added before that point stay in compilerParameters.
        /// </summary>
        internal static bool ProcessReferencedAssemblies(IEnumerable<string> basePaths, TemplateSettings templateSettings, TemplatingResults templatingResults, CompilerParameters compilerParameters)
        {
            foreach(var assembly in templateSettings.Assemblies)
            {
                // This name, compared case-insensitively, maps to the location of an assembly the
                // default host has already loaded instead of being resolved on disk.
                if (String.Equals(assembly, "BimlFlex.bimlb", StringComparison.OrdinalIgnoreCase))
                {
                    compilerParameters.ReferencedAssemblies.Add(Hosts.DefaultTemplateHost.BimlFlexBundle.BspcapAssembly.Location);
                    continue;
                }
                
                string assemblyLocation = ResolveAssemblyReference(basePaths, assembly);
                if (!String.IsNullOrEmpty(assemblyLocation))
                {
                    compilerParameters.ReferencedAssemblies.Add(assemblyLocation);
                }
                else
                {
                    // Record an error that this assembly could not be resolved
                    LogError(templatingResults, new CompilerError()
                    {
                        ErrorText = "Could not resolve assembly reference '" + assembly + "'"
                    });

                    return false;
                }
            }

            return true;
        }

        internal static void ProcessCompilerParameters(TemplateSettings templateSettings, CompilerParameters compilerParameters)
        {
            // The settings-based path never enables option infer.
            bool optionInfer = false;
            ProcessCompilerParameters(templateSettings.Debug, optionInfer, compilerParameters);
        }

        /// <summary>
        /// Both branches compile to disk in TempDirectory, which is created first. With debug, temp
        /// files are kept and full debug information is requested; otherwise temp files are deleted
        /// and only a pdb is requested. optionInfer appends its switch in either case.
        /// </summary>
        internal static void ProcessCompilerParameters(bool debug, bool optionInfer, CompilerParameters compilerParameters)
        {
            Directory.CreateDirectory(TempDirectory);
            if (debug)
            {
                compilerParameters.GenerateInMemory = false;
                compilerParameters.IncludeDebugInformation = false;
                compilerParameters.TempFiles = new TempFileCollection(TempDirectory);
                compilerParameters.TempFiles.KeepFiles = true;
                compilerParameters.CompilerOptions = "/debug:full";
            }
            else
            {
                compilerParameters.GenerateInMemory = false;
                compilerParameters.IncludeDebugInformation = false;
                compilerParameters.TempFiles = new TempFileCollection(TempDirectory);
                compilerParameters.TempFiles.KeepFiles = false;
                compilerParameters.CompilerOptions = "/debug:pdbonly";
            }

            if (optionInfer)
            {
                compilerParameters.CompilerOptions += " /optioninfer+";
            }
        }

        public static string GetTemplateAdjustedStackTrace(Exception exception)
        {
            var builder = new StringBuilder();
            var stackFrames = new StackTrace(exception, true).GetFrames();

            if (stackFrames != null)
            {
                for (int i = 0; i < stackFrames.Length; i++)
                {
                    var stackFrame = stackFrames[i];

                    var method = stackFrame.GetMethod();

                    // Adjust references to "TransformText" to be "BimlScriptCode"
                    if (method.Name == "TransformText")
                    {
                        builder.AppendFormat(CultureInfo.InvariantCulture, "at BimlScriptCode in {0}:line {1}",
                            stackFrame.GetFileName(),
                            stackFrame.GetFileLineNumber());

                        // Ignore any frames below the "TransformText" method
                        break;
                    }
                    else
                    {
                        // Methods with no declaring type are written without a class prefix.
                        string className = method.DeclaringType == null ? "" : method.DeclaringType.FullName + ".";

                        builder.AppendFormat(CultureInfo.InvariantCulture, "at {0}{1} in {2}:line {3}",
                            className,
                            method.Name,
                            stackFrame.GetFileName(),
                            stackFrame.GetFileLineNumber());

                        builder.AppendLine();
                    }
                }
            }
            
            return builder.ToString();
        }

        public static void LogError(TemplatingResults templatingResults, CompilerError compilerError)
        {
            // Appends rather than replaces, so errors accumulate across calls.
            templatingResults.Errors.Add(compilerError);
        }

        public static void LogErrors(TemplatingResults templatingResults, CompilerErrorCollection errors)
        {
            templatingResults.Errors.AddRange(errors);
        }

        /// <summary>
        /// A null path list still tries resolution once with no base path. Otherwise the paths are
        /// tried in order and the first hit wins, and an empty list returns null without trying any
        /// path.
        /// </summary>
        public static string ResolveAssemblyReference(IEnumerable<string> basePaths, string assemblyReference)
        {
            if (basePaths == null)
            {
                return ResolveAssemblyReference((string)null, assemblyReference);
            }

            foreach (var basePath in basePaths)
            {
                var result = ResolveAssemblyReference(basePath, assemblyReference);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public static string ResolveAssemblyReference(string basePath, string assemblyReference)
        {
            // The assembly is resolved relative to this executing assembly and the given base
            // path. Its CodeBase URI is then converted to a local file path for the compiler.
            var assemblyFound = Ixvatro.Utility.Files.PathResolver.GetAssembly("Default Template Host", Assembly.GetExecutingAssembly(), assemblyReference, basePath, null, false);

            if (assemblyFound != null)
            {
                var uri = new Uri(assemblyFound.CodeBase);
                return uri.LocalPath;
            }

            return null;
        }

        /// <summary>
        /// Splits text into consecutive pieces of maxLineLength characters, with the last piece
        /// shorter if needed. Example: length 10 and max 4 give quotient 2 and remainder 2, so 3
        /// chunks of 4, 4 and 2 characters. Empty text yields an empty array, and a zero
        /// maxLineLength makes DivRem throw.
        /// </summary>
        public static string[] ChunkText(int maxLineLength, string text)
        {
            int linesNeeded = Math.DivRem(text.Length, maxLineLength, out int remainder) + (remainder > 0 ? 1 : 0);
            var encodedText = new string[linesNeeded];

            for (int i = 0; i < linesNeeded; i++)
            {
                int startIndex = i * maxLineLength;
                int chunkSize = Math.Min(text.Length - startIndex, maxLineLength);

                encodedText[i] = (text.Substring(startIndex, chunkSize));
            }

            return encodedText;
        }

        /// <summary>
        /// Combines several templates into one compilation. Debug is on if any template asks for
        /// it, and every template's references are added to the same parameters. All templates must
        /// share the same CodeDom provider object; otherwise null is returned without logging an
        /// error.
        /// </summary>
        public static Assembly GenerateAssembly(string filePath, IBundleFile parentBundleFile, TemplatingResults primaryTemplatingResults, CodeCompileUnit[] codeCompileUnits, Dictionary<TemplateSettings, TemplatingResults> templateMappings, ICollection<string> referencedDotNetCodeFileNames, ICollection<string> dynamicLanguageObjectCodeFiles)
        {
            CompilerParameters compilerParameters = new CompilerParameters() { GenerateExecutable = false };


            bool debug = false;
            bool optionInfer = false;
            CodeDomProvider provider = null;
            foreach (var pair in templateMappings)
            {
                var templateSettings = pair.Key;
                var templatingResults = pair.Value;
                debug |= templateSettings.Debug;

                // References are resolved against the directory of filePath; without a filePath,
                // resolution uses no base path.
                var paths = filePath != null ? new string[] { Path.GetDirectoryName(filePath) } : null;
                if (!ProcessReferencedAssemblies(paths, templateSettings, templatingResults, compilerParameters))
                {
                    return null;
                }

                if (provider != null && provider != templateSettings.CodeDomProvider)
                {
                    return null;
                }

                provider = templateSettings.CodeDomProvider;
            }

            // Called after the loop, so the combined debug flag is applied once.
            ProcessCompilerParameters(debug, optionInfer, compilerParameters);

            return GenerateAssembly(parentBundleFile, primaryTemplatingResults, provider, compilerParameters, codeCompileUnits, referencedDotNetCodeFileNames, dynamicLanguageObjectCodeFiles);
        }

        /// <summary>
        /// Single-template form: compiler options come from the template's own settings, and
        /// references are resolved against the directory of filePath.
        /// </summary>
        public static Assembly GenerateAssembly(string filePath, IBundleFile parentBundleFile, TemplateSettings templateSettings, TemplatingResults templatingResults, CodeCompileUnit codeCompileUnit, ICollection<string> referencedDotNetCodeFileNames, ICollection<string> dynamicLanguageObjectCodeFiles)
        {
            CompilerParameters compilerParameters = new CompilerParameters() { GenerateExecutable = false };
            ProcessCompilerParameters(templateSettings, compilerParameters);

            var paths = filePath != null ? new string[] { Path.GetDirectoryName(filePath) } : null;
            if (!ProcessReferencedAssemblies(paths, templateSettings, templatingResults, compilerParameters))
            {
                return null;
            }

            return GenerateAssembly(parentBundleFile, templatingResults, templateSettings.CodeDomProvider, compilerParameters, new CodeCompileUnit[] { codeCompileUnit }, referencedDotNetCodeFileNames, dynamicLanguageObjectCodeFiles);
        }

        public static Assembly GenerateAssembly(IEnumerable<string> filePaths, IBundleFile parentBundleFile, TemplateSettings templateSettings, TemplatingResults templatingResults, CodeCompileUnit[] codeCompileUnits, ICollection<string> referencedDotNetCodeFileNames, ICollection<string> dynamicLanguageObjectCodeFiles = null)
        {
            CompilerParameters compilerParameters = new CompilerParameters() { GenerateExecutable = false };
            ProcessCompilerParameters(templateSettings, compilerParameters);

            // A set, so files in the same directory cause that directory to be searched only once.
            HashSet<string> paths = null;
            if (filePaths != null)
            {
                paths = new HashSet<string>();
                foreach (var filePath in filePaths)
                {
                    paths.Add(Path.GetDirectoryName(filePath));
                }
            }

            if (!ProcessReferencedAssemblies(paths, templateSettings, templatingResults, compilerParameters))
            {
                return null;
            }

            return GenerateAssembly(parentBundleFile, templatingResults, templateSettings.CodeDomProvider, compilerParameters, codeCompileUnits, referencedDotNetCodeFileNames, dynamicLanguageObjectCodeFiles);
        }

        public static Assembly GenerateAssembly(IBundleFile parentBundleFile, TemplatingResults templatingResults, CodeDomProvider codeDomProvider, CompilerParameters compilerParameters, CodeCompileUnit[] codeCompileUnits, ICollection<string> referencedDotNetCodeFileNames, ICollection<string> dynamicLanguageObjectCodeFiles)
        {
            // TempDirectory is created and temp files are reset here, so intermediates are deleted
            // even when ProcessCompilerParameters set them to be kept.
            Directory.CreateDirectory(TempDirectory);

            compilerParameters.TempFiles = new TempFileCollection(TempDirectory);
            compilerParameters.TempFiles.KeepFiles = false;

            CompilerResults results = null;
            // CompileAssemblyFromDom accepts only compile units, so once any extra source text is
            // present, the compile units are also rendered to text and everything is compiled from
            // source.
            if ((referencedDotNetCodeFileNames != null && referencedDotNetCodeFileNames.Count > 0) || (dynamicLanguageObjectCodeFiles != null && dynamicLanguageObjectCodeFiles.Count > 0))
            {
                // For case of referenced dot net files, as far as I can tell, the only way to pull in these other classes is to compile all the code as C# code ourselves (as a single unit). 
                // Unfortunately, that kind of breaks some stuff and requires that we use full type names everywhere. But stuff works
                List<string> codeFiles = new List<string>();

                // Add the main template files
                foreach (var codeCompileUnit in codeCompileUnits)
                {
                    using (var stringWriter = new StringWriter())
                    {
                        // Default generator options are used here, not the template settings'
                        // options.
                        codeDomProvider.GenerateCodeFromCompileUnit(codeCompileUnit, stringWriter, new CodeGeneratorOptions());

                        codeFiles.Add(stringWriter.ToString());
                    }
                }

                if (referencedDotNetCodeFileNames != null)
                {
                    // Add the C# files
                    foreach (string filePath in referencedDotNetCodeFileNames)
                    {
                        ITextFile bundleFile = PathResolver.GetBundleFile(parentBundleFile, filePath);

                        string startTag;
                        string endTag = String.Empty;
                        // Each file is looked up in the parent bundle first, with the plain path
                        // on disk as a fallback; a file found in neither place is skipped without
                        // an error.
                        string resolvedFilePath = bundleFile == null ? filePath : bundleFile.FilePath;
                        if (codeDomProvider is CSharpCodeProvider)
                        {
                            startTag = String.Format(CultureInfo.InvariantCulture, "#line 1 \"{0}\"{1}", resolvedFilePath, Environment.NewLine);
                        }
                        else
                        {
                            startTag = String.Format(CultureInfo.InvariantCulture, "#ExternalSource(\"{0}\",1){1}", resolvedFilePath, Environment.NewLine);
                            endTag = String.Format(CultureInfo.InvariantCulture, "{0}#End ExternalSource", Environment.NewLine);
                        }

                        if (bundleFile != null)
                        {
                            codeFiles.Add(startTag + bundleFile.Text + endTag);
                        }
                        else if (!String.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                        {
                            codeFiles.Add(startTag + File.ReadAllText(filePath) + endTag);
                        }
                    }
                }

                if (dynamicLanguageObjectCodeFiles != null)
                {
                    foreach (var codeFile in dynamicLanguageObjectCodeFiles)
                    {
                        // Add the main Dynamic Language Object files
                        codeFiles.Add(codeFile);
                    }
                }

                // All pieces are compiled into one assembly as separate sources: template units
                // first, then referenced files, then dynamic-language-object code.
                results = codeDomProvider.CompileAssemblyFromSource(compilerParameters, codeFiles.ToArray());
            }
            else
            {
                results = codeDomProvider.CompileAssemblyFromDom(compilerParameters, codeCompileUnits);
            }

            if (templatingResults != null)
            {
                // Transfer any errors generated into the template's errors
                LogErrors(templatingResults, results.Errors);
            }

            // Warnings alone do not stop the assembly from being returned.
            if (results.Errors.HasErrors)
            {
                return null;
            }

            return results.CompiledAssembly;
        }

        /// <summary>
        /// Compiles only the given C# sources, with references resolved without a base path. It
        /// returns null when there are no sources, when any reference cannot be resolved, or when
        /// compilation has errors, and it logs nothing in those cases.
        /// </summary>
        public static Assembly GenerateAssembly(ICollection<string> dynamicLanguageObjectCodeFiles, IEnumerable<string> referencedAssemblies)
        {
            CompilerResults results = null;
            if (dynamicLanguageObjectCodeFiles != null && dynamicLanguageObjectCodeFiles.Count > 0)
            {
                Directory.CreateDirectory(TempDirectory);

                var compilerParameters = new CompilerParameters()
                {
                    GenerateExecutable = false,

                    TempFiles = new TempFileCollection(TempDirectory)
                    {
                        KeepFiles = false
                    },
                };

                foreach (var referencedAssembly in referencedAssemblies)
                {
                    string assyLocation = ResolveAssemblyReference((string)null, referencedAssembly);
                    if (!String.IsNullOrEmpty(assyLocation))
                    {
                        compilerParameters.ReferencedAssemblies.Add(assyLocation);
                    }
                    else
                    {
                        return null;
                    }
                }

                // Uses the v4.0 compiler when the runtime's major version is above 3, and v3.5
                // otherwise.
                results = new CSharpCodeProvider(new Dictionary<String, String> {
                    {
                        "CompilerVersion", Environment.Version.Major > 3 ? "v4.0" : "v3.5"
                    }
                }).CompileAssemblyFromSource(compilerParameters, dynamicLanguageObjectCodeFiles.ToArray());
            }

            if (results == null || results.Errors.HasErrors)
            {
                return null;
            }

            return results.CompiledAssembly;
        }

        /// <summary>
        /// Each process gets its own subfolder, for example &lt;temp&gt;\Ixvatro\1234 for process
        /// 1234, so concurrent processes never share temp files.
        /// </summary>
        public static string TempDirectory
        {
            get
            {
                return Path.Combine(BaseTempDirectory, Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
            }
        }

        public static string BaseTempDirectory
        {
            get
            {
                // A whitespace-only override counts as unset, so the fixed subfolder of the system
                // temp path is used instead.
                if (!String.IsNullOrWhiteSpace(OverridenBaseTempDirectory))
                {
                    return OverridenBaseTempDirectory;
                }
                else
                {
                    return Path.Combine(Path.GetTempPath(), "Ixvatro");
                }
            }
        }

        /// <summary>
        /// Read on every access to BaseTempDirectory and TempDirectory, so a change applies to all
        /// later compilations.
        /// </summary>
        public static string OverridenBaseTempDirectory { get; set; }
    }
}
