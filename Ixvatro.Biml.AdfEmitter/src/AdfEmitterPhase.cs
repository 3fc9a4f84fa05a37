using System;
using System.IO;
using System.Linq;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Biml.AdfEmitter.Translators.Dataflow;
using Ixvatro.Biml.AdfEmitter.Translators.Datasets;
using Ixvatro.Biml.AdfEmitter.Translators.LinkedServices;
using Ixvatro.Biml.AdfEmitter.Translators.Pipelines;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine.IR;
using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter
{
    /// <summary>
    /// Writes every Data Factory of the Biml as JSON files, one file per resource, in the folder
    /// layout of a Data Factory repository: TargetPath\factory\linkedService, dataset, pipeline
    /// and dataflow. It always returns the input IR unchanged.
    /// </summary>
    [PhaseFriendlyName("AdfEmitterPhase")]
    public class AdfEmitterPhase : BasicPhase
    {
        public AdfEmitterPhase(string workflowUniqueName, RunnableContext runnableContext)
            : this(workflowUniqueName, runnableContext, null) { }

        public AdfEmitterPhase(string workflowUniqueName, RunnableContext runnableContext, string condition)
            : base(workflowUniqueName, runnableContext, condition) { }

        public override string Name => "AdfEmitterPhase";

        public override Type InputIRType => typeof(AstIR);

        public override IIR Execute(IIR predecessorIR)
        {
            // A false condition or a disabled phase passes the IR through without emitting
            // anything.
            if (!EvaluateCondition(predecessorIR) || IsPhaseDisabled(predecessorIR.CompilerSettings))
                return predecessorIR;

            AstIR ir = predecessorIR as AstIR;
            if (ir == null)
                return predecessorIR;

            if (!ir.CompilerSettings.ContainsKey("TargetPath"))
            {
                RunnableContext.ValidationReporter.Report(null, Severity.Fatal, ValidationCode.BimlInterfaceItemsMissing, "Internal Error: Could not find required compiler setting TargetPath. Please contact Ixvatro Support for more information.", "Please contact Ixvatro Support");
                return predecessorIR;
            }

            AstRootNode root = (AstRootNode)ir.RootItem;
            var context = new Context(ir.CompilerSettings["TargetPath"].ToString(), RunnableContext, root);

            // Factories read from included files are not written.
            foreach (AstAdfDataFactoryNode dataFactory in root.DataFactories.Where(item => item.BimlFile == null || item.BimlFile.EmitType != XmlIRDocumentType.Include))
            {
                EmitDataFactory(context, dataFactory);
            }

            return predecessorIR;
        }

        private static void EmitDataFactory(Context context, AstAdfDataFactoryNode dataFactory)
        {
            string factoryPath = Path.Combine(context.TargetPath, dataFactory.Name);

            foreach (var linkedService in dataFactory.LinkedServices)
            {
                WriteResource(factoryPath, "linkedService", LinkedServiceTranslator.GetLinkedService(context, linkedService));
            }

            foreach (var dataset in dataFactory.Datasets)
            {
                WriteResource(factoryPath, "dataset", DatasetTranslator.GetDataset(context, dataset));
            }

            foreach (var pipeline in dataFactory.Pipelines)
            {
                WriteResource(factoryPath, "pipeline", PipelineTranslator.GetPipeline(context, pipeline));
            }

            foreach (var dataflow in dataFactory.Dataflows)
            {
                var mappingDataflow = dataflow as AstAdfMappingDataflowNode;
                if (mappingDataflow == null)
                {
                    context.RunnableContext.ValidationReporter.Report(dataflow, Severity.Error, "The Data Factory emitter cannot translate data flows of type {0}.", dataflow.GetType().Name);
                    continue;
                }

                WriteResource(factoryPath, "dataflow", MappingDataflowTranslator.GetDataflow(context, mappingDataflow));
            }
        }

        private static void WriteResource(string factoryPath, string folderName, AdfResource resource)
        {
            string folderPath = Path.Combine(factoryPath, folderName);
            Directory.CreateDirectory(folderPath);
            File.WriteAllText(Path.Combine(folderPath, resource.Name + ".json"), resource.ToJsonString());
        }
    }
}
