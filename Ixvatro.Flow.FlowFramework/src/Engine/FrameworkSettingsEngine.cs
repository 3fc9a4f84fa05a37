/*
 * Parses a framework settings configuration into a FrameworkSettings object, then applies each of
 * its transformer scripts either to the root item or to matching items in the root item's symbol
 * table. Parsing gathers unresolved references while it reads, resolves them against the parsed
 * object's symbol table, and reports any that remain. ApplyTemplates asks the bulk transformer for
 * each script's target type and calls ApplyTemplate once per target. ApplyTemplate compiles the
 * script, runs it with the host pointed at the root and the target, and merges the generated text
 * back through Transformer.ApplyTemplate. An XmlException is reported and the next script still
 * runs; any other exception is reported and rethrown, ending the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Lowering;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public static class FrameworkSettingsEngine
    {
        private const string FrameworkSettingsConfigurationNamespace = "http://schemas.ixvatro.com/FlowModel.xsd";

        public static FrameworkSettings ParseFrameworkSettings(string configurationText, ValidationReporter validationReporter)
        {
            var unboundReferences = new UnboundReferences();
            // References met during parsing are only recorded here, because ResolveAll needs the
            // parsed object's SymbolTable, which exists only once Parse has returned.
            var frameworkSettings = (FrameworkSettings)AstParser.Parse(null, configurationText, FrameworkSettingsConfigurationNamespace, typeof(FrameworkSettings), unboundReferences, true, null, null);
            unboundReferences.ResolveAll(frameworkSettings.SymbolTable);

            // The settings are returned even when this reports unresolved references, so callers
            // must check the reporter rather than the return value.
            UnboundReferencesValidator.Validate(validationReporter, unboundReferences);

            return frameworkSettings;
        }

        private static void ApplyTemplate(PathResolver pathResolver, BimlFile bimlFile, IRootItem rootItem,
            BulkTransformer bulkTransformer, IFrameworkItem frameworkItem, TransformerBimlScript transformerBimlScript,
            ValidationReporter validationReporter, string defaultXmlNamespace, Type rootItemType,
            bool forceDisableIncrementalChangeTracking, UnboundReferences unboundReferences, bool isInteractive)
        {
            // Templating errors go to the file's own expansion reporter when a file is given;
            // ApplyTemplates always passes null, so its calls use the shared reporter.
            var templatingResults = bulkTransformer.GetTemplatingResultsForFrameworkSettingsEngine(pathResolver, transformerBimlScript, bimlFile != null ? bimlFile.TemplateExpansionValidationReporter : validationReporter);

            // On compile errors the errors are reported and this target is left unchanged; the
            // generated template is never run.
            if (templatingResults.Errors.HasErrors)
            {
                validationReporter.Report(bimlFile, templatingResults.Errors);
                return;
            }

            var compiledTemplate = templatingResults.CompiledTemplate;

            // The host must be a LoweringTemplateHost; any other host type throws
            // InvalidCastException, which ApplyTemplates reports through its general catch.
            var templateHost = (LoweringTemplateHost) compiledTemplate.Host;

            // Root and target are set before Run so the script runs against the item it is
            // transforming.
            templateHost.RootItem = rootItem;
            templateHost.TargetItem = frameworkItem;

            TranslatedTextMappings translatedTextMappings;
            var templateGeneratedSource = compiledTemplate.Run(out translatedTextMappings);

            // Merge mode, head-of-collection insertion and path creation are read from the host's
            // TemplateSettings only after Run has finished.
            Transformer.ApplyTemplate(bimlFile, templateGeneratedSource, templateHost.TemplateSettings.MergeMode,
                templateHost.TemplateSettings.AddToHeadOfCollections, templateHost.TemplateSettings.AutomaticallyCreatePaths,
                rootItem, frameworkItem, defaultXmlNamespace, rootItemType, forceDisableIncrementalChangeTracking, unboundReferences, null, null, isInteractive);
        }

        public static void ApplyTemplates(PathResolver pathResolver, FrameworkSettings frameworkSettingsConfiguration,
            IRootItem rootItem, BulkTransformer bulkTransformer, ValidationReporter validationReporter,
            string defaultXmlNamespace, Type rootItemType, bool forceDisableIncrementalChangeTracking, UnboundReferences unboundReferences, bool isInteractive = false)
        {
            // Holds the last item a template was started on, used only in error messages; it is
            // kept across scripts.
            IFrameworkItem mostRecentTarget = null;

            foreach (var transformerBimlScript in frameworkSettingsConfiguration.TransformerBimlScripts)
            {
                try
                {
                    var targetType = bulkTransformer.GetTargetTypeForFrameworkSettingsEngine(pathResolver, transformerBimlScript);

                    // A null target type means the script has no target here and is skipped
                    // without a report.
                    if (targetType != null)
                    {     
                        // An exact match with the root type applies the script once to the root,
                        // and the symbol table is not scanned.
                        if (rootItemType == targetType)
                        {
                            mostRecentTarget = rootItem;
                            ApplyTemplate(pathResolver, null, rootItem, bulkTransformer,
                                rootItem, transformerBimlScript, validationReporter, defaultXmlNamespace, rootItemType,
                                forceDisableIncrementalChangeTracking, unboundReferences, isInteractive);
                        }
                        else
                        {
                            // Iterates a copy, so items that a template run adds to the symbol
                            // table are not visited in this pass.
                            var referenceableItems = new List<IReferenceableItem>(rootItem.SymbolTable);
                            foreach (var referenceableItem in referenceableItems)
                            {
                                var itemType = referenceableItem.GetType();
                                // The exact runtime type always matches; otherwise a subtype
                                // matches only when the script does not require an exact match.
                                // For example, with a base-class target type, a derived item
                                // matches when RequiresExactTypeMatch is false and is skipped when
                                // it is true.
                                if (targetType == itemType || (!transformerBimlScript.RequiresExactTypeMatch && targetType.IsAssignableFrom(itemType)))
                                {
                                    mostRecentTarget = (IFrameworkItem) referenceableItem;
                                    ApplyTemplate(pathResolver, null, rootItem, bulkTransformer, (IFrameworkItem)referenceableItem,
                                        transformerBimlScript, validationReporter, defaultXmlNamespace, rootItemType,
                                        forceDisableIncrementalChangeTracking, unboundReferences, isInteractive);
                                }
                            }
                        }
                    }
                }
                catch (System.Xml.XmlException xmlException)
                {
                    // The exception leaves the inner loop, so the remaining matches for this
                    // script are skipped, but the outer loop moves on to the next script.
                    if (mostRecentTarget != null)
                    {
                        validationReporter.Report(mostRecentTarget, Severity.Error,
                            "There was an error while applying the BimlScript transformer '{2}' to object '{0}'. The resulting XML was not valid. Actual error message: {1}",
                            mostRecentTarget.ItemLabel, xmlException.Message, transformerBimlScript.ToString());
                    }
                    else
                    {
                        validationReporter.Report(mostRecentTarget, Severity.Error,
                            "There was an error while applying the BimlScript transformer '{1}' to an unknown object. The resulting XML was not valid. Actual error message: {0}",
                            xmlException.Message, transformerBimlScript.ToString());
                    }
                }
                catch (Exception exception)
                {
                    // Line and column come from the top frame, where the exception was thrown;
                    // without file information those calls return 0.
                    var stackTrace = new StackTrace(exception, true);
                    var stackFrame = stackTrace.GetFrame(0);

                    var lineNumber = stackFrame.GetFileLineNumber();
                    var columnNumber = stackFrame.GetFileColumnNumber();

                    // The log message carries the template-adjusted stack trace, while the short
                    // message carries only the exception text.
                    var logMessage = string.Format(CultureInfo.InvariantCulture, "There was an error while applying the BimlScript transformer '{0}' to object '{1}'. Actual error message: {2}\r\n{3}", transformerBimlScript, mostRecentTarget == null ? "Unknown TargetNode" : mostRecentTarget.ItemLabel, exception.Message, ScriptBuilder.GetTemplateAdjustedStackTrace(exception));

                    validationReporter.Report(transformerBimlScript.ToString(), transformerBimlScript.ToString(), lineNumber, columnNumber, Severity.Error, exception, exception.Message, logMessage);
                    
                    // After being reported, the failure is rethrown, so no later scripts are
                    // applied.
                    var validationException = new AlreadyReportedValidationException(exception);

                    if (transformerBimlScript != null)
                    {
                        // The script's file and resource location are attached so handlers can
                        // tell which transformer failed.
                        validationException.AffectedFileName = transformerBimlScript.TransformerBimlScriptFilePath;
                        validationException.AffectedResourceAssembly = transformerBimlScript.TransformerBimlScriptResourceAssembly;
                        validationException.AffectedResourcePath = transformerBimlScript.TransformerBimlScriptResourcePath;
                    }

                    throw validationException;
                }
            }
        }
    }
}
