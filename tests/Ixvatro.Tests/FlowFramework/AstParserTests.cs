/*
 * Parses a small phase workflow configuration from XML text and checks what the parse gives back:
 * the object tree, the name references collected while parsing, their binding through the
 * configuration's symbol table, the error the validator reports for a name that binds to nothing,
 * and the XML, JSON and consolidated text written from the tree. Each test parses through the
 * Parse helper and then calls ResolveAll itself, so references stay unbound until that call.
 * Re-emitted text is parsed again and bound the same way before it is checked.
 */
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Validation;
using Xunit;

namespace Ixvatro.Tests.FlowFramework
{
    public class AstParserTests
    {
        private const string FlowModelNamespace = "http://schemas.ixvatro.com/FlowModel.xsd";

        /// <summary>
        /// One workflow named Compile with the phases Parse and Emit and one vector from Parse to
        /// Emit; DefaultPhaseWorkflowName, SourcePhaseName and TargetPhaseName are the attributes
        /// that name other items, and the tests bind them after parsing.
        /// </summary>
        private const string Workflow =
            "<PhaseWorkflowConfiguration xmlns=\"" + FlowModelNamespace + "\" DefaultPhaseWorkflowName=\"Compile\">" +
            "<PhaseWorkflows>" +
            "<PhaseWorkflow Name=\"Compile\">" +
            "<Phases><Phase Name=\"Parse\" WorkflowUniqueName=\"Parse\" /><Phase Name=\"Emit\" WorkflowUniqueName=\"Emit\" /></Phases>" +
            "<IRFlowVectors><IRFlowVector SourcePhaseName=\"Parse\" TargetPhaseName=\"Emit\" /></IRFlowVectors>" +
            "</PhaseWorkflow>" +
            "</PhaseWorkflows>" +
            "</PhaseWorkflowConfiguration>";

        /// <summary>
        /// Casts the parser's result to the root type it was asked for; the namespace parameter
        /// lets the round-trip test pass an empty default namespace for text emitted without one.
        /// </summary>
        private static PhaseWorkflowConfiguration Parse(string text, UnboundReferences unboundReferences, string defaultNamespace = FlowModelNamespace)
        {
            return (PhaseWorkflowConfiguration)AstParser.Parse(null, text, defaultNamespace, typeof(PhaseWorkflowConfiguration), unboundReferences, true, null, null);
        }

        [Fact]
        public void ParseBuildsTheTreeAndBindsReferencesThroughTheSymbolTable()
        {
            var unboundReferences = new UnboundReferences();
            var configuration = Parse(Workflow, unboundReferences);

            var workflow = configuration.PhaseWorkflows.Single();
            Assert.Equal("Compile", workflow.Name);
            Assert.Equal(new[] { "Parse", "Emit" }, workflow.Phases.Select(phase => phase.Name));
            // Three references wait before binding, one for each name-valued attribute: the
            // default workflow name and the vector's source and target phase names.
            Assert.Equal(3, unboundReferences.Count);

            // Binding empties the list and sets the referenced objects, so the same-instance
            // checks below hold only after this call.
            unboundReferences.ResolveAll(configuration.SymbolTable);

            Assert.Equal(0, unboundReferences.Count);
            Assert.Same(workflow, configuration.DefaultPhaseWorkflow);
            var vector = workflow.IRFlowVectors.Single();
            Assert.Same(workflow.Phases[0], vector.SourcePhase);
            Assert.Same(workflow.Phases[1], vector.TargetPhase);
            // The scoped name joins the workflow and phase names with a dot: Compile and Parse
            // give Compile.Parse.
            Assert.Equal("Compile.Parse", vector.SourcePhase.ScopedName);
        }

        [Fact]
        public void UnresolvedReferenceIsReportedByTheValidator()
        {
            var unboundReferences = new UnboundReferences();
            // Renaming only the target leaves the default workflow and the source phase bindable,
            // so a single reference stays unresolved and the validator yields a single item.
            var configuration = Parse(Workflow.Replace("TargetPhaseName=\"Emit\"", "TargetPhaseName=\"Missing\""), unboundReferences);
            unboundReferences.ResolveAll(configuration.SymbolTable);
            var reporter = new ValidationReporter();

            UnboundReferencesValidator.Validate(reporter, unboundReferences);

            var item = Assert.Single(reporter.ValidationItems);
            Assert.Equal(Severity.Error, item.Severity);
            Assert.Equal(ValidationCode.ErrorCouldNotResolveReference, item.ValidationCode);
            Assert.Contains("'Missing'", item.Message);
            // A name that cannot be bound leaves the property null instead of throwing.
            Assert.Null(configuration.PhaseWorkflows.Single().IRFlowVectors.Single().TargetPhase);
        }

        [Fact]
        public void EmitAllXmlAndGetJsonGiveTheDocumentBack()
        {
            var unboundReferences = new UnboundReferences();
            var configuration = Parse(Workflow, unboundReferences);
            unboundReferences.ResolveAll(configuration.SymbolTable);

            // EmitAllXml writes a fragment without the default namespace.
            var emitted = configuration.EmitAllXml();
            var reparsedReferences = new UnboundReferences();
            var reparsed = Parse(emitted, reparsedReferences, string.Empty);
            reparsedReferences.ResolveAll(reparsed.SymbolTable);

            // Compares the first emission with the emission of its reparse, so the text must
            // survive a parse and emit unchanged; it is not compared with the Workflow constant.
            Assert.True(XNode.DeepEquals(XElement.Parse(emitted), XElement.Parse(reparsed.EmitAllXml())));
            Assert.Equal("Compile", reparsed.DefaultPhaseWorkflow.Name);
            Assert.Equal("Emit", reparsed.PhaseWorkflows.Single().IRFlowVectors.Single().TargetPhase.Name);

            var json = configuration.GetJson();
            Assert.Contains("\"Compile\"", json);
            Assert.Contains("\"Parse\"", json);
            Assert.Contains("\"Emit\"", json);
        }

        [Fact]
        public void ConsolidatedFileOfRootItemsParsesBack()
        {
            var unboundReferences = new UnboundReferences();
            var configuration = Parse(Workflow, unboundReferences);
            unboundReferences.ResolveAll(configuration.SymbolTable);

            // The consolidated text of the root items is written with the namespace, so it parses
            // back with the default one, and the vector's target binds to the reparsed tree's own
            // second phase.
            var text = XmlEmitter.GetConsolidatedBimlFile(configuration, FlowModelNamespace, configuration.PhaseWorkflows);
            var reparsedReferences = new UnboundReferences();
            var reparsed = Parse(text, reparsedReferences);
            reparsedReferences.ResolveAll(reparsed.SymbolTable);

            var workflow = reparsed.PhaseWorkflows.Single();
            Assert.Equal("Compile", workflow.Name);
            Assert.Same(workflow.Phases[1], workflow.IRFlowVectors.Single().TargetPhase);
        }
    }
}
