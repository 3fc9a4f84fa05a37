using System;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// The parse and template flags each raise a data-less event. Only TextChanged carries args.
    /// </summary>
    public interface IFlowFileChanged
    {
        event EventHandler<EventArgs> ParseableChanged;

        event EventHandler<EventArgs> ParsePendingChanged;

        event EventHandler<EventArgs> FromTemplateChanged;

        // Event raised when the text content changed. This could be the result of direct text editing or structured model editing. The value of the event tells us which caused it.
        event EventHandler<BimlFileTextChangedEventArgs> TextChanged;
    }
}
