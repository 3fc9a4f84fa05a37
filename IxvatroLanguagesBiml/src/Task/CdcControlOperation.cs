/*
 * Operations a CDC control task runs, from initial-load marks to a state reset.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum CdcControlOperation
    {
        MarkInitialLoadStart,
        MarkInitialLoadEnd,
        MarkCdcStart,
        GetProcessingRange,
        MarkProcessedRange,
        ResetCdcState
    }
}
