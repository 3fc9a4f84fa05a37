using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Ixvatro.Utility.TextTemplating.Engine;
using Parsed = Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating.DirectiveProcessors
{
    /// <summary>
    /// This is the property directive processor.
    /// </summary>
    public class PropertyDirectiveProcessor : DirectiveProcessor
    {
        #region Constants
        /// <summary>
        /// This is the directive name.
        /// </summary>
        public const string DirectiveName = "property";

        /// <summary>
        /// This is the name of the <see cref="PropertyNameArgumentName" /> argument of the parameter directive.
        /// </summary>
        /// <example>
        /// The string "name" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ property name="Email" type="System.String" #&gt;
        /// </code>
        /// </example>
        public const string PropertyNameArgumentName = "name";

        /// <summary>
        /// This is the name of the <see cref="PropertyTypeArgumentName" /> argument of the parameter directive.
        /// </summary>
        /// <example>
        /// The string "type" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ property name="Email" type="System.String" #&gt;
        /// </code>
        /// </example>
        public const string PropertyTypeArgumentName = "type";

        /// <summary>
        /// This is the name of the <see cref="PropertyRequiredArgumentName" /> argument of the template parameter directive.
        /// </summary>
        /// <example>
        /// The string "required" from the following sample would be represented by this constant.
        /// <code>
        /// &lt;#@ property name="Email" type="System.String" required="true" #&gt;
        /// </code>
        /// </example>
        public const string PropertyRequiredArgumentName = "required";
        #endregion Constants

        #region Fields
        /// <summary>
        /// This is the directive processor validator.
        /// </summary>
        private DirectiveProcessorValidator _directiveProcessorValidator;

        /// <summary>
        /// This is the code type member collection.
        /// </summary>
        private CodeTypeMemberCollection _codeTypeMemberCollection;

        /// <summary>
        /// This is the host.
        /// </summary>
        private ITextTemplatingEngineHost _host;
        #endregion Fields

        #region Private Methods
        /// <summary>
        /// This is the get property required method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool GetPropertyRequired(IDictionary<string, string> arguments)
        {
            // This overload passes this run's validator, so unrecognized values are logged.
            return GetPropertyRequired(this._directiveProcessorValidator, arguments);
        }

        /// <summary>
        /// This is the get property required method.
        /// </summary>
        /// <param name="directiveProcessorValidator">This is the directive processor validator.</param>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "directiveProcessorValidator", Justification = "This parameter can be null")]
        public static bool GetPropertyRequired(DirectiveProcessorValidator directiveProcessorValidator, IDictionary<string, string> arguments)
        {
            // A null validator is allowed, and then an unrecognized value is read as false with no
            // error logged. An absent argument also gives false.
            string requiredValue;
            if (arguments.TryGetValue(PropertyRequiredArgumentName, out requiredValue))
            {
                bool required;
                if (!bool.TryParse(requiredValue, out required))
                {
                    if (directiveProcessorValidator != null)
                    {
                        directiveProcessorValidator.LogError("Unrecognized required parameter value: {0}", requiredValue);
                    }
                }

                return required;
            }

            return false;
        }
        #endregion Private Methods

        #region Public Methods
        /// <summary>
        /// This is the initialize method.
        /// </summary>
        /// <param name="host">This is the host parameter.</param>
        public override void Initialize(ITextTemplatingEngineHost host)
        {
            // This only stores the host. StartProcessingRun passes _host to the validator, and
            // ProcessDirective reads the language from it.
            this._host = host;
        }
        
        /// <summary>
        /// This is the start processing run method.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Poorly formed string")]
        public override void StartProcessingRun()
        {
            base.StartProcessingRun();

            // Generated members start empty on every run.
            this._codeTypeMemberCollection = new CodeTypeMemberCollection();

            // MultipleAllowed is true because a template declares one property directive per
            // property. The name and type arguments are required, and required is optional.
            this._directiveProcessorValidator = new DirectiveProcessorValidator(this._host, typeof(Hosts.ParameterizedTemplateHost))
                                               {
                                                   MultipleAllowed = true
                                               };

            this._directiveProcessorValidator.RequiredArgumentNames.Add(PropertyNameArgumentName);
            this._directiveProcessorValidator.RequiredArgumentNames.Add(PropertyTypeArgumentName);
            this._directiveProcessorValidator.OptionalArgumentNames.Add(PropertyRequiredArgumentName);
        }
        
        /// <summary>
        /// This is the get class code type member collection for processing run method.
        /// </summary>
        /// <returns>This is the return value.</returns>
        public override CodeTypeMemberCollection GetClassCodeTypeMemberCollectionForProcessingRun()
        {
            // ValidateRequiredProperties runs here, after every property directive has been
            // processed, so all required names collected in ProcessDirective are known.
            CodeTypeMemberCollection ret = base.GetClassCodeTypeMemberCollectionForProcessingRun();

            // make sure all required properties were found
            this._directiveProcessorValidator.ValidateRequiredProperties();

            ret.AddRange(this._codeTypeMemberCollection);

            return ret;
        }

        /// <summary>
        /// This is the is directive supported method.
        /// </summary>
        /// <param name="directiveName">This is the directive name parameter.</param>
        /// <returns>This is the return value.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "These are case insensitive")]
        public override bool IsDirectiveSupported(string directiveName)
        {
            return string.Compare(directiveName, PropertyDirectiveProcessor.DirectiveName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// This is the process directive method.
        /// </summary>
        /// <param name="directive">This is the directive parameter.</param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "vb", Justification = "Language name.")]
        public override void ProcessDirective(Parsed.Directive directive)
        {
            if (IsDirectiveSupported(directive.Name))
            {
                if (this.ValidateAttributes(directive.Attributes))
                {
                    string propertyName = directive.Attributes[PropertyNameArgumentName];
                    string propertyType = directive.Attributes[PropertyTypeArgumentName];

                    // Required names are collected for the check in
                    // GetClassCodeTypeMemberCollectionForProcessingRun.
                    if (this.GetPropertyRequired(directive.Attributes))
                    {
                        this._directiveProcessorValidator.RequiredHostPropertyNames.Add(propertyName);
                    }

                    // The language is read from the host, not from this processor. It therefore
                    // depends on the manager merging template settings into the host before
                    // non-template directives run. A language that starts with neither "c#" nor
                    // "vb", ignoring case, adds no member.
                    string language = this._host.TemplateSettings.Language;

                    // Null defaults to C#
                    if (language == null || language.StartsWith("c#", StringComparison.OrdinalIgnoreCase))
                    {
                        CodeSnippetTypeMember snippet = new CodeSnippetTypeMember(CreateCSharpPropertyAccessor(propertyType, propertyName));
                        this._codeTypeMemberCollection.Add(snippet);
                    }
                    else if (language.StartsWith("vb", StringComparison.OrdinalIgnoreCase))
                    {
                        CodeSnippetTypeMember snippet = new CodeSnippetTypeMember(CreateVisualBasicPropertyAccessor(propertyType, propertyName));
                        this._codeTypeMemberCollection.Add(snippet);
                    }
                }
            }
        }

        /// <summary>
        /// This is the create c# property accessor method.
        /// </summary>
        /// <param name="propertyType">This is the property type parameter.</param>
        /// <param name="propertyName">This is the property name parameter.</param>
        /// <returns>This is the return value.</returns>
        private static string CreateCSharpPropertyAccessor(string propertyType, string propertyName)
        {
            // Example: type "System.String" and name "Email" give "public System.String Email"
            // with only a get accessor. It casts ProvidedProperties["Email"] to System.String, or
            // throws InvalidOperationException naming Email when the key is missing. Name and type
            // are inserted verbatim. The eight-space indent places the text inside the generated
            // class body.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "        public {0} {1}", propertyType, propertyName));
            builder.AppendLine("        {");
            builder.AppendLine("            get");
            builder.AppendLine("            {");
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "                if (((Ixvatro.Utility.TextTemplating.Hosts.ParameterizedTemplateHost)(this.Host)).ProvidedProperties.ContainsKey(\"{0}\"))", propertyName));
            builder.AppendLine("                {");
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "                    return (({0})(((Ixvatro.Utility.TextTemplating.Hosts.ParameterizedTemplateHost)(this.Host)).ProvidedProperties[\"{1}\"]));", propertyType, propertyName));
            builder.AppendLine("                }");
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "                throw new System.InvalidOperationException(\"The property '{0}' was not supplied by the caller.\");", propertyName));
            builder.AppendLine("            }");
            builder.AppendLine("        }");

            return builder.ToString();
        }

        /// <summary>
        /// This is the create visual basic property accessor method.
        /// </summary>
        /// <param name="propertyType">This is the property type parameter.</param>
        /// <param name="propertyName">This is the property name parameter.</param>
        /// <returns>This is the return value.</returns>
        private static string CreateVisualBasicPropertyAccessor(string propertyType, string propertyName)
        {
            // This is the Visual Basic form of the same accessor. Name "Email" and type
            // "System.String" give "Public ReadOnly Property Email() As System.String", with the
            // same lookup, a CType cast and the same exception.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "        Public ReadOnly Property {0}() As {1}", propertyName, propertyType));
            builder.AppendLine("            Get");
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "                If CType(Me.Host,Ixvatro.Utility.TextTemplating.Hosts.ParameterizedTemplateHost).ProvidedProperties.ContainsKey(\"{0}\") Then", propertyName));
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "                    Return CType(CType(Me.Host,Ixvatro.Utility.TextTemplating.Hosts.ParameterizedTemplateHost).ProvidedProperties(\"{0}\"),{1})", propertyName, propertyType));
            builder.AppendLine("                End If");
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "                Throw New System.InvalidOperationException(\"The property '{0}' was not supplied by the caller.\")", propertyName));
            builder.AppendLine("            End Get");
            builder.AppendLine("        End Property");

            return builder.ToString();
        }

        /// <summary>
        /// This is the validate attributes method.
        /// </summary>
        /// <param name="arguments">This is the arguments parameter.</param>
        /// <returns>This is the return value.</returns>
        private bool ValidateAttributes(IDictionary<string, string> arguments)
        {
            // ret records failure, so the method returns true only when the validator accepts the
            // attributes and any required value parses as a boolean. The required check runs even
            // after validation has failed, so both errors can be logged.
            bool ret = !this._directiveProcessorValidator.ValidateAttributes(DirectiveName, arguments);

            string requiredValue;
            bool required;
            if (arguments.TryGetValue(PropertyRequiredArgumentName, out requiredValue) && !bool.TryParse(requiredValue, out required))
            {
                this._directiveProcessorValidator.LogError("Parameter directive has a non-boolean value for the required argument: {0}", requiredValue);
                ret = true;
            }

            return !ret;
        }
        #endregion Public Methods
    }
}
