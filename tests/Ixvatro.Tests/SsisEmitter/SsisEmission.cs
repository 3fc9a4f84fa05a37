using Ixvatro.Biml.SsisEmitter;
using Ixvatro.Biml.Validator;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Tests.SsisEmitter
{
    internal static class SsisEmission
    {
        /// <summary>
        /// Parses and binds the Biml document, then runs the SSIS emission phase over it into the
        /// folder under project deployment, the way the compiler's workflow does; returns the root.
        /// </summary>
        public static AstRootNode Emit(string biml, SsisVersion version, string folder, ValidationReporter reporter)
        {
            AstRootNode rootNode = Parse(biml);
            var runnableContext = new RunnableContext(reporter);
            var ir = new AstIR(new XmlIR(runnableContext, null), typeof(AstNode), typeof(AstRootNode), runnableContext, null, null) { RootItem = rootNode };
            ir.CompilerSettings["TargetPath"] = folder;
            ir.CompilerSettings["SsisVersion"] = version;
            ir.CompilerSettings["SsisDeploymentModel"] = SsisDeploymentModel.Project;
            new SsisTranslatorPhase("Ssis", runnableContext).Execute(ir);
            return rootNode;
        }

        /// <summary>
        /// Parses and binds the Biml document, then runs the validation phase over it, as the
        /// compiler's workflow does before anything is emitted.
        /// </summary>
        public static void Validate(string biml, ValidationReporter reporter)
        {
            var runnableContext = new RunnableContext(reporter);
            var ir = new AstIR(new XmlIR(runnableContext, null), typeof(AstNode), typeof(AstRootNode), runnableContext, null, null) { RootItem = Parse(biml) };
            new BimlValidatorPhase("Validate", runnableContext).Execute(ir);
        }

        private static AstRootNode Parse(string biml)
        {
            var rootNode = new AstRootNode(null);
            var bimlFile = new BimlFile(XmlIRDocumentType.Source) { StaticText = biml, FilePath = "PLACEHOLDER" };
            var unboundReferences = new UnboundReferences();
            AstParser.ParseDocument(bimlFile, rootNode, unboundReferences, new LanguageSettings(AstNode.BimlXmlNamespace, typeof(AstRootNode)));
            unboundReferences.ResolveAll(rootNode.SymbolTable);
            return rootNode;
        }
    }
}
