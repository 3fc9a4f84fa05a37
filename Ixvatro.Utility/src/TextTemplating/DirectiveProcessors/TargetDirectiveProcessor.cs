/*
 * Reads the target directive's type, mergemode, exactmatch and xpath arguments into this run's
 * TemplateSettings, which GetTemplateSettingsForProcessingRun merges over the base settings.
 * ProcessDirective sets each value only when its attribute is present, using one helper per
 * argument. The type name goes through the host's friendly-name resolution, mergemode is parsed
 * into MergeMode, exactmatch is parsed into a bool, and xpath is copied as given. Parse failures
 * are logged through the validator rather than thrown, and the parsed value is still stored.
 * Initialize must run before StartProcessingRun, which builds the validator and settings that
 * ProcessDirective needs.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public class TargetDirectiveProcessor : DirectiveProcessor
    {
        #region Directive Arguments

        public const string DirectiveName = "target";

        public const string TargetTypeArgumentName = "type";

        public const string MergeModeArgumentName = "mergemode";

        public const string RequiresExactTargetTypeMatchArgumentName = "exactmatch";

        public const string TargetXPathArgumentName = "xpath";

        #endregion Directive Arguments

        private DirectiveProcessorValidator _directiveProcessorValidator;
        private ITextTemplatingEngineHost _host;
        private TemplateSettings _templateSettings;

        /// <summary>
        /// The friendly name is resolved only when the host is a DefaultTemplateHost, because the
        /// as-cast yields null for any other host and that host gets the raw name back. Returns
        /// null when the attribute is absent.
        /// </summary>
        private string GetTargetType(IDictionary<string, string> arguments)
        {
            if (arguments.ContainsKey(TargetTypeArgumentName))
            {
                string targetType = arguments[TargetTypeArgumentName];

                var host = _host as DefaultTemplateHost;

                return host != null
                           ? host.ResolveFriendlyTypeName(targetType)
                           : targetType;
            }

            return null;
        }

        /// <summary>
        /// Uses the indexer, so the caller must check that the attribute exists, as
        /// ProcessDirective does. On a failed parse it logs an error but still returns whatever
        /// TryParse left in mode, and ProcessDirective stores that value.
        /// </summary>
        private MergeMode GetMergeMode(IDictionary<string, string> arguments)
        {
            MergeMode mode;
            if (!arguments[MergeModeArgumentName].TryParse(true, out mode))
            {
                _directiveProcessorValidator.LogError("Unrecognized mergemode parameter value: {0}", arguments[MergeModeArgumentName]);
            }

            return mode;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "False" in any letter case. A value such as "yes" logs
        /// an error and yields false, because TryParse sets false on failure. An absent attribute
        /// also gives false.
        /// </summary>
        private bool GetRequiresExactTargetTypeMatch(IDictionary<string, string> arguments)
        {
            string requiresExactTargetTypeMatch;
            if (arguments.TryGetValue(RequiresExactTargetTypeMatchArgumentName, out requiresExactTargetTypeMatch))
            {
                bool requiresMatch;
                if (!bool.TryParse(requiresExactTargetTypeMatch, out requiresMatch))
                {
                    _directiveProcessorValidator.LogError("Unrecognized exactmatch parameter value: {0}",
                        requiresExactTargetTypeMatch);
                }

                return requiresMatch;
            }

            return false;
        }

        /// <summary>
        /// This is static because it uses no instance state. The value is returned without any
        /// checks.
        /// </summary>
        private static string GetTargetXPath(IDictionary<string, string> arguments)
        {
            if (arguments.ContainsKey(TargetXPathArgumentName))
            {
                return arguments[TargetXPathArgumentName];
            }

            return null;
        }

        public override void Initialize(ITextTemplatingEngineHost host)
        {
            _host = host;
        }

        public override void StartProcessingRun()
        {
            base.StartProcessingRun();

            _templateSettings = new TemplateSettings();
            // All four arguments are optional and MultipleAllowed is false, so validation passes
            // with any subset of them.
            _directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof (ParameterizedTemplateHost))
                                               {MultipleAllowed = false};
            _directiveProcessorValidator.OptionalArgumentNames.Add(TargetTypeArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(MergeModeArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(RequiresExactTargetTypeMatchArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(TargetXPathArgumentName);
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
                // Each guard leaves an earlier value in _templateSettings in place when its
                // attribute is missing.
                if (directive.Attributes.ContainsKey(TargetTypeArgumentName))
                {
                    _templateSettings.TargetTypeName = GetTargetType(directive.Attributes);
                }
                if (directive.Attributes.ContainsKey(MergeModeArgumentName))
                {
                    _templateSettings.MergeMode = GetMergeMode(directive.Attributes);
                }
                if (directive.Attributes.ContainsKey(RequiresExactTargetTypeMatchArgumentName))
                {
                    _templateSettings.RequiresExactTargetTypeMatch = GetRequiresExactTargetTypeMatch(directive.Attributes);
                }
                if (directive.Attributes.ContainsKey(TargetXPathArgumentName))
                {
                    _templateSettings.TargetXPath = GetTargetXPath(directive.Attributes);
                }
            }
        }
    }
}
