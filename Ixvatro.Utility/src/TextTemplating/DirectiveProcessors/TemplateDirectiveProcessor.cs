using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.TextTemplating.Engine;
using Parsed = Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    /// <summary>
    /// This is the custom directive processor that handles the template directives for the txt4 templating engine.
    /// </summary>
    public class TemplateDirectiveProcessor : DirectiveProcessor
    {
        #region Constants
        /// <summary>
        /// This is the directive that this directive processor handles.
        /// </summary>
        public const string DirectiveName = "template";

        /// <summary>
        /// This is the name of the programming <see cref="LanguageArgumentName" /> argument.
        /// </summary>
        /// <example>
        /// The C# code "language" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template language="C#" #&gt;
        /// </code>
        /// </example>
        public const string LanguageArgumentName = "language";

        /// <summary>
        /// This is the name of the <see cref="DebugArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The String "debug" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template debug="true" #&gt;
        /// </code>
        /// </example>
        public const string DebugArgumentName = "debug";

        /// <summary>
        /// This is the name of the <see cref="InheritsArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "inherits" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template inherits="HelloWorldTemplate" #&gt;
        /// </code>
        /// </example>
        public const string InheritsArgumentName = "inherits";

        /// <summary>
        /// This is the name of the <see cref="CultureArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "culture" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template culture="en-US" #&gt;
        /// </code>
        /// </example>
        public const string CultureArgumentName = "culture";

        /// <summary>
        /// This is the name of the <see cref="HostSpecificArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "hostspecific" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template hostspecific="true" #&gt;
        /// </code>
        /// </example>
        public const string HostSpecificArgumentName = "hostspecific";

        /// <summary>
        /// This is the name of the <see cref="MergeModeArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "mergemode" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template mergemode="hostspecific" #&gt;
        /// </code>
        /// </example>
        public const string MergeModeArgumentName = "mergemode";

        /// <summary>
        /// This is the name of the <see cref="TierArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "tier" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template tier="2" #&gt;
        /// </code>
        /// </example>
        public const string TierArgumentName = "tier";

        /// <summary>
        /// This is the name of the <see cref="AddToHeadOfCollectionsArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "addtoheadofcollections" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template addtoheadofcollections="true" #&gt;
        /// </code>
        /// </example>
        public const string AddToHeadOfCollectionsArgumentName = "addtoheadofcollections";

        /// <summary>
        /// This is the name of the <see cref="AutomaticallyCreatePathsArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "automaticallycreatepaths" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template automaticallycreatepaths="true" #&gt;
        /// </code>
        /// </example>
        public const string AutomaticallyCreatePathsArgumentName = "automaticallycreatepaths";

        /// <summary>
        /// This is the name of the <see cref="DesignerBimlPathArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "designerbimlpath" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template designerbimlpath="helloworld.biml" #&gt;
        /// </code>
        /// </example>
        public const string DesignerBimlPathArgumentName = "designerbimlpath";

        /// <summary>
        /// This is the name of the <see cref="IncludeGlobalsArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "includeglobals" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template includeglobals="Always" #&gt;
        /// </code>
        /// </example>
        public const string IncludeGlobalsArgumentName = "includeglobals";

        /// <summary>
        /// This is the name of the <see cref="OptionStrictArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "optionstrict" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template optionstrict="true" #&gt;
        /// </code>
        /// </example>
        public const string OptionStrictArgumentName = "optionstrict";

        /// <summary>
        /// This is the name of the <see cref="OptionExplicitArgumentName" /> argument of the template directive.
        /// </summary>
        /// <example>
        /// The string "optionexplicit" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ template optionexplicit="true" #&gt;
        /// </code>
        /// </example>
        public const string OptionExplicitArgumentName = "optionexplicit";
        #endregion Constants

        #region Fields
        /// <summary>
        /// This is the directive processor validator.
        /// </summary>
        private DirectiveProcessorValidator _directiveProcessorValidator;

        /// <summary>
        /// This is the host.
        /// </summary>
        private ITextTemplatingEngineHost _host;

        /// <summary>
        /// This is the template settings.
        /// </summary>
        private TemplateSettings _templateSettings;
        #endregion Fields

        #region Private Methods
        
        /// <summary>
        /// This is the get language method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "These must be lower-case")]
        private string GetLanguage(IDictionary<string, string> arguments)
        {
            // Only the eight listed spellings are accepted, compared case-sensitively, so "c#" or
            // "CSharp" is logged as an error and gives null. A null result leaves the run's
            // Language untouched in ProcessDirective, so whatever language is already set stays in
            // force.
            if (arguments.ContainsKey(LanguageArgumentName))
            {
                string language = arguments[LanguageArgumentName];
                if ((language != "C#") && (language != "VB") && (language != "C#v4.0") && (language != "VBv4.0") && (language != "C#v3.5") && (language != "VBv3.5") && (language != "C#v2.0") && (language != "VBv2.0"))
                {
                    _directiveProcessorValidator.LogError("Template directive has an invalid value for the 'language' argument.  Acceptable values are 'C#', 'VB, 'C#v2.0', 'VBv2.0', 'C#v3.5', 'VBv3.5', 'C#v4.0', and 'VBv4.0'.  The supplied value was: {0}", language);
                }
                else
                {
                    return language;
                }
            }

            // This is reached both when the argument is absent and when its value was rejected
            // above.
            return null;
        }
        
        /// <summary>
        /// This is the get inherits method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private static string GetInherits(IDictionary<string, string> arguments)
        {
            // The value is returned verbatim. An empty or whitespace value is returned as well,
            // and ProcessDirective then ignores it.
            if (arguments.ContainsKey(InheritsArgumentName))
            {
                return arguments[InheritsArgumentName];
            }

            return null;
        }

        /// <summary>
        /// This is the get culture method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private CultureInfo GetCulture(IDictionary<string, string> arguments)
        {
            // Returns null when the argument is absent or names no known culture. ProcessDirective
            // then keeps the existing culture.
            string cultureName;
            if (arguments.TryGetValue(CultureArgumentName, out cultureName))
            {
                try
                {
                    // An unknown name throws CultureNotFoundException, which derives from
                    // ArgumentException and is caught below.
                    return CultureInfo.GetCultureInfo(cultureName);
                }
                catch (ArgumentException)
                {
                    _directiveProcessorValidator.LogError("Template directive has a invalid value for the 'culture' argument: {0}", cultureName);
                }
            }

            return null;
        }

        /// <summary>
        /// This is the get debug method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetDebug(IDictionary<string, string> arguments)
        {
            // bool.TryParse accepts "true" or "false" in any case, with surrounding white space.
            // Any other value, such as "1" or "yes", is logged.
            string debugValue;
            if (arguments.TryGetValue(DebugArgumentName, out debugValue))
            {
                bool debug;
                if (!bool.TryParse(debugValue, out debug))
                {
                    _directiveProcessorValidator.LogError("Unrecognized debug parameter value: {0}", debugValue);
                }

                // On a failed parse TryParse leaves debug false, so an unrecognized value logs an
                // error and still turns debugging off.
                return debug;
            }

            return false;
        }

        /// <summary>
        /// This is the get host specific method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetHostSpecific(IDictionary<string, string> arguments)
        {
            // This follows the same rules as GetDebug: an unrecognized value is logged and read as
            // false, and an absent argument also gives false.
            string hostSpecificValue;
            if (arguments.TryGetValue(HostSpecificArgumentName, out hostSpecificValue))
            {
                bool hostSpecific;
                if (!bool.TryParse(hostSpecificValue, out hostSpecific))
                {
                    _directiveProcessorValidator.LogError("Unrecognized hostspecific parameter value: {0}", hostSpecificValue);
                }

                return hostSpecific;
            }

            return false;
        }

        /// <summary>
        /// This is the get merge mode method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private MergeMode GetMergeMode(IDictionary<string, string> arguments)
        {
            // The argument is indexed directly, so the key must be present. ProcessDirective only
            // calls this after a ContainsKey check.
            MergeMode mergeMode;
            if (!EnumChecker.TryParse<MergeMode>(arguments[MergeModeArgumentName], true, out mergeMode))
            {
                _directiveProcessorValidator.LogError("Unrecognized mergemode parameter value: {0}", arguments[MergeModeArgumentName]);
            }

            return mergeMode;
        }

        /// <summary>
        /// This is the get tier method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private int GetTier(IDictionary<string, string> arguments)
        {
            // The argument is indexed directly, so the key must be present; ProcessDirective
            // checks first. int.TryParse uses the current culture and sets tier to 0 on failure,
            // so "two" or "2.5" logs an error and gives tier 0.
            int tier;
            if (!int.TryParse(arguments[TierArgumentName], out tier))
            {
                _directiveProcessorValidator.LogError("Tier must be an integer value.  The specified value is invalid: {0}", arguments[TierArgumentName]);
            }

            return tier;
        }

        /// <summary>
        /// This is the get add to head of collections method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetAddToHeadOfCollections(IDictionary<string, string> arguments)
        {
            // An unrecognized value is logged and read as false, the same as when the argument is
            // absent.
            string addToHeadOfCollectionsValue;
            if (arguments.TryGetValue(AddToHeadOfCollectionsArgumentName, out addToHeadOfCollectionsValue))
            {
                bool addToHeadOfCollections;
                if (!bool.TryParse(addToHeadOfCollectionsValue, out addToHeadOfCollections))
                {
                    _directiveProcessorValidator.LogError("Unrecognized addtoheadofcollections parameter value: {0}", addToHeadOfCollectionsValue);
                }

                return addToHeadOfCollections;
            }

            return false;
        }

        /// <summary>
        /// This is the get automatically create paths method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetAutomaticallyCreatePaths(IDictionary<string, string> arguments)
        {
            // An unrecognized value is logged and read as false, the same as when the argument is
            // absent.
            string pathValue;
            if (arguments.TryGetValue(AutomaticallyCreatePathsArgumentName, out pathValue))
            {
                bool createPath;
                if (!bool.TryParse(pathValue, out createPath))
                {
                    _directiveProcessorValidator.LogError("Unrecognized automaticallycreatepaths parameter value: {0}", pathValue);
                }

                return createPath;
            }

            return false;
        }

        /// <summary>
        /// This is the get designer buml path method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private static string GetDesignerBimlPath(IDictionary<string, string> arguments)
        {
            // Unlike language and inherits, ProcessDirective assigns this result even when it is
            // empty, so designerbimlpath="" sets the path to an empty string.
            if (arguments.ContainsKey(DesignerBimlPathArgumentName))
            {
                return arguments[DesignerBimlPathArgumentName];
            }

            return null;
        }

        /// <summary>
        /// This is the get include globals method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private TemplateIncludeGlobals GetIncludeGlobals(IDictionary<string, string> arguments)
        {
            // The argument is indexed directly, so the key must be present. ProcessDirective
            // checks for it before calling.
            string includeGlobalsValue = arguments[IncludeGlobalsArgumentName];
            TemplateIncludeGlobals ret;
            if (!EnumChecker.TryParse<TemplateIncludeGlobals>(includeGlobalsValue, true, out ret))
            {
                _directiveProcessorValidator.LogError("Unrecognized includeglobals parameter value: {0}", includeGlobalsValue);
            }

            return ret;
        }

        /// <summary>
        /// This is the get option strict method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetOptionStrict(IDictionary<string, string> arguments)
        {
            // An unrecognized value is logged and read as false, the same as when the argument is
            // absent.
            string optionStrictValue;
            if (arguments.TryGetValue(OptionStrictArgumentName, out optionStrictValue))
            {
                bool optionStrict;
                if (!bool.TryParse(optionStrictValue, out optionStrict))
                {
                    _directiveProcessorValidator.LogError("Unrecognized optionstrict parameter value: {0}", optionStrictValue);
                }

                return optionStrict;
            }

            return false;
        }

        /// <summary>
        /// This is the get option explicit method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetOptionExplicit(IDictionary<string, string> arguments)
        {
            // An unrecognized value is logged and read as false, the same as when the argument is
            // absent.
            string optionExplicitValue;
            if (arguments.TryGetValue(OptionExplicitArgumentName, out optionExplicitValue))
            {
                bool optionExplicit;
                if (!bool.TryParse(optionExplicitValue, out optionExplicit))
                {
                    _directiveProcessorValidator.LogError("Unrecognized optionexplicit parameter value: {0}", optionExplicitValue);
                }

                return optionExplicit;
            }

            return false;
        }
        #endregion Private Methods

        #region Public Methods
        
        /// <summary>
        /// This is the extract include globals setting method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        /// <returns>This is the return value.</returns>
        public static TemplateIncludeGlobals? ExtractIncludeGlobalsSetting(Parsed.Directive directive)
        {
            // This runs before any processor or validator exists, so it cannot log anything. An
            // unparsable value is skipped silently here and only reported later by
            // GetIncludeGlobals. It also returns null for non-template directives and when the
            // argument is missing.
            TemplateIncludeGlobals includeGlobalsValue;
            if (TemplateDirectiveProcessor.IsTemplateDirective(directive.Name) && directive.Attributes.ContainsKey(IncludeGlobalsArgumentName) && EnumChecker.TryParse<TemplateIncludeGlobals>(directive.Attributes[IncludeGlobalsArgumentName], true, out includeGlobalsValue))
            {
                return includeGlobalsValue;
            }

            return null;
        }

        /// <summary>
        /// This is the is template directive method.
        /// </summary>
        /// <param name="directiveName">This is the directive name parameter.</param>
        /// <returns>This is the return value.</returns>
        private static bool IsTemplateDirective(string directiveName)
        {
            // The comparison is ordinal and ignores case, so "Template" and "TEMPLATE" are handled
            // as well.
            return string.Compare(directiveName, TemplateDirectiveProcessor.DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// This is the initialize method.
        /// </summary>
        /// <param name="host">This is the host parameter.</param>
        public override void Initialize(ITextTemplatingEngineHost host)
        {
            // This only stores the host. StartProcessingRun hands _host to the validator, so this
            // call must come first; the manager calls the two in that order.
            _host = host;
        }

        /// <summary>
        /// This is the start processing run method.
        /// </summary>
        public override void StartProcessingRun()
        {
            base.StartProcessingRun();

            // Each run starts from empty settings, so values from an earlier run are never carried
            // over.
            _templateSettings = new TemplateSettings();

            // The validator is rebuilt for every run. MultipleAllowed is false here, while the
            // property processor sets it to true.
            _directiveProcessorValidator = new DirectiveProcessorValidator(_host, typeof(Hosts.ParameterizedTemplateHost))
                                               {
                                                   MultipleAllowed = false
                                               };

            // Every argument is optional, so a bare template directive is accepted and changes no
            // setting.
            _directiveProcessorValidator.OptionalArgumentNames.Add(LanguageArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(DebugArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(InheritsArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(CultureArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(HostSpecificArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(MergeModeArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(TierArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(AddToHeadOfCollectionsArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(AutomaticallyCreatePathsArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(DesignerBimlPathArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(IncludeGlobalsArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(OptionStrictArgumentName);
            _directiveProcessorValidator.OptionalArgumentNames.Add(OptionExplicitArgumentName);
        }
        
        /// <summary>
        /// This is the get template settings for processing run method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public override TemplateSettings GetTemplateSettingsForProcessingRun()
        {
            // The base returns a new object on each call, and this run's values are merged into
            // it, so callers never receive _templateSettings itself.
            TemplateSettings ret = base.GetTemplateSettingsForProcessingRun();
            ret.MergeFrom(_templateSettings);
            return ret;
        }

        /// <summary>
        /// This is the is directive supported method.
        /// </summary>
        /// <param name="directiveName">This is the directive name parameter.</param>
        /// <returns>This is the return value.</returns>
        public override bool IsDirectiveSupported(string directiveName)
        {
            return IsTemplateDirective(directiveName);
        }

        /// <summary>
        /// This is the process directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        public override void ProcessDirective(Parsed.Directive directive)
        {
            // A directive that fails validation is ignored as a whole. None of its settings are
            // applied, not even the valid ones.
            if (IsDirectiveSupported(directive.Name) && _directiveProcessorValidator.ValidateAttributes(DirectiveName, directive.Attributes))
            {
                // Language, inherits and culture are applied only when they give a usable value,
                // so a rejected or blank value keeps the prior setting.
                string language = GetLanguage(directive.Attributes);
                if (!StringChecker.IsNullOrWhiteSpace(language))
                {
                    _templateSettings.Language = language;
                }

                string inherits = GetInherits(directive.Attributes);
                if (!StringChecker.IsNullOrWhiteSpace(inherits))
                {
                    _templateSettings.Inherits = inherits;
                }

                CultureInfo culture = GetCulture(directive.Attributes);
                if (culture != null)
                {
                    _templateSettings.Culture = culture;
                }

                // The remaining settings are assigned whenever their argument is present, even
                // when the value failed to parse. An invalid value therefore replaces a prior
                // setting with the parser's fallback, such as false or tier 0. These ContainsKey
                // checks also guard GetMergeMode, GetTier and GetIncludeGlobals, which index the
                // dictionary directly.
                if (directive.Attributes.ContainsKey(DebugArgumentName))
                {
                    _templateSettings.Debug = GetDebug(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(MergeModeArgumentName))
                {
                    _templateSettings.MergeMode = GetMergeMode(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(TierArgumentName))
                {
                    _templateSettings.Tier = GetTier(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(AddToHeadOfCollectionsArgumentName))
                {
                    _templateSettings.AddToHeadOfCollections = GetAddToHeadOfCollections(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(AutomaticallyCreatePathsArgumentName))
                {
                    _templateSettings.AutomaticallyCreatePaths = GetAutomaticallyCreatePaths(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(DesignerBimlPathArgumentName))
                {
                    _templateSettings.DesignerBimlPath = GetDesignerBimlPath(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(IncludeGlobalsArgumentName))
                {
                    _templateSettings.IncludeGlobals = GetIncludeGlobals(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(OptionStrictArgumentName))
                {
                    _templateSettings.OptionStrict = GetOptionStrict(directive.Attributes);
                }

                if (directive.Attributes.ContainsKey(OptionExplicitArgumentName))
                {
                    _templateSettings.OptionExplicit = GetOptionExplicit(directive.Attributes);
                }
            }
        }
        #endregion Public Methods
    }
}
