using System;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// Factory for event handler containers. CreateEventHandler builds EventHandler2008 or
    /// EventHandler2012, chosen by the context's SsisVersion, the same way the other versioned
    /// model nodes are created.
    /// </summary>
    public static class EventHandler
    {
        /// <summary>
        /// The element is not read; the variant depends only on the context's SSIS version.
        /// </summary>
        public static IEventHandler CreateEventHandler(IFrameworkItem parentItem, object context, XElement element)
        {
            return CreateEventHandler(parentItem, context);
        }

        public static IEventHandler CreateEventHandler(IFrameworkItem parentItem, object context)
        {
            if (!(context is Context ssisContext))
            {
                throw new ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof(Context).FullName), "context");
            }

            if (ssisContext.SsisVersion < SsisVersion.Ssis2012)
            {
                return new EventHandler2008(parentItem);
            }

            return new EventHandler2012(parentItem);
        }
    }
}
