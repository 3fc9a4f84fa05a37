using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.Sources
{
    /// <summary>
    /// File sources that filter on the files' last-modified time: the window goes under
    /// "storeSettings", where the options of the file store are written.
    /// </summary>
    internal static class ModifiedDateTimeSourceBaseTranslator
    {
        internal static NestedTypeProperty GetSource(Context context, IFrameworkItem parentItem, AstAdfModifiedDateTimeSourceBaseNode sourceNode)
        {
            var source = RecursiveSourceBaseTranslator.GetSource(context, parentItem, sourceNode);

            var storeSettings = new NestedTypeProperty("storeSettings");
            storeSettings.Properties.AddSimple(context, "modifiedDatetimeStart", sourceNode.ModifiedDateTimeStart, null);
            storeSettings.Properties.AddSimple(context, "modifiedDatetimeEnd", sourceNode.ModifiedDateTimeEnd, null);
            source.Properties.Add(storeSettings);

            return source;
        }
    }
}
