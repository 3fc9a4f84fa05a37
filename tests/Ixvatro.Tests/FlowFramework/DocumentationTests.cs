/*
 * Parses a settings configuration with one string setting and writes its documentation page
 * through a DocumenterConfiguration whose emit delegate builds the page from a minimal HTML
 * template. The nested label provider labels a setting by its name and places its page at that
 * name plus .html, so the Server setting lands in Server.html under the documentation root. The
 * test then reads that file and checks its title, its property header and the escaped value.
 */
using System.IO;
using Ixvatro.Flow.FlowFramework.Documentation;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Settings;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class DocumentationTests
    {
        /// <summary>
        /// Casts each item to SettingBase, so it serves setting items only; icon, summary and link
        /// return empty strings, and the root-relative overload ignores its flag.
        /// </summary>
        private class LabelProvider : ILabelProvider
        {
            public string GetLabel(IFrameworkItem frameworkItem) { return ((SettingBase)frameworkItem).Name; }
            public string GetRelativeDocumentationPath(IFrameworkItem frameworkItem) { return GetLabel(frameworkItem) + ".html"; }
            public string GetRelativeDocumentationPath(IFrameworkItem frameworkItem, bool startingFromRoot) { return GetRelativeDocumentationPath(frameworkItem); }
            public string GetRelativeIconPath(IFrameworkItem frameworkItem) { return string.Empty; }
            public string GetIconHtml(IFrameworkItem frameworkItem) { return string.Empty; }
            public string GetDocumentationSummary(IFrameworkItem referencingItem) { return string.Empty; }
            public string GetDocumentationLink(IFrameworkItem frameworkItem) { return string.Empty; }
        }

        [Fact]
        public void WritesAnHtmlPageForAParsedItem()
        {
            var root = (Configuration)AstParser.Parse(
                "<Configuration xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"><Settings><StringSetting Name=\"Server\">db&amp;01</StringSetting></Settings></Configuration>",
                "http://schemas.ixvatro.com/Settings.xsd", typeof(Configuration), true);
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var templatePath = Path.GetTempFileName();
            File.WriteAllText(templatePath, "<html><head><title></title></head><body><!-- BimlDocumentationTarget --></body></html>");

            // For each item the delegate resolves the item's relative page path against the
            // documentation root, emits a page titled with its label whose body lists all its
            // properties under a Properties group, and writes it there.
            var documenter = new DocumenterConfiguration(root, new LabelProvider(), null, typeof(Configuration).Assembly,
                (configuration, item) => DocumenterConfiguration.WriteFile(
                    configuration.GetAbsolutePath(configuration.LabelProvider.GetRelativeDocumentationPath(item)),
                    CommonDocumentation.EmitPage(configuration, configuration.LabelProvider.GetLabel(item), AllPropertiesEmitter.Emit(item, "Properties", configuration), false, "../images/")))
            {
                DocumentationRootPath = directory,
                TemplatePath = templatePath,
            };
            // Registers the single setting, whose page EmitAll then writes as Server.html.
            documenter.Register(root.Settings[0]);
            documenter.EmitAll();

            var html = File.ReadAllText(Path.Combine(directory, "Server.html"));
            Assert.Contains("<title>Server</title>", html);
            Assert.Contains("<div class=\"PropertyGroupHeader\">Properties</div>", html);
            // The property's value is shown escaped in the default column.
            Assert.Contains("db&amp;01", html);
        }
    }
}
