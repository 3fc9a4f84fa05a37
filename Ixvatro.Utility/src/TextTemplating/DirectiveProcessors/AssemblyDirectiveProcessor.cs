/*
 * Collects assembly references from assembly directives, each of which must carry a name argument.
 * The name has environment variables expanded and is then added to the run's assembly list. That
 * list lives in a TemplateSettings object recreated in StartProcessingRun, so references never
 * carry over between runs. GetTemplateSettingsForProcessingRun merges it into the base settings.
 */
using System;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
public class AssemblyDirectiveProcessor : DirectiveProcessor
{
		const string DirectiveName = "assembly";
		const string AssemblyNameArgumentName = "name";

        DirectiveProcessorValidator _directiveProcessorValidator;
        ITextTemplatingEngineHost _host;
        TemplateSettings _templateSettings;

        public override void Initialize (ITextTemplatingEngineHost host)
        {
            _host = host;
		}

        public override void StartProcessingRun ()
		{
			base.StartProcessingRun ();
            
            _templateSettings = new TemplateSettings();

			_directiveProcessorValidator = new DirectiveProcessorValidator (_host, typeof (ParameterizedTemplateHost))
			{
				MultipleAllowed = true
			};
			// The name argument is required, and the validator allows the directive to appear any
			// number of times.
			_directiveProcessorValidator.RequiredArgumentNames.Add (AssemblyNameArgumentName);
		}

        public override TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            var settings = base.GetTemplateSettingsForProcessingRun();

            settings.MergeFrom(_templateSettings);

            return settings;
        }

		public override bool IsDirectiveSupported (string directiveName)
		{
			return String.Compare (directiveName, DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public override void ProcessDirective (Directive directive)
		{
			// Both tests must pass, so a directive missing the name argument adds nothing to the
			// list.
			if (IsDirectiveSupported (directive.Name) &&
				_directiveProcessorValidator.ValidateAttributes (DirectiveName, directive.Attributes))
			{
                // For example, %TOOLS%\lib.dll becomes the value of TOOLS followed by \lib.dll. A
                // variable that is not defined is left in the string exactly as written.
                string assemblyName = Environment.ExpandEnvironmentVariables(directive.Attributes[AssemblyNameArgumentName]);

                _templateSettings.Assemblies.Add(assemblyName);
			}
		}
	}
}
