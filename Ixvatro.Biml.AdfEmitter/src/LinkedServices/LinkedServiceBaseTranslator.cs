using Ixvatro.Biml.AdfEmitter.IR;
using Ixvatro.Biml.AdfEmitter.Model;
using Ixvatro.Languages.Biml.DataFactory;

namespace Ixvatro.Biml.AdfEmitter.Translators.LinkedServices
{
    /// <summary>
    /// What every linked service carries: its name and its connector type.
    /// </summary>
    internal static class LinkedServiceBaseTranslator
    {
        internal static LinkedService GetLinkedService(Context context, AstAdfLinkedServiceBaseNode linkedServiceNode)
        {
            return new LinkedService(linkedServiceNode.Name, TranslatorExtensions.GetAdfTypeName(linkedServiceNode, "LinkedService"));
        }
    }
}
