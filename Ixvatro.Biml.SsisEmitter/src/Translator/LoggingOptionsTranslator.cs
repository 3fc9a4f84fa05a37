/*
 * Builds the SSIS logging options for one task node: the mode, the filter kind, a packed
 * event-filter string, per-event column filters and the selected log providers. Event types are
 * checked while they are packed, so empty or repeated names are reported as errors and left out of
 * both the filter string and the column filters. Provider IDs come from the package found above
 * the new logging options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    internal static class LoggingOptionsTranslator
    {
        /// <summary>
        /// The caller receives null when no options are emitted. Otherwise the options are created
        /// under parentItem, filled with properties and providers, and returned.
        /// </summary>
        public static LoggingOptions TranslateTaskNode(AstTaskNode executableNode, IFrameworkItem parentItem, Context context)
        {
            // For SQL Server 2012 and later, UseParentSetting is expressed by emitting no options
            // at all. Older versions still get an explicit LoggingMode property.
            if (context.SsisVersion >= SsisVersion.SqlServer2012 && executableNode.LoggingMode == LoggingMode.UseParentSetting)
                return null;

            LoggingOptions loggingOptions = LoggingOptions.CreateLoggingOptions(parentItem, context);

            // The mode is mapped into SsisLoggingMode by member name and stored as its integer
            // value, so both enums need a member with the same name.
            loggingOptions.Properties.Add(Utility.CreateProperty(context, loggingOptions, "LoggingMode", (int)EnumTranslator.Convert<LoggingMode, SsisLoggingMode>(executableNode.LoggingMode)));
            // FilterKind is 1 when no events are listed and 0 when any are.
            loggingOptions.Properties.Add(Utility.CreateProperty(context, loggingOptions, "FilterKind", executableNode.LogEvents.Count == 0 ? 1 : 0));

            var eventFilter = String.Empty;

            if (executableNode.LogEvents.Count > 0)
            {
                var eventCount = executableNode.LogEvents.Count;

                // The packed filter starts with LogEvents.Count and a comma. With no events, it
                // stays empty.
                eventFilter = String.Format(CultureInfo.InvariantCulture, "{0},", eventCount);
            }

            // The comparison ignores case, so "OnError" and "onerror" count as the same event
            // type.
            HashSet<string> reservedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var eventNode in executableNode.LogEvents)
            {
                // Invalid entries are reported as errors and skipped, which leaves them out of the
                // filter string and of the column filters.
                if (eventNode.EventType.IsNullOrWhiteSpace())
                {
                    context.RunnableContext.ValidationReporter.Report(eventNode, Severity.Error, "Logging EventType must not be empty.");
                    continue;
                }
                if (reservedNames.Contains(eventNode.EventType))
                {
                    context.RunnableContext.ValidationReporter.Report(eventNode, Severity.Error, "Logging EventType {0} was already specified. Please remove duplicate EventType.", eventNode.EventType);
                    continue;
                }

                reservedNames.Add(eventNode.EventType);

                // Each event is packed as its length and then its name. For example, OnError and
                // OnWarning give "2,7,OnError,9,OnWarning," before the trailing comma is trimmed.
                eventFilter += String.Format(CultureInfo.InvariantCulture, "{0},{1},", eventNode.EventType.Length,
                    eventNode.EventType);

                // One ColumnFilter property is created for each accepted event, named after that
                // event.
                var eventNodeProperty = Utility.CreatePropertyWithEventName(context, loggingOptions, "ColumnFilter",
                        eventNode.EventType);

                // Each of the seven columns is enabled when the event lists no columns at all, or
                // when it lists that column. Listing only MessageText turns the other six off.
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.Computer),
                eventNode.EventColumns.Count == 0 || eventNode.EventColumns.Contains(EventColumn.Computer)));
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.Operator),
                eventNode.EventColumns.Count == 0 || eventNode.EventColumns.Contains(EventColumn.Operator)));
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.SourceName),
                eventNode.EventColumns.Count == 0 || eventNode.EventColumns.Contains(EventColumn.SourceName)));
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.SourceID),
                eventNode.EventColumns.Count == 0 ||
                eventNode.EventColumns.Contains(EventColumn.SourceID)));
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.ExecutionID),
                eventNode.EventColumns.Count == 0 ||
                eventNode.EventColumns.Contains(EventColumn.ExecutionID)));
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.MessageText),
                eventNode.EventColumns.Count == 0 ||
                eventNode.EventColumns.Contains(EventColumn.MessageText)));
                eventNodeProperty.Properties.Add(Utility.CreateProperty(context, eventNodeProperty,
                EnumTranslator.ConvertToString(EventColumn.DataBytes),
                eventNode.EventColumns.Count == 0 ||
                eventNode.EventColumns.Contains(EventColumn.DataBytes)));

                loggingOptions.Properties.Add(eventNodeProperty);
            }

            // Removes the single trailing comma left by the packing loop. An empty filter is left
            // as it is.
            if (eventFilter.EndsWith(",", StringComparison.OrdinalIgnoreCase))
            {
                eventFilter = eventFilter.Substring(0, eventFilter.Length - 1);
            }

            // EventFilter is written as a string property even when it is empty.
            loggingOptions.Properties.Add(Utility.CreateProperty(context, loggingOptions, "EventFilter", eventFilter, SsisDataType.String));

            // Locate any log providers - they're defined on the package but can be delegated to child tasks/packages. We have to do this here rather than
            // in the AstTaskNode translator so that we have access to the package instance.
            var package = loggingOptions.FirstParent<IPackage>();

            // Each provider is selected by the ID the package returns for the provider's name.
            foreach (var provider in executableNode.LogProviders)
            {
                // We're order-dependent here - we assume that packages have translated their providers prior to descendants and that the descendants
                // are using the IDs appropriately.
                loggingOptions.SelectedLogProviders.Add(new SelectedLogProvider(loggingOptions) { InstanceID = package.GetLogProviderId(provider.Name) });
            }

            return loggingOptions;
        }
    }
}
