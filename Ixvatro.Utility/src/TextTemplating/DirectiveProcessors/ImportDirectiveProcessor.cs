/*
 * Turns each import directive into one entry in the Imports of this run's TemplateSettings, and
 * GetTemplateSettingsForProcessingRun merges that into the base settings. ProcessDirective first
 * passes the namespace argument through PatchHadronNamespaces. That method checks a fixed table of
 * exact names and then a prefix rule, and it logs a warning through the validator whenever it
 * changes the name. Initialize stores the host, and StartProcessingRun uses it to build the
 * validator. ProcessDirective depends on both having run.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    /// <summary>
    /// Adds one namespace import per directive. Retired Ixvatro.Hadron namespaces are rewritten to
    /// their Ixvatro.Biml equivalents, with a warning.
    /// </summary>
    public class ImportDirectiveProcessor : DirectiveProcessor
    {
        #region Directive Arguments

        private const string DirectiveName = "import";
        private const string ImportArgumentName = "namespace";

        #endregion Directive Arguments

        /// <summary>
        /// Keys are matched exactly and case-sensitively. The table is static, so every instance
        /// shares it. It is read only by PatchHadronNamespaces.
        /// </summary>
        private static Dictionary<string, string> _namespacePatchMapping = new Dictionary<string, string>()
        {
            {"Ixvatro.Hadron.CoreLowerer", "Ixvatro.Biml.CoreLowerer"},
            {"Ixvatro.Hadron.CoreLowerer.SchemaManagement", "Ixvatro.Biml.CoreLowerer.SchemaManagement"},
            {"Ixvatro.Hadron.Extensions", "Ixvatro.Biml.Extensions"},
            {"Ixvatro.Hadron.Extensions.DataTransformation", "Ixvatro.Biml.Extensions.DataTransformation"},
            {"Ixvatro.Hadron.Extensions.SchemaManagement", "Ixvatro.Biml.Extensions.SchemaManagement"}
        };
            

        private DirectiveProcessorValidator _directiveProcessorValidator;
        private TemplateSettings _templateSettings;

        private ITextTemplatingEngineHost _host;
               
        public override void Initialize(ITextTemplatingEngineHost host)
        {
            _host = host;
        }

        public override void StartProcessingRun()
        {
            base.StartProcessingRun();

            _templateSettings = new TemplateSettings();
            // MultipleAllowed is true, so a template may carry several import directives, and each
            // one adds a single namespace. The namespace argument is required.
            _directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof(ParameterizedTemplateHost))
                                               {MultipleAllowed = true};
            _directiveProcessorValidator.RequiredArgumentNames.Add(ImportArgumentName);
        }

        public override TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            var templateSettings = base.GetTemplateSettingsForProcessingRun();
            templateSettings.MergeFrom(_templateSettings);

            return templateSettings;
        }

        public override bool IsDirectiveSupported(string directiveName)
        {
            return string.Compare(directiveName, DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }


        public override void ProcessDirective(Directive directive)
        {
            if (IsDirectiveSupported(directive.Name) && _directiveProcessorValidator.ValidateAttributes(DirectiveName,
                                                                                                        directive.Attributes))
            {
                // The rewritten name is added, not the raw attribute. For names that need no
                // rewriting, both are the same.
                var patchedNamespace = PatchHadronNamespaces(directive);
                _templateSettings.Imports.Add(patchedNamespace);
            }
        }

        private string PatchHadronNamespaces(Directive directive)
        {
            // The indexer throws KeyNotFoundException when the namespace attribute is missing.
            // This method therefore relies on ProcessDirective having passed ValidateAttributes
            // first.
            string importNamespace = directive.Attributes[ImportArgumentName];

            // String.Equals(string, string) is ordinal and case-sensitive. For example,
            // "ixvatro.hadron.extensions" misses every key here and also fails the case-sensitive
            // StartsWith check below, so it is returned unchanged.
            foreach (var keyValuePair in _namespacePatchMapping)
            {
                if (String.Equals(importNamespace, keyValuePair.Key))
                {
                    _directiveProcessorValidator.LogWarning(
                        "All namespaces containing 'Hadron' should be changed to the equivalent namespace using 'Biml'.  This transformation is done automatically in this release, but the use of retired Hadron namespaces will be an error in future releases.  In this case, '{0}' has been automatically replaced with '{1}'",
                        keyValuePair.Key, keyValuePair.Value);
                    return keyValuePair.Value;
                }
            }

            // The prefix has no trailing dot, so any name beginning with these characters
            // qualifies. For example, "Ixvatro.HadronTools" becomes "Ixvatro.BimlTools".
            if (importNamespace.StartsWith("Ixvatro.Hadron"))
            {
                // Replace rewrites every occurrence, not just the prefix. For example,
                // "Ixvatro.Hadron.Foo" becomes "Ixvatro.Biml.Foo".
                var correctedNamespace = importNamespace.Replace("Ixvatro.Hadron", "Ixvatro.Biml");
                _directiveProcessorValidator.LogWarning(
                    "All namespaces containing 'Hadron' should be changed to the equivalent namespace using 'Biml'.  This transformation is done automatically in this release, but the use of retired Hadron namespaces will be an error in future releases.  In this case, '{0}' has been automatically replaced with '{1}'",
                    importNamespace, correctedNamespace);
                return correctedNamespace;
            }

            // Names outside the table and without the prefix pass through as written, and no
            // warning is logged.
            return importNamespace;
        }

    }
}
