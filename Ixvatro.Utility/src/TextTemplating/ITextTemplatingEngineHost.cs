using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Ixvatro.Utility.TextTemplating.Engine.Parsed;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// What the engine, the directive processors and a running template need from the host that
    /// processes a template.
    /// </summary>
    public interface ITextTemplatingEngineHost
    {
        TemplateSettings TemplateSettings { get; }

        string TemplateFile { get; }

        IEnumerable<string> StandardAssemblyReferences { get; }

        IEnumerable<string> StandardImports { get; }

        /// <summary>
        /// Include directives the host adds before and after the template's own directives.
        /// </summary>
        IEnumerable<Directive> GlobalIncludesTop { get; }

        IEnumerable<Directive> GlobalIncludesBottom { get; }

        bool ShouldAddDynamicObjectCodeFiles { get; }

        /// <summary>
        /// Returns the directive processor type for a directive name, or null when there is none.
        /// </summary>
        Type ResolveDirectiveProcessor(string processorName);

        void AddDynamicObjectCodeFiles(string language);

        void LogError(CompilerError compilerError);

        void LogErrors(CompilerErrorCollection errors);

        /// <summary>
        /// Initializes and runs a compiled template and returns its output.
        /// </summary>
        string Run(TextTransformation textTransformation);
    }
}
