/*
 * Checks that framework settings XML with one transformer Biml script parses into settings whose
 * script keeps its target type name and exact-match flag. It also checks that writing the settings
 * back out as a Biml fragment gives text that parses again to the same script file path.
 */
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Common;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class FrameworkSettingsTests
    {
        [Fact]
        public void ParsesTransformerBimlScriptsAndWritesThemBack()
        {
            const string xml =
                "<FrameworkSettings xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"><TransformerBimlScripts>" +
                "<TransformerBimlScript Name=\"AddAudit\" TargetTypeName=\"Ixvatro.Model.Table\" TransformerBimlScriptFilePath=\"Audit.biml\" RequiresExactTypeMatch=\"true\" />" +
                "</TransformerBimlScripts></FrameworkSettings>";

            var settings = FrameworkSettingsEngine.ParseFrameworkSettings(xml, new ValidationReporter());

            var script = Assert.Single(settings.TransformerBimlScripts);
            Assert.Equal("Ixvatro.Model.Table", script.TargetTypeName);
            Assert.True(script.RequiresExactTypeMatch);
            // Error reports name the script by where its text comes from.
            Assert.Equal("Audit.biml", script.ToString());

            var builder = new CulturedStringBuilder();
            settings.GetBimlFragment(builder, 0, true);
            // The emitted fragment must itself be valid framework settings XML, so a file path
            // dropped or mangled during emission fails the final assertion.
            var reparsed = FrameworkSettingsEngine.ParseFrameworkSettings(builder.ToString(), new ValidationReporter());
            Assert.Equal("Audit.biml", Assert.Single(reparsed.TransformerBimlScripts).TransformerBimlScriptFilePath);
        }
    }
}
