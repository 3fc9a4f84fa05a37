/*
 * Parses the command line into paths, file lists and named settings, converts each setting's text
 * to a typed value, and hands everything to a Runner for one compilation. Bad settings, exceptions
 * from the run and items reported by the phases all end up in one ValidationReporter, which is
 * printed to the console at the end. Exit code 2 means unusable arguments, 1 means at least one
 * error was reported, and 0 means none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.BimlCompiler
{
    /// <summary>
    /// Command-line start of the compiler: runs the phase workflow over the given Biml files and
    /// prints the validation items. Exits with 1 when any error was reported.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "Usage: IxvatroBimlCompiler [-o outputFolder] [-w workflowFile] [-n workflowName] [-x schemaFile]\n" +
            "                           [-s Setting=Value]... [-i includeFile]... [-t templateFile]... sourceFile...\n" +
            "SsisVersion is Ssis2012 unless a -s SsisVersion=Value gives another.";

        // The settings the phases read in a given type (010 SsisTranslatorPhase, 008 BasicPhase,
        // FrameworkTransformerPhase and BimlScriptPrecompiledAssemblyPackageGeneratorPhase).
        private static readonly Dictionary<string, Type> SettingTypes = new Dictionary<string, Type>
        {
            { "SsisVersion", typeof(SsisVersion) },
            { "SsisDeploymentModel", typeof(SsisDeploymentModel) },
            { "SsisEncryptionPassword", typeof(string) },
            { "SsisExternalColumnsQueryTimeout", typeof(int) },
            { "CleanOutputFolder", typeof(bool) },
            { "BuildOnly", typeof(string[]) },
            { "DisabledCompilerPhases", typeof(string) },
            { "TransformationScriptSettings", typeof(string) },
            { "TransformationScriptResourceAssembly", typeof(string) },
            { "TransformationScriptBundle", typeof(string) },
            { "TargetBimlScriptPrecompiledAssemblyPackagePath", typeof(string) },
        };

        public static int Main(string[] args)
        {
            // By default output goes to the working directory, and the workflow and schema are
            // looked up beside the executable.
            string toolFolder = AppDomain.CurrentDomain.BaseDirectory;
            string outputFolder = Directory.GetCurrentDirectory();
            string workflowPath = Path.Combine(toolFolder, "Workflows", "BimlCompiler.xml");
            string workflowName = null;
            string xsdPath = Path.Combine(toolFolder, "biml.xsd");
            var sources = new List<string>();
            var includes = new List<string>();
            var templates = new List<string>();
            var settings = new Dictionary<string, object>();

            for (int i = 0; i < args.Length; i++)
            {
                // The next argument is read in advance and options that take a value skip it with
                // i++; when an option is the last argument, value is null.
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "-o": outputFolder = value; i++; break;
                    case "-w": workflowPath = value; i++; break;
                    case "-n": workflowName = value; i++; break;
                    case "-x": xsdPath = value; i++; break;
                    case "-i": includes.Add(value); i++; break;
                    case "-t": templates.Add(value); i++; break;
                    case "-s":
                        int separator = value == null ? -1 : value.IndexOf('=');
                        // Rejects a missing value, text without '=', and an empty name such as =x;
                        // the value after '=' may be empty. A repeated name keeps its last value.
                        if (separator <= 0)
                        {
                            Console.Error.WriteLine(Usage);
                            return 2;
                        }

                        settings[value.Substring(0, separator)] = value.Substring(separator + 1);
                        i++;
                        break;
                    // Any argument not matched above, including an unknown dash option, is taken
                    // as a source file.
                    default: sources.Add(args[i]); break;
                }
            }

            // An -o given as the last argument leaves outputFolder null and ends here.
            if (sources.Count == 0 || outputFolder == null)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var validationReporter = new ValidationReporter();
            // The keys are copied to a list first so the loop does not enumerate the dictionary it
            // writes into; every value is still a string at this point.
            foreach (string name in new List<string>(settings.Keys))
            {
                settings[name] = ParseSettingValue(name, (string)settings[name], validationReporter);
            }

            // The SSIS emitter requires a version from its host.
            if (!settings.ContainsKey("SsisVersion"))
            {
                // Added after parsing, so it is already an enum value. A given SsisVersion that
                // failed to parse is not replaced; it stays as text, and its error has already
                // stopped the run through HasErrors.
                settings["SsisVersion"] = SsisVersion.Ssis2012;
            }

            if (!validationReporter.HasErrors)
            {
                Directory.CreateDirectory(outputFolder);
                // Written after the -s values, so a TargetPath given with -s is replaced by the
                // full path of the output folder.
                settings["TargetPath"] = Path.GetFullPath(outputFolder);
                try
                {
                    // An AlreadyReportedValidationException carries nothing new, so it is
                    // swallowed; for other exceptions only one level of TargetInvocationException
                    // is unwrapped.
                    new Runner(xsdPath, workflowPath, workflowName).Run(new RunnableContext(validationReporter), sources, includes, templates, settings);
                }
                catch (AlreadyReportedValidationException)
                {
                }
                catch (Exception exception)
                {
                    // Anything else a phase throws (the licence gate's UnlicensedFeatureAccessException
                    // among them, or a phase constructor's exception inside a TargetInvocationException)
                    // ends the run as an error with its message, after the items reported so far.
                    validationReporter.Report(Severity.Error, ((exception as TargetInvocationException)?.InnerException ?? exception).Message);
                }
            }

            // Printed whether or not the run took place, so setting errors are shown too.
            new ConsoleTracer().TraceAll(validationReporter);
            return validationReporter.HasErrors ? 1 : 0;
        }

        /// <summary>
        /// A setting of SettingTypes becomes its type (BuildOnly a list split at commas and semicolons);
        /// a value that cannot be is reported. Of any other setting "true"/"false" become booleans and
        /// whole numbers integers; any other text stays text.
        /// </summary>
        private static object ParseSettingValue(string name, string text, ValidationReporter validationReporter)
        {
            Type type;
            if (SettingTypes.TryGetValue(name, out type))
            {
                if (type == typeof(string[]))
                {
                    // Example: "A;;B," gives ["A", "B"]; empty text gives an empty array, which is
                    // never reported.
                    return text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                }

                try
                {
                    // Enum names match in any case. Enum.Parse also accepts a number such as 99,
                    // which IsDefined then rejects. Convert.ChangeType fails on "abc" or "yes"
                    // with FormatException, and on 99999999999 for int with OverflowException.
                    object typedValue = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    if (!type.IsEnum || Enum.IsDefined(type, typedValue))
                    {
                        return typedValue;
                    }
                }
                catch (Exception exception) when (exception is ArgumentException || exception is FormatException || exception is OverflowException)
                {
                }

                validationReporter.Report(Severity.Error, type.IsEnum ? "Compiler setting {0} cannot be {1}; it takes one of {2}." : "Compiler setting {0} cannot be {1}; it is read as {2}.",
                    name, text, type.IsEnum ? string.Join(", ", Enum.GetNames(type)) : type.Name);
                // On failure the raw text is returned so the dictionary still holds the entry; the
                // reported error keeps Main from running.
                return text;
            }

            bool booleanValue;
            if (bool.TryParse(text, out booleanValue))
            {
                return booleanValue;
            }

            int integerValue;
            // Example: "007" becomes 7 and "1.5" stays text; int.TryParse uses the current culture
            // here.
            if (int.TryParse(text, out integerValue))
            {
                return integerValue;
            }

            return text;
        }
    }
}
