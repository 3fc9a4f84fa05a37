/*
 * Turns a Biml task event handler node into an SSIS event handler model object. It creates the
 * handler under the given parent and writes the event type as both its EventName and CreationName
 * properties. An EventID property is added only when the target SSIS version is 2012 or later. The
 * handler is then passed to ExecutableTranslator.ProcessExecutable, after its properties are in
 * place, so its body is translated the same way as any other executable.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    #pragma warning disable 1591
    internal static class EventHandlerTranslator
    {
        public static IEventHandler ToSsisModel(AstTaskEventHandlerNode eventNode, IFrameworkItem parentItem, Context context)
        {
            var @event = EventHandler.CreateEventHandler(parentItem, context);

            @event.Properties.Add(Utility.CreateProperty(context, @event, "EventName", EnumTranslator.ConvertToString(eventNode.EventType)));
            @event.Properties.Add(Utility.CreateProperty(context, @event, "CreationName", EnumTranslator.ConvertToString(eventNode.EventType)));

            // Targets older than SSIS 2012 get only the two name properties and no EventID.
            if (context.SsisVersion >= SsisVersion.Ssis2012)
            {
                @event.Properties.Add(Utility.CreateProperty(context, @event, "EventID", GetEventId(eventNode.EventType)));
            }
            ExecutableTranslator.ProcessExecutable(@event, eventNode, context, null);
            return @event;
        }

        /// <summary>
        /// Each of the twelve event types listed below maps to 0. Any other enum value falls past
        /// the switch and gets -1.
        /// </summary>
        private static int GetEventId(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.OnPreExecute:
                    return 0;
                case EventType.OnPostExecute:
                    return 0;
                case EventType.OnError:
                    return 0;
                case EventType.OnWarning:
                    return 0;
                case EventType.OnInformation:
                    return 0;
                case EventType.OnTaskFailed:
                    return 0;
                case EventType.OnVariableValueChanged:
                    return 0;
                case EventType.OnProgress:
                    return 0;
                case EventType.OnExecStatusChanged:
                    return 0;
                case EventType.OnQueryCancel:
                    return 0;
                case EventType.OnPreValidate:
                    return 0;
                case EventType.OnPostValidate:
                    return 0;
            }

            return -1;
        }
    }
}
