using System;
using System.Collections.Generic;
using System.IO;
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
            "                           [-s Setting=Value]... [-i includeFile]... [-t templateFile]... sourceFile...";

        public static int Main(string[] args)
        {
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
                        if (separator <= 0)
                        {
                            Console.Error.WriteLine(Usage);
                            return 2;
                        }

                        settings[value.Substring(0, separator)] = ParseSettingValue(value.Substring(separator + 1));
                        i++;
                        break;
                    default: sources.Add(args[i]); break;
                }
            }

            if (sources.Count == 0 || outputFolder == null)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Directory.CreateDirectory(outputFolder);
            settings["TargetPath"] = Path.GetFullPath(outputFolder);

            // The SSIS emitter reads its version and deployment model as the Biml language's enums
            // (e.g. -s SsisVersion=Ssis2012 -s SsisDeploymentModel=Project).
            foreach (Type enumType in new[] { typeof(SsisVersion), typeof(SsisDeploymentModel) })
            {
                if (settings.ContainsKey(enumType.Name))
                {
                    settings[enumType.Name] = Enum.Parse(enumType, settings[enumType.Name].ToString(), true);
                }
            }

            var validationReporter = new ValidationReporter();
            try
            {
                new Runner(xsdPath, workflowPath, workflowName).Run(new RunnableContext(validationReporter), sources, includes, templates, settings);
            }
            catch (AlreadyReportedValidationException)
            {
            }

            new ConsoleTracer().TraceAll(validationReporter);
            return validationReporter.HasErrors ? 1 : 0;
        }

        /// <summary>
        /// "true"/"false" become booleans and whole numbers integers; any other text stays text.
        /// </summary>
        private static object ParseSettingValue(string text)
        {
            bool booleanValue;
            if (bool.TryParse(text, out booleanValue))
            {
                return booleanValue;
            }

            int integerValue;
            if (int.TryParse(text, out integerValue))
            {
                return integerValue;
            }

            return text;
        }
    }
}
