/*
 * Builds a Pipeline from its node by translating each copy activity into a JSON array, in Biml
 * order, and reporting every other activity as an error. The array is written under "activities",
 * beside the type rather than inside typeProperties.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Biml.AdfEmitter.Translators.Activities;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Translators.Pipelines
{
    /// <summary>
    /// A pipeline and its activities, in Biml order. An activity without a translator is reported
    /// and left out.
    /// </summary>
    internal static class PipelineTranslator
    {
        internal static Pipeline GetPipeline(Context context, AstAdfPipelineNode pipelineNode)
        {
            // With a null type, the "properties" object carries no "type" key.
            var pipeline = new Pipeline(pipelineNode.Name, null);
            var activities = new JArray();
            foreach (var activityNode in pipelineNode.Activities)
            {
                var copyActivity = activityNode as AstAdfCopyActivityNode;
                if (copyActivity != null)
                {
                    activities.Add(CopyActivityTranslator.GetActivity(context, copyActivity).ToJson());
                }
                else
                {
                    // Reporting does not stop the loop, so later activities are still translated;
                    // the reported one is simply absent from the array.
                    context.RunnableContext.ValidationReporter.Report(activityNode, Severity.Error, "The Data Factory emitter cannot translate activities of type {0}.", activityNode.GetType().Name);
                }
            }

            // Added even when the array is empty, so a pipeline with no translatable activities
            // still writes "activities": [].
            pipeline.Properties.Properties.Add(new SimpleProperty("activities", activities));
            return pipeline;
        }
    }
}
