/*
 * Exposes one event, IsInMergeChanged, whose plain EventArgs carry no further data.
 */
using System;
using Ixvatro.Utility;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public interface IIsInMergeChanged
    {
        event EventHandler<EventArgs> IsInMergeChanged;
    }
}
