/*
 * Builds the transfer database task payload as an un-namespaced XML element and stores it on the
 * executable. Source and destination connections are resolved to connection manager IDs through
 * the enclosing package. Each database's file list is flattened into one quoted string by
 * GetDatabaseFiles. Action, Method and the two boolean flags are written unconditionally before
 * 2012 and only when they differ from their tested values afterwards. The flags are formatted
 * differently depending on the version.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    static class TransferDatabaseTranslator
    {
        /// <summary>
        /// Registered for AstTransferDatabaseTaskNode; other node types yield null.
        /// </summary>
        [AstToSsisTranslator(typeof(AstTransferDatabaseTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            var transferDatabaseTaskNode = node as AstTransferDatabaseTaskNode;
            if (transferDatabaseTaskNode != null)
            {
                return TranslateTransferDatabaseTask(transferDatabaseTaskNode, parentItem, context);
            }

            return null;
        }

        public static IExecutable TranslateTransferDatabaseTask(AstTransferDatabaseTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent log = null;
            try
            {
                log = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task", "AstTransferDatabaseTaskNode", node.ScopedName);
                var executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);
                IPackage package = parentItem.FirstThisOrParent<IPackage>();

                var taskData = new XElement("TransferDatabasesTaskData");
                taskData.Add(new XAttribute("SrcConn", package.GetConnectionManagerId(context, node.SourceConnection.Name)));
                taskData.Add(new XAttribute("DestConn", package.GetConnectionManagerId(context, node.DestinationConnection.Name)));
                // Action is written as the enum's integer value; from 2012 on it is omitted for
                // CreateDatabaseIfDoesNotExist.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.Action != TransferDatabaseTaskAction.CreateDatabaseIfDoesNotExist)
                {
                    taskData.Add(new XAttribute("Action", (int)node.Action));
                }

                // Method is 0 when the database is taken offline and 1 otherwise. From 2012 on,
                // only the 1 case is written.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || !node.TakeDatabaseOffline)
                {
                    taskData.Add(new XAttribute("Method", node.TakeDatabaseOffline ? 0 : 1));
                }

                taskData.Add(new XAttribute("SrcDBName", node.SourceDatabaseName));
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.ReattachSourceDatabase)
                {
                    // Before 2012 the raw bool is handed to XAttribute, which formats it as
                    // "true"/"false". From 2012 on, ToString gives "True"/"False", so the casing
                    // of the written value depends on the version.
                    taskData.Add(context.SsisVersion < DataflowTranslator.SsisVersions2012
                                     ? new XAttribute("ReattachSrcDB", node.ReattachSourceDatabase)
                                     : new XAttribute("ReattachSrcDB", node.ReattachSourceDatabase.ToString()));
                }

                taskData.Add(new XAttribute("SrcDBFiles", GetDatabaseFiles(node.SourceDatabaseFiles)));
                taskData.Add(new XAttribute("DestDBName", node.DestinationDatabaseName));
                taskData.Add(new XAttribute("DestDBFiles", GetDatabaseFiles(node.DestinationDatabaseFiles)));
                // Same version-dependent casing as ReattachSrcDB; from 2012 on, a false overwrite
                // flag is left out.
                if (context.SsisVersion < DataflowTranslator.SsisVersions2012 || node.DestinationOverwrite) 
                {
                    taskData.Add(
                        context.SsisVersion < DataflowTranslator.SsisVersions2012
                            ? new XAttribute("DestOverwrite", node.DestinationOverwrite)
                            : new XAttribute("DestOverwrite", node.DestinationOverwrite.ToString()));   
                }

                executable.ObjectData = new UnencodedXml(taskData);
                return executable;
            }
            finally
            {
                log.LogEnd();
            }
        }

        /// <summary>
        /// Each file adds ;"file","folder","share" and the leading semicolon is then dropped. Files
        /// f1.mdf and f1.ldf in folder F on share S give "f1.mdf","F","S";"f1.ldf","F","S". No
        /// files gives an empty string, and the Substring is skipped.
        /// </summary>
        private static string GetDatabaseFiles(IEnumerable<AstTransferDatabaseFileNode> sourceDatabaseFiles)
        {
            string databaseFiles = string.Empty;
            foreach (AstTransferDatabaseFileNode databaseFileNode in sourceDatabaseFiles)
            {
                databaseFiles += string.Format(System.Globalization.CultureInfo.InvariantCulture, ";\"{0}\",\"{1}\",\"{2}\"", 
                    databaseFileNode.File, databaseFileNode.Folder, databaseFileNode.NetworkShare);
            }

            if (!databaseFiles.IsNullOrWhiteSpace())
            {
                databaseFiles = databaseFiles.Substring(1);
            }

            return databaseFiles;
        }
    }
}
