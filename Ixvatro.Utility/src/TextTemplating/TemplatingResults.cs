using System.CodeDom.Compiler;
using System.Collections.Generic;
using Ixvatro.Utility.TextTemplating.Engine;

namespace Ixvatro.Utility.TextTemplating
{
    /// <summary>
    /// What processing a template gives: the compiled template (null when compilation failed),
    /// the errors and warnings of every step, the properties the template expects and the files
    /// it references.
    /// </summary>
    public class TemplatingResults
    {
        public TemplatingResults()
        {
            this.Errors = new CompilerErrorCollection();
            this.ExpectedProperties = new List<BimlScriptProperty>();
            this.ReferencingFileNames = new List<string>();
        }

        public CompilerErrorCollection Errors { get; private set; }

        public CompiledTemplate CompiledTemplate { get; set; }

        public TemplateSettings Settings { get; set; }

        public IList<BimlScriptProperty> ExpectedProperties { get; set; }

        public IEnumerable<string> ReferencingFileNames { get; set; }

        public bool IsResultGuaranteedUnchanged { get; set; }
    }
}
