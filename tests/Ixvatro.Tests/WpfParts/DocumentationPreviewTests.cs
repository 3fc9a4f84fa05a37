/*
 * Publishes a model of two tables as the current model, then expands a BimlScript template over it
 * through a schema graph profile and compares the JSON text that comes back. The template loops
 * over the tables and writes a comma after each table except the last, so two tables give
 * "[{...},{...}]".
 */
using System.IO;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.BimlStudio.ViewModels.Documentation;
using Ixvatro.BimlStudio.ViewModels.ProjectView;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Languages.Biml;
using Xunit;

namespace Ixvatro.Tests.WpfParts
{
    /// <summary>
    /// 005: the documentation previews send the JSON their BimlScript templates expand to over the open project.
    /// </summary>
    [Collection("AstEngineViewModel")]
    public class DocumentationPreviewTests
    {
        [Fact]
        public void ProjectSchemaGraphProfileExpandsItsBimlScriptOverTheProject()
        {
            var rootNode = new AstRootNode(null);
            var unboundReferences = new UnboundReferences();
            var bimlFile = new BimlFile(XmlIRDocumentType.Source)
            {
                StaticText = @"<Biml xmlns=""http://schemas.ixvatro.com/biml.xsd""><Tables><Table Name=""Customer"" /><Table Name=""Order"" /></Tables></Biml>",
                FilePath = "PLACEHOLDER"
            };
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            // The model is published before the profile is expanded, and the expected JSON lists
            // exactly its two tables.
            AstEngineViewModel.GetInstance().AstRootNode = rootNode;
            var template = new BimlFile(XmlIRDocumentType.Source)
            {
                StaticText = @"[<# foreach (var table in RootNode.Tables) { #>{ ""name"": ""<#= table.Name #>"" }<#= table == RootNode.Tables[RootNode.Tables.Count - 1] ? """" : "","" #><# } #>]",
                FilePath = Path.Combine(Path.GetTempPath(), "Tables.schemagraph.bimldoc")
            };

            string json = SchemaProfileHelpers.GetJsonForProfile(new SchemaGraphProfile(1, "Tables", new TemplateViewModel(template, null), null));

            Assert.Equal(@"[{ ""name"": ""Customer"" },{ ""name"": ""Order"" }]", json);
        }
    }
}
