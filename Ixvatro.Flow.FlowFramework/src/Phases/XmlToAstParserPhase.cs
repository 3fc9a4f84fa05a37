/*
 * Turns the XmlIR of a compile into an AstIR that holds a freshly created root item. The
 * constructor resolves the language's item types and splits the template reference and import
 * lists once. Each Execute then parses the plain documents, expands the BimlScript files into the
 * same root, resolves references and reports those left unbound. Problems go to
 * RunnableContext.ValidationReporter, and where the phase cannot run it hands its input back
 * unchanged. For the length of Execute, the static
 * VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems flag is held true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Phases
{
    /// <summary>
    /// The first phase of a compile: parses the XmlIR's documents into the language's object model,
    /// expands the BimlScript files into it, binds the references and returns the AstIR.
    /// </summary>
    [PhaseFriendlyName("XmlToAstParserPhase")]
    public class XmlToAstParserPhase : BasicPhase
    {
        private readonly string _defaultXmlNamespace;
        private readonly bool _forceDisableIncrementalChangeTracking;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;
        /// <summary>
        /// Both stay null when languageAssembly is null; Execute then returns its input without
        /// building anything.
        /// </summary>
        private Type _rootItemType;
        private Type _baseItemType;

        /// <summary>
        /// The parameters are those of BimlScriptPrecompiledAssemblyPackageGeneratorPhase: the
        /// language's namespace and assembly, its base and root item types, and the assemblies and
        /// imports every template gets (";"-separated, or the text "null" for none).
        /// </summary>
        public XmlToAstParserPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace,
            string languageAssemblyName, string baseItemTypeName, string rootItemTypeName, string standardAssemblyReferences, string standardImports,
            bool forceDisableIncrementalChangeTracking, string condition)
            : base(workflowUniqueName, runnableContext, condition)
        {
            Assembly languageAssembly = PathResolver.GetAssembly(WorkflowUniqueName, Assembly.GetExecutingAssembly(), languageAssemblyName, null, RunnableContext.ValidationReporter);
            if (languageAssembly != null)
            {
                _baseItemType = PathResolver.LoadType(WorkflowUniqueName, languageAssembly, baseItemTypeName, RunnableContext.ValidationReporter);
                _rootItemType = PathResolver.LoadType(WorkflowUniqueName, languageAssembly, rootItemTypeName, RunnableContext.ValidationReporter);
            }

            _defaultXmlNamespace = defaultXmlNamespace;
            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
            // The literal text "null" means no list and leaves the field null; otherwise empty
            // entries are dropped, so "a.dll;;b.dll;" gives two entries.
            if (standardAssemblyReferences != "null")
            {
                _standardAssemblyReferences = standardAssemblyReferences.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (standardImports != "null")
            {
                _standardImports = standardImports.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Shorthand that does not force incremental change tracking off and passes a null
        /// condition.
        /// </summary>
        public XmlToAstParserPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace,
            string languageAssemblyName, string baseItemTypeName, string rootItemTypeName, string standardAssemblyReferences, string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, baseItemTypeName, rootItemTypeName, standardAssemblyReferences, standardImports, false, null)
        {
        }

        public override string Name => "XmlToAstParserPhase";

        /// <summary>
        /// Declared input type; Execute still casts and reports an error when the predecessor is
        /// something else.
        /// </summary>
        public override Type InputIRType => typeof(XmlIR);

        public override IIR Execute(IIR predecessorIR)
        {
            // A false condition or a disabled phase passes the input on untouched, so later phases
            // still see the XmlIR.
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
            {
                return predecessorIR;
            }

            var xmlInput = predecessorIR as XmlIR;
            // A missing root type returns the input without a report of its own.
            if (xmlInput == null || _rootItemType == null)
            {
                if (xmlInput == null)
                {
                    RunnableContext.ValidationReporter.Report(Severity.Error, string.Format(CultureInfo.InvariantCulture, Resources.ErrorPhaseWorkflowIncorrectInputIRType, predecessorIR.GetType(), WorkflowUniqueName));
                }

                return predecessorIR;
            }

            // Saved and restored rather than reset, so a caller that already held the flag true
            // keeps it true after this phase.
            bool wasItemsOverridden = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            // The root type needs a public constructor taking one reference-type argument, which
            // is passed null.
            var astIR = new AstIR(xmlInput, _baseItemType, _rootItemType, RunnableContext, _standardAssemblyReferences, _standardImports)
            {
                RootItem = (IRootItem)Activator.CreateInstance(_rootItemType, new object[] { null })
            };
            astIR.DefaultXmlNamespace = _defaultXmlNamespace;
            astIR.RootItem.ForceDisableIncrementalChangeTracking = _forceDisableIncrementalChangeTracking;

            // The documents are checked against the schema the start names, when that file exists;
            // BimlScript files are checked as they expand.
            XmlSchemaSet schemaSet = null;
            // File.Exists is false for a null or missing path, so without an XSD the documents are
            // parsed but not schema-checked.
            if (File.Exists(xmlInput.XsdPath))
            {
                schemaSet = new XmlSchemaSet();
                schemaSet.Add(null, xmlInput.XsdPath);
            }

            var languageSettings = new LanguageSettings(_defaultXmlNamespace, _baseItemType) { ForceDisableIncrementalChangeTracking = _forceDisableIncrementalChangeTracking };
            // Plain documents only: files with a template, and files emitted as Template, are left
            // to the expansion step below.
            foreach (var bimlFile in astIR.BimlFiles.Where(bimlFile => !bimlFile.HasTemplate && bimlFile.EmitType != XmlIRDocumentType.Template))
            {
                try
                {
                    AstParser.ParseDocument(bimlFile, astIR.RootItem, astIR.UnboundReferences, languageSettings);
                    if (schemaSet != null)
                    {
                        BimlFileValidator.Validate(RunnableContext.ValidationReporter, bimlFile, schemaSet);
                    }
                }
                catch (XmlException e)
                {
                    // A syntax error marks just this file unparseable and reports its line and
                    // column; the loop goes on with the next file.
                    bimlFile.IsParseable = false;
                    RunnableContext.ValidationReporter.Report(bimlFile.Name, bimlFile.FilePath, e.LineNumber, e.LinePosition, Severity.Error, e, e.Message, "Correct the XML syntax of the file.");
                }

                // Runs after success and failure alike, so each file is unloaded for editing once
                // it has been parsed or rejected.
                bimlFile.UnloadForEditing();
            }

            // BimlScript files are expanded into the same root, after the plain documents they
            // may refer to, whose references are bound first so the templates read them bound.
            if (astIR.BimlFiles.Any(bimlFile => bimlFile.HasTemplate))
            {
                astIR.UnboundReferences.ResolveAll(astIR.RootItem.SymbolTable);
                Transformer.ApplyAllTemplates(null, false, astIR.BimlFiles, _rootItemType, astIR.RootItem, _standardAssemblyReferences, _standardImports,
                    RunnableContext.ValidationReporter, _defaultXmlNamespace, astIR.UnboundReferences, null, schemaSet, null, null);
            }

            // Runs even without templates, where it is the only resolve; after expansion it binds
            // what the templates added before the unbound references are reported.
            astIR.UnboundReferences.ResolveAll(astIR.RootItem.SymbolTable);
            UnboundReferencesValidator.Validate(RunnableContext.ValidationReporter, astIR.UnboundReferences);

            // Restored only on this path; the early returns above exit before the flag was
            // changed.
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = wasItemsOverridden;
            return astIR;
        }
    }
}
