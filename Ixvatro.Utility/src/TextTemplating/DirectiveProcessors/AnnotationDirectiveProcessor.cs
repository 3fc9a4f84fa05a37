/*
 * Accepts annotation directives, matching the name case-insensitively. It checks that their
 * arguments come only from annotationtype, tag and text, all of which are optional, and any number
 * of annotation directives is allowed. The arguments are validated but never read further. The
 * settings object is recreated empty on each run, and nothing in this class adds to it before it
 * is merged into the base settings.
 */
using System;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public class AnnotationDirectiveProcessor: DirectiveProcessor
    {
        public const string DirectiveName = "annotation";

        public const string AnnotationTypeArgumentName = "annotationtype";

        public const string TagArgumentName = "tag";

		public const string TextArgumentName = "text";

		DirectiveProcessorValidator _directiveProcessorValidator;
        ITextTemplatingEngineHost _host;
        TemplateSettings _templateSettings;

        public override void Initialize(ITextTemplatingEngineHost host)
        {
            _host = host;
        }

        public override void StartProcessingRun()
        {
			base.StartProcessingRun();

            _templateSettings = new TemplateSettings();

			// The validator is rebuilt on every run. StartProcessingRun must therefore run after
			// Initialize and before ProcessDirective, because until then the field is null.
			_directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof(ParameterizedTemplateHost))
            {
				MultipleAllowed = true
            };
			// Only the optional list is filled, so a directive with no arguments at all is
			// acceptable to the validator.
			_directiveProcessorValidator.OptionalArgumentNames.Add(AnnotationTypeArgumentName);
			_directiveProcessorValidator.OptionalArgumentNames.Add(TagArgumentName);
			_directiveProcessorValidator.OptionalArgumentNames.Add(TextArgumentName);
		}

        public override TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            var settings = base.GetTemplateSettingsForProcessingRun();
            
            settings.MergeFrom(_templateSettings);
			
            return settings;
        }

        public override bool IsDirectiveSupported(string directiveName)
        {
            return String.Compare(directiveName, DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Directives with any other name are ignored silently rather than rejected.
        /// </summary>
        public override void ProcessDirective(Directive directive)
        {
            if (IsDirectiveSupported(directive.Name))
            {
				// The boolean result is not used, and the directive has no further effect whether
				// it passes or fails.
				_directiveProcessorValidator.ValidateAttributes(DirectiveName, directive.Attributes);
            }
        }
    }
}
