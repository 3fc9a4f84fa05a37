/*
 * Extends the source settings built by ModifiedDateTimeSourceBaseTranslator with a
 * deleteFilesAfterCompletion entry inside their storeSettings group.
 */
using System.Linq;
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    class DeleteAfterCompletionSourceBaseTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfDeleteAfterCompletionSourceBaseNode sourceNode)
        {
            var source = ModifiedDateTimeSourceBaseTranslator.GetSource(context, parentItem, sourceNode);
            // Only the first property named storeSettings is used, and only when it is a
            // NestedTypeProperty; if none is found, the source is returned without the delete
            // setting.
            var storeSettings = source.Properties.FirstOrDefault(x => x.Name == "storeSettings") as NestedTypeProperty;
            if (storeSettings != null)
            {
                storeSettings.Properties.AddSimple(context, "deleteFilesAfterCompletion", 
                    sourceNode.DeleteAfterCompletion, 
                    AstAdfDeleteAfterCompletionSourceBaseNode.DeleteAfterCompletionDefaultValue);
            }

            return source;
        }
    }
}
