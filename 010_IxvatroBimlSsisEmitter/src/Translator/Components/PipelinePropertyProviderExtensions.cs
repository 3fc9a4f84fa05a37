using System;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components
{
    /// <summary>
    /// Short form of ComponentTranslator.AddPropertyNode for the component translators: the type
    /// converter, editor, id flag and expression type default to none.
    /// </summary>
    internal static class PipelinePropertyProviderExtensions
    {
        public static void AddPropertyNode(this PipelinePropertyProvider propertyProvider, string name, TypeCode dataType, bool isArray, object value, string description, string typeConverter = "", string editor = "", bool containsId = false, SsisCustomPropertyExpressionType expressionType = SsisCustomPropertyExpressionType.None, Context context = null)
        {
            ComponentTranslator.AddPropertyNode(propertyProvider, name, dataType, isArray, value, description, typeConverter, editor, containsId, expressionType, context);
        }
    }
}
