/*
 * Applies the output directive's encoding and extension arguments to this run's TemplateSettings,
 * which are merged over the base settings when the engine asks for them. Both arguments are
 * optional. An encoding name is resolved with Encoding.GetEncoding, and a blank extension is
 * ignored, so leaving either out or giving an unusable value does not clear an earlier setting.
 * StartProcessingRun builds new settings and a validator from the host stored by Initialize, and
 * both must exist before ProcessDirective runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;
using Ixvatro.Utility.TextTemplating.Hosts;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public class OutputDirectiveProcessor : DirectiveProcessor
    {
        #region Directive Arguments

        private const string DirectiveName = "output";
        private const string ExtensionArgumentName = "extension";
        private const string EncodingArgumentName = "encoding";

        #endregion Directive Arguments

        private DirectiveProcessorValidator _directiveProcessorValidator;

        private ITextTemplatingEngineHost _host;
        private TemplateSettings _templateSettings;

        public override void Initialize(ITextTemplatingEngineHost host)
        {
            _host = host;
        }

        public override void StartProcessingRun()
        {
            base.StartProcessingRun();

            _templateSettings = new TemplateSettings();
            // MultipleAllowed is false, as in the extension and target processors. Both arguments
            // are registered as optional.
            _directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof (ParameterizedTemplateHost))
                                               {MultipleAllowed = false};
            _directiveProcessorValidator.OptionalArgumentNames.Add(ExtensionArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(EncodingArgumentName);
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
                // A null here means the encoding attribute was absent or not recognized. In both
                // cases the existing Encoding setting is kept.
                var encoding = GetEncoding(directive.Attributes);
                if (encoding != null)
                {
                    _templateSettings.Encoding = encoding;
                }

                if (directive.Attributes.ContainsKey(ExtensionArgumentName))
                {
                    var extension = directive.Attributes[ExtensionArgumentName];

                    // A whitespace-only value such as " " is skipped, so the extension already in
                    // the settings stays.
                    if (!extension.IsNullOrWhiteSpace())
                    {
                        _templateSettings.Extension = extension;
                    }
                }
            }
        }

        /// <summary>
        /// For example, "utf-8" yields the UTF-8 encoding. A name that Encoding.GetEncoding does
        /// not know throws an ArgumentException, which is logged as an error, and null is returned.
        /// Null is also returned when the attribute is absent.
        /// </summary>
        private Encoding GetEncoding(IDictionary<string, string> arguments)
        {
            string encodingString;            

            if (arguments.TryGetValue(EncodingArgumentName, out encodingString))
            {
                try
                {
                    return Encoding.GetEncoding(encodingString);
                }
                catch (ArgumentException)
                {                    
                    _directiveProcessorValidator.LogError("Output directive has a invalid value for the 'encoding' argument: {0}",
                        encodingString);
                }
            }

            return null;
        }

    }
}
