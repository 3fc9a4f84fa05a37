using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Biml.AdfEmitter.Translators.Sinks;
using Ixvatro.Biml.AdfEmitter.Translators.Sources;
using Ixvatro.Languages.Biml.DataFactory;
using Newtonsoft.Json.Linq;

namespace Ixvatro.Biml.AdfEmitter.Translators.Activities
{
    /// <summary>
    /// A copy activity: the source's dataset is its input, the sink's dataset its output, and the
    /// source and sink objects go into its typeProperties.
    /// </summary>
    internal static class CopyActivityTranslator
    {
        internal static NestedTypeProperty GetActivity(Context context, AstAdfCopyActivityNode activityNode)
        {
            var activity = new NestedTypeProperty(activityNode.Name);
            activity.Properties.Add(new SimpleProperty("name", activityNode.Name));
            activity.Properties.Add(new SimpleProperty("type", "Copy"));

            var typeProperties = new NestedTypeProperty("typeProperties");
            var source = activityNode.Source as AstAdfDatasetSourceBaseNode;
            if (source != null)
            {
                activity.Properties.Add(new SimpleProperty("inputs", new JArray(TranslatorExtensions.GetReference(source.Dataset == null ? null : source.Dataset.Name, "DatasetReference"))));
                typeProperties.Properties.Add(SourceTranslator.GetSource(context, activityNode, source));
            }

            var sink = activityNode.Sink as AstAdfDatasetSinkBaseNode;
            if (sink != null)
            {
                activity.Properties.Add(new SimpleProperty("outputs", new JArray(TranslatorExtensions.GetReference(sink.Dataset == null ? null : sink.Dataset.Name, "DatasetReference"))));
                typeProperties.Properties.Add(SinkTranslator.GetSink(context, activityNode, sink));
            }

            activity.Properties.Add(typeProperties);
            return activity;
        }
    }
}
