/*
 * Reads a global directive's optional location, order, scope, active and applytocallbimlscript
 * arguments into the public properties. Each value is parsed on its own, and a missing or
 * unparsable value falls back to a fixed default instead of failing, so one bad argument does not
 * disturb the others. The properties are written only when the directive name matches and
 * ValidateAttributes accepts the arguments. Otherwise they keep what an earlier accepted directive
 * set, because StartProcessingRun does not reset them. Before any accepted directive they hold the
 * type defaults (0, false and the enums' zero values) rather than the fallbacks chosen below.
 */
using System;
using Ixvatro.Utility.TextTemplating.Engine;
using Ixvatro.Utility.TextTemplating.Hosts;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    public partial class GlobalDirectiveProcessor: DirectiveProcessor
    {
        public const string DirectiveName = "global";

		public const string LocationArgumentName = "location";

		public const string OrderArgumentName = "order";
		
		public const string ScopeArgumentName = "scope";

		public const string ActiveArgumentName = "active";

		public const string ApplyToCallBimlScriptArgumentName = "applytocallbimlscript";

		/// <summary>
		/// Written only inside ProcessDirective, which keeps all five properties consistent with a
		/// single accepted directive.
		/// </summary>
		public GlobalIncludeLocation Location { get; private set; }

		public int Order { get; private set; }

		public GlobalIncludeScope Scope { get; private set; }

		public bool ApplyToCallBimlScript { get; private set; }

		public bool Active { get; private set; }

		DirectiveProcessorValidator _directiveProcessorValidator;

        ITextTemplatingEngineHost _host;

        public override void Initialize(ITextTemplatingEngineHost host)
        {
            _host = host;
        }

        public override void StartProcessingRun()
        {
			base.StartProcessingRun();

			// All five arguments are optional and the directive may appear repeatedly.
			_directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof(ParameterizedTemplateHost))
            {
				MultipleAllowed = true
            };
			_directiveProcessorValidator.OptionalArgumentNames.Add(LocationArgumentName);
			_directiveProcessorValidator.OptionalArgumentNames.Add(OrderArgumentName);
			_directiveProcessorValidator.OptionalArgumentNames.Add(ScopeArgumentName);
			_directiveProcessorValidator.OptionalArgumentNames.Add(ActiveArgumentName);
			_directiveProcessorValidator.OptionalArgumentNames.Add(ApplyToCallBimlScriptArgumentName);
		}

        public override bool IsDirectiveSupported(string directiveName)
        {
            return String.Compare(directiveName, DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override void ProcessDirective(Directive directive)
        {
            if (IsDirectiveSupported(directive.Name) &&
				ValidateAttributes(directive.Attributes))
            {
                // The five getters are independent of each other, so their order here does not
                // matter.
                Location = GetLocation(directive);
				Order = GetOrder(directive);
				Scope = GetScope(directive);
				Active = GetActive(directive);
				ApplyToCallBimlScript = GetApplyToCallBimlScript(directive);
			}
        }

		GlobalIncludeLocation GetLocation(Directive directive)
        {
            // Parsing ignores case, so "top" and "TOP" both match Top. Enum.TryParse also accepts
            // numeric strings, so "7" succeeds even if no member has that value.
            if (directive.Attributes.TryGetValue(LocationArgumentName, out string locationString) &&
                Enum.TryParse(locationString, true, out GlobalIncludeLocation location))
            {
                return location;
            }
			// The fallback applies both when the argument is absent and when it does not parse.
			return GlobalIncludeLocation.Top;
        }

		int GetOrder(Directive directive)
        {
			// Non-numeric text such as "first" and values outside the Int32 range such as
			// "3000000000" both give the default 1. Negative values like "-2" are accepted.
			if (directive.Attributes.TryGetValue(OrderArgumentName, out string orderString) &&
				int.TryParse(orderString, out int order))
            {
                return order;
            }
			return 1;
        }

		GlobalIncludeScope GetScope(Directive directive)
        {
			// Uses the same case-insensitive parsing as GetLocation, with Global as the fallback.
			if (directive.Attributes.TryGetValue(ScopeArgumentName, out string scopeString) &&
				Enum.TryParse(scopeString, true, out GlobalIncludeScope scope))
            {
                return scope;
            }
			return GlobalIncludeScope.Global;
        }

		bool GetActive(Directive directive)
        {
			// bool.TryParse accepts only true or false, in any case and with surrounding spaces
			// allowed. "yes" or "1" falls back to true, so a directive stays active unless it says
			// false.
			if (directive.Attributes.TryGetValue(ActiveArgumentName, out var activeString) &&
                bool.TryParse(activeString, out var active))
            {
                return active;
            }

			return true;
        }

		bool GetApplyToCallBimlScript(Directive directive)
        {
			// Parsed the same way as GetActive, and likewise defaults to true when the argument is
			// absent or unparsable.
			if (directive.Attributes.TryGetValue(ApplyToCallBimlScriptArgumentName, out var applyToCallBimlScriptString) &&
                bool.TryParse(applyToCallBimlScriptString, out var applyToCallBimlScript))
            {
                return applyToCallBimlScript;
            }

			return true;
		}
	}
}
