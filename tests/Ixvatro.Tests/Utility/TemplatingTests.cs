/*
 * Drives the text-templating engine through DefaultTemplateHost and BatchScriptCompiler. A
 * template string is processed into TemplatingResults, whose Errors are checked and whose
 * CompiledTemplate is run to produce output and TranslatedTextMappings. The Run helpers process
 * every template against one fixed path in a temp directory, so include files written there
 * resolve and reported error file names end in Test.biml. The tests cover tags, directives,
 * compile-error reporting, mapping output positions back to the template, and keeping
 * batch-compiled scripts' errors apart.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Hosts;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    /// <summary>
    /// BimlScript templates run the way 008 runs them: host.ProcessTemplate, then a check of
    /// Errors, then CompiledTemplate.Run.
    /// </summary>
    public class TemplatingTests
    {
        /// <summary>
        /// The directory is shared by all tests and never removed. Directory.CreateDirectory does
        /// nothing when it already exists, so each user simply calls it first.
        /// </summary>
        private static readonly string TemplateDirectory = Path.Combine(Path.GetTempPath(), "IxvatroTemplatingTests");

        private static string Run(string text, out TemplatingResults results, out TranslatedTextMappings mappings, DefaultTemplateHost host = null)
        {
            Directory.CreateDirectory(TemplateDirectory);
            // Test.biml itself is never written; the path only gives the template a location that
            // relative includes are resolved against.
            results = (host ?? new DefaultTemplateHost()).ProcessTemplate(text, Path.Combine(TemplateDirectory, "Test.biml"));
            // Run is called even when compilation failed; the compile-error test shows the output
            // is then null.
            return results.CompiledTemplate.Run(out mappings);
        }

        private static string Run(string text, DefaultTemplateHost host = null)
        {
            string output = Run(text, out var results, out _, host);
            // The assertion message joins every compiler error, so a failing test shows the
            // compiler's own text.
            Assert.False(results.Errors.HasErrors, string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
            return output;
        }

        [Fact]
        public void ExpressionsBlocksAndHelpers_ProduceTheText()
        {
            Assert.Equal("a3b", Run("a<#= 1+2 #>b"));
            // The newline directly after a block tag is dropped, while the one after an expression
            // tag is kept. This yields "x0\nx1\nx2\n" with no leading or trailing blank line.
            Assert.Equal("x0\nx1\nx2\n", Run("<# for (int i = 0; i < 3; i++) { #>\nx<#= i #>\n<# } #>\n"));
            // A class-feature block defines a helper that later expression tags can call.
            Assert.Equal("abab", Run("<#+ string Twice(string s) { return s + s; } #><#= Twice(\"ab\") #>"));
        }

        [Fact]
        public void AssemblyImportAndIncludeDirectives_AreApplied()
        {
            Directory.CreateDirectory(TemplateDirectory);
            // The include file sits beside the Test.biml path, so its bare file name resolves.
            File.WriteAllText(Path.Combine(TemplateDirectory, "Shout.bimlinc"), "<#+ string Shout(string s) { return s.ToUpperInvariant(); } #>");

            // The assembly directive names the assembly that holds Enumerable, and the import
            // makes Max usable without qualification.
            string output = Run(
                "<#@ assembly name=\"" + typeof(Enumerable).Assembly.FullName + "\" #>\n" +
                "<#@ import namespace=\"System.Linq\" #>\n" +
                "<#@ include file=\"Shout.bimlinc\" #>\n" +
                "<#= new[] { 3, 1, 2 }.Max() #><#= Shout(\"hi\") #>");

            Assert.Equal("3HI", output);

            // A bundle argument beside the file is not read, so it is reported, not skipped.
            var results = new DefaultTemplateHost().ProcessTemplate("<#@ include file=\"Shout.bimlinc\" bundle=\"Other\" #>x", Path.Combine(TemplateDirectory, "Test.biml"));
            Assert.Contains(results.Errors.Cast<CompilerError>(), e => e.ErrorText.Contains("'bundle'"));
        }

        [Fact]
        public void PropertyDirective_ReadsTheValueProvidedToTheHost()
        {
            var host = new ParameterizedTemplateHost();
            host.ProvidedProperties["Who"] = "you";

            // The property's value is looked up by name in the host's ProvidedProperties.
            Assert.Equal("Hello you", Run("<#@ property name=\"Who\" type=\"System.String\" #>Hello <#= Who #>", host));
        }

        [Fact]
        public void CompileError_IsReportedAtTheTemplateLine_AndGivesNoOutput()
        {
            // The bad assignment is on the template's second line. The error must point there, not
            // at a line of the generated code.
            string output = Run("<Biml>\n<# int x = \"text\"; #>\n</Biml>", out var results, out _);

            // Single also asserts that there is exactly one non-warning error.
            CompilerError error = results.Errors.Cast<CompilerError>().Single(e => !e.IsWarning);
            Assert.Equal(2, error.Line);
            Assert.EndsWith("Test.biml", error.FileName);
            Assert.Null(output);
        }

        [Fact]
        public void OutputPositions_MapBackToTheTemplate()
        {
            Run("ab\ncd<#= 12345 #>\n<# if (true) { #>xyz\n<# } #>tail", out _, out var mappings);

            // Inside an expression's value: the expression tag.
            Assert.Equal(new TextPosition(2, 3), mappings.GetTextPosition(2, 5));
            // Literal text after a block on the same line: counted on from where the text starts.
            Assert.Equal(new TextPosition(3, 19), mappings.GetTextPosition(3, 2));
            Assert.Equal(new TextPosition(4, 9), mappings.GetTextPosition(4, 2));
        }

        /// <summary>
        /// Serves each resource name as a script: "Broken" does not compile, any other is plain text.
        /// </summary>
        private class ScriptAssembly : Assembly
        {
            public override Stream GetManifestResourceStream(string name)
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(name == "Broken" ? "<# int x = \"text\"; #>" : "text"));
            }
        }

        [Fact]
        public void BatchCompileErrors_GoToTheBatchScript_NotToOneCompiledEarlier()
        {
            // The assembly is never loaded; it only serves as a source of resource streams.
            var assembly = new ScriptAssembly();
            var compiler = new BatchScriptCompiler(null, null);
            // Results for "Plain" are fetched before "Broken" is registered and batch compiled, so
            // the assertions check that Broken's errors stay with Broken.
            TemplatingResults earlier = compiler.GetTemplatingResults(assembly, "Plain", true);
            compiler.RegisterScript(assembly, "Broken");
            compiler.PreCompile();

            Assert.False(earlier.Errors.HasErrors);
            Assert.True(compiler.GetTemplatingResults(assembly, "Broken", false).Errors.HasErrors);
        }
    }
}
