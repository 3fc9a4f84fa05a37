using System;
using System.Collections.Generic;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Translators.Dataflow
{
    /// <summary>
    /// A mapping data flow: its sources and sinks with the datasets they use, and the data flow
    /// script, sources first, one entry per script line. A component without a translator is
    /// reported and left out.
    /// </summary>
    internal static class MappingDataflowTranslator
    {
        internal static Model.Dataflow GetDataflow(Context context, AstAdfMappingDataflowNode dataflowNode)
        {
            var dataflow = new Model.Dataflow(dataflowNode.Name, "MappingDataFlow");
            var sources = new JArray();
            var sinks = new JArray();
            var script = new List<string>();

            foreach (var component in dataflowNode.Sources)
            {
                var source = component as AstAdfDataflowDatasetSourceNode;
                if (source == null)
                {
                    ReportUnsupported(context, component);
                    continue;
                }

                sources.Add(GetComponent(source));
                script.Add(DataflowSourceTranslator.GetScript(source));
            }

            foreach (var component in dataflowNode.Sinks)
            {
                var sink = component as AstAdfDataflowDatasetSinkNode;
                if (sink == null)
                {
                    ReportUnsupported(context, component);
                    continue;
                }

                sinks.Add(GetComponent(sink));
                script.Add(DataflowSinkTranslator.GetScript(sink));
            }

            dataflow.Properties.TypeProperties.Add(new SimpleProperty("sources", sources));
            dataflow.Properties.TypeProperties.Add(new SimpleProperty("sinks", sinks));
            dataflow.Properties.TypeProperties.Add(new SimpleProperty("transformations", new JArray()));
            dataflow.Properties.TypeProperties.Add(new SimpleProperty("scriptLines", new JArray(string.Join(Environment.NewLine, script).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))));
            return dataflow;
        }

        private static JObject GetComponent(AstAdfDataflowDatasetBaseNode component)
        {
            return new JObject
            {
                { "dataset", TranslatorExtensions.GetReference(component.Dataset == null ? null : component.Dataset.Name, "DatasetReference") },
                { "name", component.Name }
            };
        }

        private static void ReportUnsupported(Context context, AstAdfDataflowComponentBaseNode component)
        {
            context.RunnableContext.ValidationReporter.Report(component, Severity.Error, "The Data Factory emitter cannot translate data flow components of type {0}.", component.GetType().Name);
        }
    }
}
