/*
 * Converts a Biml Azure Blob download task node into an SSIS executable whose object data is a
 * CopyFromBlobTask XML element. Translate checks the third-party feature license first, then
 * passes matching nodes to the private builder. The builder opens a log event, creates the base
 * executable through ExecutableTranslator and fills the element with connection, container,
 * directory, filter and time-range attributes. The log event is ended in a finally block, so it
 * closes on both return and exception.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    using AstNode = Ixvatro.Languages.Biml.AstNode;
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Connection;
    using Ixvatro.Languages.Biml.Task;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Logging;
    using Ixvatro.Utility.LicenseKeys;
    using Ixvatro.Utility.Xml;

    /// <summary>
    /// Translates a Biml AzureBlobDownloadTask node into SSIS 
    /// </summary>
    internal static class AzureBlobDownloadTranslator
    {
        /// <summary>
        /// Adds support for Biml Azure Blob Download Tasks
        /// 
        /// Biml --> Ssis
        /// </summary>
        [AstToSsisTranslator(typeof(AstAzureBlobDownloadTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            // The license check runs before the node type is tested, so any call throws while the
            // feature is disabled.
            if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
            {
                throw new UnlicensedFeatureAccessException("AzureBlobDownload", "Use CustomTask syntax or acquire an upgraded license key.");
            }

            // Any other node type falls through to null.
            if (node is AstAzureBlobDownloadTaskNode t)
            {
                return TranslateAzureBlobDownloadTask(t, parentItem, context);
            }

            return null;
        }

        /// <summary>
        /// Translation method
        /// </summary>
        private static IExecutable TranslateAzureBlobDownloadTask(AstAzureBlobDownloadTaskNode node, IFrameworkItem parentItem, IR.Context context)
        {
            // Declared outside the try so the finally block can reach it.
            LogEvent logEvent = null;

            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstAzureBlobDownloadTaskNode", node.ScopedName);

                // The creation name and task contact are passed explicitly, and the same creation
                // name is then set as the executable type.
                IExecutable ssisTask = ExecutableTranslator.TranslateTaskNode(node, "CopyFromBlobTask", "Azure Blob Download Task; (C)Microsoft Corporation; All Rights Reserved", parentItem, context);
                ssisTask.ExecutableType = "CopyFromBlobTask";

                XElement task = new XElement("CopyFromBlobTask");
                // ConnectionId holds the result of looking up the connection name in the context,
                // not the name itself.
                task.Add(new XAttribute("ConnectionId", Utility.LookupConnection(context, parentItem, node.Connection.Name)));
                task.Add(new XAttribute("BlobContainer", node.BlobContainer));

                // The attribute is left out when the directory is null, empty or whitespace.
                // Otherwise a trailing slash is ensured: "input" becomes "input/", and "input/" is
                // kept as is.
                if (!string.IsNullOrWhiteSpace(node.BlobDirectory))
                {
                    task.Add(new XAttribute("BlobDirectory", node.BlobDirectory.EndsWith("/") ? node.BlobDirectory : node.BlobDirectory + "/"));
                }
                
                // XAttribute throws on a null value, so LocalDirectory and FileFilter, like
                // BlobContainer above, must be set.
                task.Add(new XAttribute("LocalDirectory", node.LocalDirectory));
                task.Add(new XAttribute("FileNameFilter", node.FileFilter));
                // An unset time, equal to default(DateTime), gets a fixed fallback string. A set
                // time is formatted with the invariant culture: month and day without leading
                // zeros, a 12-hour clock with AM or PM, then a UTC offset such as "+01:00".
                task.Add(new XAttribute("TimeRangeFrom", node.StartTimeRange != default(DateTime) ? node.StartTimeRange.ToString("M/d/yyyy h:mm:ss tt zzz", CultureInfo.InvariantCulture) : "1/1/1900 12:00:00 AM -04:00"));
                // Same rule for the upper bound, with its own fallback string.
                task.Add(new XAttribute("TimeRangeTo", node.EndTimeRange != default(DateTime) ? node.EndTimeRange.ToString("M/d/yyyy h:mm:ss tt zzz", CultureInfo.InvariantCulture) : "12/31/2200 12:00:00 AM -04:00"));

                ssisTask.ObjectData = new UnencodedXml(task);

                return ssisTask;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }
    }
}
