/*
 * Checks the arguments of one kind of directive across all its occurrences in a template and
 * reports problems to the host as compiler errors or warnings. Callers first fill the required,
 * optional and unique-valued argument name lists and set MultipleAllowed. They then call
 * ValidateAttributes once for each occurrence. The instance remembers earlier values and whether
 * an occurrence was already seen, so the same validator must be reused for every occurrence of a
 * directive. ValidateRequiredProperties separately checks that the host has the expected type.
 */
using Ixvatro.Utility.Validation;
using Ixvatro.Utility.TextTemplating.DirectiveProcessors;
using Ixvatro.Utility.TextTemplating.Hosts;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Ixvatro.Utility.TextTemplating.Engine
{
    public class DirectiveProcessorValidator : IReporter
    {
        public ITextTemplatingEngineHost Host { get; private set; }
        public Type RequiredHostType { get; private set; }
        /// <summary>
        /// When false, the second and every later ValidateAttributes call report an error.
        /// </summary>
        public Boolean MultipleAllowed { get; set; }
        public Collection<String> RequiredHostPropertyNames { get; private set; }
        public Collection<String> RequiredArgumentNames { get; private set; }
        public Collection<String> OptionalArgumentNames { get; private set; }
        /// <summary>
        /// Arguments whose values must differ across all occurrences checked by this instance.
        /// </summary>
        public Collection<String> ArgumentNamesWithUniqueValues { get; private set; }

        /// <summary>
        /// Set by the first ValidateAttributes call, whether or not that call passed.
        /// </summary>
        private Boolean _directiveAlreadyProcessed;
        /// <summary>
        /// For each unique-valued argument name, every value seen so far, duplicates included.
        /// </summary>
        private readonly Dictionary<string, List<string>> _argumentNameValues;

        private ParameterizedTemplateHost ParameterizedTemplateHost
        {
            get
            {
                return this.Host as ParameterizedTemplateHost;
            }
        }

        public DirectiveProcessorValidator(ITextTemplatingEngineHost host, Type requiredHostType)
        {
            this.Host = host;
            this.RequiredHostType = requiredHostType;
            this.RequiredHostPropertyNames = new Collection<string>();
            this.RequiredArgumentNames = new Collection<string>();
            this.OptionalArgumentNames = new Collection<string>();
            this.ArgumentNamesWithUniqueValues = new Collection<string>();
            _argumentNameValues = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Runs every check without stopping at the first failure, so all problems are logged, and
        /// returns true only if none was found. Example: with required {name} and optional {type},
        /// the arguments {type, size} log a missing name and an unrecognized size, and the call
        /// returns false.
        /// </summary>
        public Boolean ValidateAttributes(string directiveName, IDictionary<string, string> arguments)
        {
            Boolean isInvalid = false;

            foreach (var requiredArgName in this.RequiredArgumentNames)
            {
                if (!arguments.ContainsKey(requiredArgName))
                {
                    this.LogError("'{0}' directive is missing the required argument: {1}", directiveName, requiredArgName);
                    isInvalid = true;
                }
            }

            foreach (var argName in arguments.Keys)
            {
                // An argument counts as recognized only if it is listed as required or optional; a
                // name that appears only in ArgumentNamesWithUniqueValues is still reported as
                // unrecognized.
                if (!this.RequiredArgumentNames.Contains(argName) && !this.OptionalArgumentNames.Contains(argName))
                {
                    this.LogError("'{0}' directive has the unrecognized argument: {1}", directiveName, argName);
                    isInvalid = true;
                }
            }

            foreach (var argName in this.ArgumentNamesWithUniqueValues)
            {
                if (arguments.ContainsKey(argName))
                {
                    if (!_argumentNameValues.ContainsKey(argName))
                    {
                        _argumentNameValues.Add(argName, new List<string>());
                    }

                    string value = arguments[argName];
                    // List.Contains compares strings ordinally and case-sensitively, so "A" and
                    // "a" count as different values.
                    if (_argumentNameValues[argName].Contains(value))
                    {
                        this.LogError("'{0}' directive defines a duplicate argument: {1} = {2}", directiveName, argName, value);
                        isInvalid = true;
                    }
                    // The value is recorded even when it is a duplicate, so a third identical
                    // value is reported again.
                    _argumentNameValues[argName].Add(value);
                }
            }

            if (!this.MultipleAllowed && _directiveAlreadyProcessed)
            {
                this.LogError("Multiple '{0}' directives cannot be specified.", directiveName);
                isInvalid = true;
            }

            // The flag is set after the check, so the first occurrence never triggers the
            // multiple-directive error.
            _directiveAlreadyProcessed = true;
            return !isInvalid;
        }

        public Boolean ValidateRequiredProperties()
        {
            // Passes when the host's runtime type is the required type, derives from it or
            // implements it.
            if (!this.RequiredHostType.IsAssignableFrom(this.Host.GetType()))
            {
                this.LogError("Template host must be of type LoweringTemplateHost to use the Merge directive processor.  Host was instead of type: {0}", this.Host.GetType().ToString());
                return false;
            }

            return true;
        }

        public void LogError(string errorText, params object[] args)
        {
            // The text is formatted with the current culture and the error is tagged with the
            // host's template file; no line or column is set.
            var error = new CompilerError()
            {
                ErrorText = String.Format(CultureInfo.CurrentCulture, errorText, args),
                FileName =  this.Host.TemplateFile 
            };

            this.Host.LogError(error);
        }

        public void LogWarning(string errorText, params object[] args)
        {
            var error = new CompilerError()
            {
                ErrorText = String.Format(CultureInfo.CurrentCulture, errorText, args),
                IsWarning = true,
                FileName = this.Host.TemplateFile
            };

            // Warnings are sent through the host's LogError as well and differ only by IsWarning.
            this.Host.LogError(error);
        }

        public void ReportError(string fileName, string filePath, int line, int offset, Exception exception, String message, String recommendation)
        {
            // File name, line, offset, message and recommendation are folded into one error text,
            // while the error's FileName still comes from the host.
            this.LogError("{0} ({1}, {2}): {3} - {4}", fileName, line, offset, message, recommendation);
        }
    }
}
