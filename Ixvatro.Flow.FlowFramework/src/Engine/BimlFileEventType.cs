/*
 * Lists the events raised while a file is processed. They come in Start/End pairs for BimlScript
 * expansion, compile, merge, project update and dynamic object generation, plus one FatalError
 * value.
 */
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public enum BimlFileEventType
    {
        StartBimlScriptExpansion,
        EndBimlScriptExpansion,
        StartCompile,
        EndCompile,
        StartMerge,
        EndMerge,
        FatalError,
        StartProjectUpdate,
        EndProjectUpdate,
        StartDynamicObjectGeneration,
        EndDynamicObjectGeneration
    }
}
