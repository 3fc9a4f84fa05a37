/*
 * Builds the SSIS container for an ADLS Gen2 for-each loop. After a license check and a version
 * check, it lets ForEachLoopTranslator build the generic loop container and enumerator. It then
 * overwrites the enumerator's ObjectData with a ForEachBlobFsFileEnumerator element that carries
 * the connection, folder and recursion settings. Logging opens at the start and closes in a
 * finally block.
 */
using System;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
    internal static class ForEachAdlsGen2LoopTranslator
    {
        /// <summary>
        /// The attribute ties this entry point to AstForEachAdlsGen2LoopNode; any other node type
        /// yields null rather than an exception.
        /// </summary>
        [AstToSsisTranslator(typeof(AstForEachAdlsGen2LoopNode))]
        public static Model.Interfaces.IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstForEachAdlsGen2LoopNode typed) return TranslateForEachAdlsGen2Loop(typed, parentItem, context);
            return null;
        }

        public static IExecutable TranslateForEachAdlsGen2Loop(AstForEachAdlsGen2LoopNode node,  IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", nameof(AstForEachAdlsGen2LoopNode), node.ScopedName);

                // Checked before the version test, so a missing license is reported even when the
                // target SSIS version is also too old; both throws happen before any container is
                // created.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("ForEachAdlsGen2Loop", "Use CustomComponent syntax or acquire an upgraded license key.");
                }

                if (context.SsisVersion < SsisVersion.Ssis2012)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2012);
                }

                // The base translator supplies the container, its properties, variable mappings
                // and an enumerator whose CreationName is looked up from this node's runtime type
                // name.
                IContainer container = (IContainer)ForEachLoopTranslator.TranslateForEachLoop(node, parentItem, context);
                Executable forEachEnumerator = container.ForEachEnumerator;

                var objectDataRoot = new XElement("ForEachBlobFsFileEnumerator");
                objectDataRoot.Add(new XAttribute("Connection", node.Connection.RefId));
                objectDataRoot.Add(new XAttribute("FolderPath", node.FolderPath));
                // Convert.ToInt32 turns the flag into 1 or 0, so true is written as "1", unlike
                // the HDFS enumerator's true/false.
                objectDataRoot.Add(new XAttribute("SearchRecursively", Convert.ToInt32(node.SearchRecursively)));

                forEachEnumerator.ObjectData = new UnencodedXml(objectDataRoot);

                return container;
            }
            finally
            {
                // Runs on both normal return and exception, closing the log entry opened above.
                logEvent.LogEnd();
            }
        }
    }
}
