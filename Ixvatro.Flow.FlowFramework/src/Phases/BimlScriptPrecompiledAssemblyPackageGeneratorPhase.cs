using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Properties;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Validation;
using FrameworkSettings = Ixvatro.Flow.FlowFramework.CoreModel.Framework.FrameworkSettings;

namespace Ixvatro.Flow.FlowFramework.Phases
{
    /// <summary>
    /// A BimlScriptPrecompiledAssemblyPackageGeneratorPhase takes the result of @XmlToAstParserPhase (XmlIR) and parses the 
    /// underlying Framework language constructs to generate a .BspcapRoot object.
    /// </summary>
    [PhaseFriendlyName("BimlScriptPrecompiledAssemblyPackageGeneratorPhase")]
    public class BimlScriptPrecompiledAssemblyPackageGeneratorPhase : BasicPhase
    {
        private readonly string _defaultXmlNamespace;
        private Type _rootItemType;
        private Type _baseItemType;
        private readonly bool _forceDisableIncrementalChangeTracking;
        private readonly IEnumerable<string> _standardAssemblyReferences;
        private readonly IEnumerable<string> _standardImports;

        /// <summary>
        /// BimlScriptPrecompiledAssemblyPackageGeneratorPhase constructor
        /// </summary>
        /// <param name="workflowUniqueName">Unique name of the overall workflow</param>
        /// <param name="runnableContext">Encapsulates handles to validation and reporting</param>
        /// <param name="defaultXmlNamespace">Namespace for XML</param>
        /// <param name="languageAssemblyName">Assembly containing Language Types</param>
        /// <param name="baseItemTypeName">Base item type</param>
        /// <param name="rootItemTypeName">Root item object type</param>
        /// <param name="standardAssemblyReferences">Additional references</param>
        /// <param name="standardImports">Additional imports</param>
        /// <param name="forceDisableIncrementalChangeTracking">If True, disable incremental change tracking</param>
        public BimlScriptPrecompiledAssemblyPackageGeneratorPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace, string languageAssemblyName, 
            string baseItemTypeName, string rootItemTypeName, string standardAssemblyReferences, string standardImports, bool forceDisableIncrementalChangeTracking)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, baseItemTypeName, rootItemTypeName, standardAssemblyReferences, standardImports, forceDisableIncrementalChangeTracking, null)
        {
        }

        /// <summary>
        /// BimlScriptPrecompiledAssemblyPackageGeneratorPhase constructor
        /// </summary>
        /// <param name="workflowUniqueName">Unique name of the overall workflow</param>
        /// <param name="runnableContext">Encapsulates handles to validation and reporting</param>
        /// <param name="defaultXmlNamespace">Namespace for XML</param>
        /// <param name="languageAssemblyName">Assembly containing Language Types</param>
        /// <param name="baseItemTypeName">Base item type</param>
        /// <param name="rootItemTypeName">Root item object type</param>
        /// <param name="standardAssemblyReferences">Additional references</param>
        /// <param name="standardImports">Additional imports</param>
        /// <param name="forceDisableIncrementalChangeTracking">If True, disable incremental change tracking</param>
        /// <param name="condition">Condition to be evaluated</param>
        public BimlScriptPrecompiledAssemblyPackageGeneratorPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace,
            string languageAssemblyName, string baseItemTypeName, string rootItemTypeName, string standardAssemblyReferences, string standardImports, 
            bool forceDisableIncrementalChangeTracking, string condition)
            : base(workflowUniqueName, runnableContext, condition)
        {
            // Base and root types are null if the language assembly cannot be loaded.
            InitializeLanguageTypes(languageAssemblyName, baseItemTypeName, rootItemTypeName);

            _forceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;
            _defaultXmlNamespace = defaultXmlNamespace;

            // The literal text "null" means no list. Otherwise entries are split on ';' and blanks
            // are dropped. A null reference is not accepted.
            if (standardAssemblyReferences != "null")
            {
                _standardAssemblyReferences = standardAssemblyReferences.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            }

            if (standardImports != "null")
            {
                _standardImports = standardImports.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Defaults: incremental change tracking is not force-disabled, and there is no condition.
        /// </summary>
        public BimlScriptPrecompiledAssemblyPackageGeneratorPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace,
            string languageAssemblyName, string baseItemTypeName, string rootItemTypeName, string standardAssemblyReferences, string standardImports)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, baseItemTypeName, rootItemTypeName, standardAssemblyReferences, standardImports, null)
        {
        }

        public BimlScriptPrecompiledAssemblyPackageGeneratorPhase(string workflowUniqueName, RunnableContext runnableContext, string defaultXmlNamespace,
            string languageAssemblyName, string baseItemTypeName, string rootItemTypeName, string standardAssemblyReferences, string standardImports, string condition)
            : this(workflowUniqueName, runnableContext, defaultXmlNamespace, languageAssemblyName, baseItemTypeName, rootItemTypeName, standardAssemblyReferences, standardImports, false, condition)
        {
        }

        private void InitializeLanguageTypes(string languageAssemblyName, string baseItemTypeName, string rootItemTypeName)
        {
            Assembly languageAssembly = PathResolver.GetAssembly(WorkflowUniqueName, Assembly.GetExecutingAssembly(), languageAssemblyName, null, RunnableContext.ValidationReporter);

            if (languageAssembly != null)
            {
                _baseItemType = PathResolver.LoadType(WorkflowUniqueName, languageAssembly, baseItemTypeName, RunnableContext.ValidationReporter);
                _rootItemType = PathResolver.LoadType(WorkflowUniqueName, languageAssembly, rootItemTypeName, RunnableContext.ValidationReporter);
            }
        }

        /// <summary>
        /// BimlScript generator phase name
        /// </summary>
        public override string Name => "BimlScriptPrecompiledAssemblyPackageGeneratorPhase";

        /// <summary>
        /// XmlIR is the output of the XmlToAstParserPhase[flowFramework.XmlToAstParserPhase] phase
        /// </summary>
        public override Type InputIRType => typeof(XmlIR);

        /// <summary>
        /// Entry point to the BimlScript code generator phase. Execute takes the result of the XmlToAstParserPhase[flowFramework.XmlToAstParserPhase] phase (XmlIR) and iterates
        ///  through the underlying XML to generate a .BspcapRoot object, which is written to the target package path. 
        /// .BspcapRoot view models are used to model BimlScript package files without losing the fidelity of the original file.
        /// </summary>
        /// <param name="predecessorIR">Result of the XmlToAstParserPhase[flowFramework.XmlToAstParserPhase] phase</param>
        /// <returns>the resulting AST output</returns>
        public override IIR Execute(IIR predecessorIR)
        {
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
            {
                return predecessorIR;
            }

            // The flag is set before the input check, so the early return below restores it
            // itself.
            bool wasItemsOverridden = VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems;
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = true;

            var xmlInput = predecessorIR as XmlIR;

            // Wrong input is reported as an error and passed on unchanged instead of throwing.
            if (xmlInput == null)
            {
                var message = string.Format(CultureInfo.InvariantCulture, Resources.ErrorPhaseWorkflowIncorrectInputIRType, predecessorIR.GetType(), WorkflowUniqueName);
                RunnableContext.ValidationReporter.Report(null, null, -1, -1, Severity.Error, null, message, "Ensure all phase workflow edges into XmlToAstParserPhase produce XmlIR output.");

                VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = wasItemsOverridden;
                return predecessorIR;
            }

            // The root type must have a constructor that takes one reference-type argument, which
            // is given null.
            var astResults = new AstIR(xmlInput, _baseItemType, _rootItemType, RunnableContext, _standardAssemblyReferences, _standardImports)
            {
                RootItem = (IRootItem)Activator.CreateInstance(_rootItemType, new object[] { null })
            };

            var astInput = astResults;

            astInput.DefaultXmlNamespace = _defaultXmlNamespace;

            // When documents are not cached, the root's XPath mapping is cleared.
            if (!xmlInput.CacheDocuments)
            {
                astInput.RootItem.XmlMapping.XPath = null;
            }

            var languageSettings = new LanguageSettings(_defaultXmlNamespace, _baseItemType) { ForceDisableIncrementalChangeTracking = _forceDisableIncrementalChangeTracking };
            astInput.RootItem.ForceDisableIncrementalChangeTracking = _forceDisableIncrementalChangeTracking;

            // Only plain documents are parsed. Anything with a template, or emitted as a template,
            // is skipped.
            foreach (var xmlIrDocument in astInput.BimlFiles.Where(xmlIrDocument => !xmlIrDocument.HasTemplate && xmlIrDocument.EmitType != XmlIRDocumentType.Template))
            {
                AstParser.ParseDocument(xmlIrDocument, astInput.RootItem, astInput.UnboundReferences, languageSettings);

                // We are done with this file. 
                xmlIrDocument.UnloadForEditing();
            }

            // Runs once after the loop, against the symbol table that all parsed documents have
            // filled.
            astInput.UnboundReferences.ResolveAll(astInput.RootItem.SymbolTable);

            //Generate extension classes for properties and collections
            Transformer.GenerateDynamicObjects(astInput.RootNodeType, astInput.RootItem);

            var rootObject = Transformer.GenerateBimlScriptPrecompiledAssemblyPackage(astInput.BimlFiles, 
                astInput.RootNodeType, astInput.RootItem, _standardAssemblyReferences, _standardImports, RunnableContext.ValidationReporter, false);

            // The setting must hold a non-null string path. An existing file there is overwritten.
            File.WriteAllText((string)predecessorIR.CompilerSettings["TargetBimlScriptPrecompiledAssemblyPackagePath"], rootObject.GetBiml());
            VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems = wasItemsOverridden;

            // The parsed AstIR is returned, not the XmlIR input, so later phases get the model.
            return astInput;
        }
    }
}
