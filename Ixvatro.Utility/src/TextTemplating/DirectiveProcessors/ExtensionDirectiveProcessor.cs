/*
 * Reads the extension directive's bundle, extensionpoint and target arguments into a
 * TemplateSettings instance, which is later merged into the settings the base class returns.
 * Initialize must run before StartProcessingRun, because the validator built there takes the
 * stored host. StartProcessingRun must run before ProcessDirective, which uses the validator and
 * settings it creates. Each run starts with new settings, so values from one run never carry into
 * the next.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public class ExtensionDirectiveProcessor : DirectiveProcessor
    {
        #region Directive Arguments

        /// <summary>
        /// The name is matched case-insensitively by IsDirectiveSupported, so "Extension" and
        /// "EXTENSION" are accepted as well.
        /// </summary>
        public const string DirectiveName = "extension";

        public const string BundleArgumentName = "bundle";

        public const string ExtensionPointArgumentName = "extensionpoint";

        public const string ExtensionTargetArgumentName = "target";

        #endregion Directive Arguments

        /// <summary>
        /// These three fields hold per-run state. StartProcessingRun rebuilds the validator and
        /// settings, and ProcessDirective throws a NullReferenceException if it is called before
        /// them.
        /// </summary>
        private DirectiveProcessorValidator _directiveProcessorValidator;
        private ITextTemplatingEngineHost _host;
        private TemplateSettings _templateSettings;

        /// <summary>
        /// Returns null when the argument is absent. ProcessDirective calls this only after
        /// checking ContainsKey, so a null here can only come from a null attribute value.
        /// </summary>
        private string GetBundle(IDictionary<string, string> arguments)
        {
            if (arguments.ContainsKey(BundleArgumentName))
            {
                return arguments[BundleArgumentName];
            }

            return null;
        }

        private string GetExtensionPoint(IDictionary<string, string> arguments)
        {
            if (arguments.ContainsKey(ExtensionPointArgumentName))
            {
                return arguments[ExtensionPointArgumentName];
            }

            return null;
        }

        private string GetExtensionTarget(IDictionary<string, string> arguments)
        {
            if (arguments.ContainsKey(ExtensionTargetArgumentName))
            {
                return arguments[ExtensionTargetArgumentName];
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
            // Bundle and extensionpoint are registered as required and target as optional.
            // MultipleAllowed is false here, unlike the import and include processors, which set
            // it to true.
            _directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof (ParameterizedTemplateHost))
                                               {MultipleAllowed = false};
            _directiveProcessorValidator.RequiredArgumentNames.Add(BundleArgumentName);
            _directiveProcessorValidator.RequiredArgumentNames.Add(ExtensionPointArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(ExtensionTargetArgumentName);
        }

        public override TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            var templateSettings = base.GetTemplateSettingsForProcessingRun();
            // The base settings come first and this processor's values are merged over them.
            templateSettings.MergeFrom(_templateSettings);

            return templateSettings;
        }

        public override bool IsDirectiveSupported(string directiveName)
        {
            return string.Compare(directiveName, DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override void ProcessDirective(Directive directive)
        {
            // The && short-circuits, so the validator runs only for a supported name. A failed
            // validation leaves _templateSettings unchanged.
            if (IsDirectiveSupported(directive.Name) && _directiveProcessorValidator.ValidateAttributes(DirectiveName,
                                                                                                        directive.Attributes))
            {
                // Each assignment is guarded by ContainsKey, so a missing attribute leaves any
                // value set earlier in the run unchanged.
                if (directive.Attributes.ContainsKey(BundleArgumentName))
                {
                    _templateSettings.BundleName = GetBundle(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(ExtensionPointArgumentName))
                {
                    _templateSettings.ExtensionPointName = GetExtensionPoint(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(ExtensionTargetArgumentName))
                {
                    _templateSettings.ExtensionTargetName = GetExtensionTarget(directive.Attributes);
                }

            }
        }
    }
}
