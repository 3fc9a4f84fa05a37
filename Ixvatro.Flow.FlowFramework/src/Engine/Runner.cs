/*
 * Builds an XML intermediate representation from source, include and template files, loads a named
 * phase workflow from a workflow file, and executes it on that representation, returning its first
 * result. Paths are expanded once when the Runner is constructed. Run adds the files by kind,
 * copies any compiler settings, checks the schema and workflow files, picks the workflow and runs
 * it. A missing source file is reported and skipped without stopping the run, while a missing
 * schema, missing workflow file or unknown workflow name makes Run return null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class Runner
    {
        /// <summary>
        /// Only the two paths have environment variables expanded, and only here; a value assigned
        /// to XsdPath later is used as given, and a null path makes ExpandEnvironmentVariables
        /// throw.
        /// </summary>
        public Runner(string xsdPath, string workflowPath, string workflowName)
        {
            WorkflowName = workflowName;
            XsdPath      = Environment.ExpandEnvironmentVariables(xsdPath);
            WorkflowPath = Environment.ExpandEnvironmentVariables(workflowPath);
        }

        public string WorkflowName { get; set; }

        public string WorkflowPath { get; private set; }

        public string XsdPath { get; set; }

        public IIR Run(RunnableContext runnableContext, IEnumerable<string> sources, IEnumerable<string> includes, IEnumerable<string> templates)
        {
            // Passing null leaves the representation's compiler settings untouched.
            return Run(runnableContext, sources, includes, templates, null);
        }

        public IIR Run(RunnableContext runnableContext, IEnumerable<string> sources, IEnumerable<string> includes, IEnumerable<string> templates, IDictionary<string, object> compilerSettings)
        {
            // Documents are not cached; AddFileToXmlIr passes this same flag for every file.
            var xmlIr = new XmlIR(runnableContext, XsdPath)
                {
                    CacheDocuments = false,
                };

            // Files are added before the schema and workflow checks, so missing sources are
            // reported even when Run later returns null.
            AddFilesToXmlIr(runnableContext, xmlIr, sources, XmlIRDocumentType.Source);
            AddFilesToXmlIr(runnableContext, xmlIr, includes, XmlIRDocumentType.Include);
            AddFilesToXmlIr(runnableContext, xmlIr, templates, XmlIRDocumentType.Template);

            if (compilerSettings != null)
            {
                foreach (var kvp in compilerSettings)
                {
                    // Assigning by index replaces an existing entry with the same key instead of
                    // throwing.
                    xmlIr.CompilerSettings[kvp.Key] = kvp.Value;
                }
            }

            // A schema path that names no file is reported like a missing source, and nothing runs;
            // an empty one checks the documents against no schema.
            if (!string.IsNullOrEmpty(XsdPath) && !File.Exists(XsdPath))
            {
                runnableContext.ValidationReporter.Report(Severity.Error, Resources.FileNotFound, XsdPath);
                return null;
            }

            // A relative workflow path is resolved against the current directory. A missing workflow
            // file is reported like a missing source, and nothing runs.
            var workflowPath = Path.GetFullPath(WorkflowPath);
            if (!File.Exists(workflowPath))
            {
                runnableContext.ValidationReporter.Report(Severity.Error, Resources.FileNotFound, workflowPath);
                return null;
            }

            // A null, empty or whitespace name falls back to the loader's default workflow; the
            // loader reports a file that names none. Only the named workflow is built.
            var workflowName = WorkflowName.IsNullOrWhiteSpace() ? null : WorkflowName;
            var phaseWorkflowLoader = new PhaseWorkflowLoader(workflowPath, workflowName, runnableContext);
            workflowName = workflowName ?? phaseWorkflowLoader.DefaultWorkflowName;

            PhaseWorkflow phaseWorkflow;
            // When there is no name and no default, null is returned without a report here; only
            // an unknown name is reported.
            if (workflowName == null || !phaseWorkflowLoader.PhaseWorkflowsByName.TryGetValue(workflowName, out phaseWorkflow))
            {
                if (workflowName != null)
                {
                    runnableContext.ValidationReporter.Report(Severity.Error, Resources.ErrorWorkflowNameNotFound, workflowName, workflowPath);
                }

                return null;
            }

            var baseIr = phaseWorkflow.ExecutePhaseWorkflowGraph(xmlIr);

            // An empty result yields null.
            return baseIr.FirstOrDefault();
        }

        private static void AddFileToXmlIr(RunnableContext runnableContext, XmlIR xmlIr, string file, XmlIRDocumentType documentType)
        {
            // File.Exists is false for null, empty or unreadable paths as well, so those are
            // reported like a missing file rather than thrown.
            if (File.Exists(file))
            {
                xmlIr.AddXml(Path.GetFullPath(file), documentType, xmlIr.CacheDocuments);
                return;
            }

            var exception = new FileNotFoundException(string.Format(CultureInfo.CurrentCulture, Resources.FileNotFound, file), file);
            var message = string.Format(CultureInfo.CurrentCulture, Resources.FileNotFound, file);
            // The report names no file or position: -1 for line and column.
            runnableContext.ValidationReporter.Report(string.Empty, string.Empty, -1, -1, Severity.Error, exception, message, string.Empty);
        }

        private static void AddFilesToXmlIr(RunnableContext runnableContext, XmlIR xmlIr, IEnumerable<string> files, XmlIRDocumentType documentType)
        {
            // A null collection adds no documents of that kind and reports nothing.
            if (files == null)
            {
                return;
            }

            foreach (var file in files)
            {
                AddFileToXmlIr(runnableContext, xmlIr, file, documentType);
            }
        }
    }
}
