/*
 * Builds a Magneto linked service from the shared access-token retail translation, then adds a
 * host setting to its type properties.
 */
using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
    public class MagnetoLinkedServiceTranslator
    {
        internal static LinkedService GetLinkedService(Context context, AstAdfMagnetoLinkedServiceNode linkedServiceNode)
        {
            LinkedService result = AccessTokenRetailLinkedServiceBaseTranslator.GetLinkedService(context, linkedServiceNode);
            // Must follow the base call because it changes that call's result; the node's host
            // default is supplied and translateEvenIfEmpty is set.
            result.Properties.TypeProperties.AddSimple("host", linkedServiceNode.Host, defaultValue: AstAdfMagnetoLinkedServiceNode.HostDefaultValue, translateEvenIfEmpty: true);
            return result;
        }
    }
}
