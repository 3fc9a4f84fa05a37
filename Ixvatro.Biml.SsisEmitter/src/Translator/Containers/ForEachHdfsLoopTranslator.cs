/*
 * Builds an HDFS for-each loop container. It requires the third-party SSIS license flag and a
 * target of SSIS 2016 or later, then reuses ForEachLoopTranslator for the container and
 * enumerator. It fills the enumerator's ObjectData with an FEEHdfsEnumerator element in which each
 * node setting maps to one attribute.
 */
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
    internal static class ForEachHdfsLoopTranslator
    {
        [AstToSsisTranslator(typeof(AstForEachHdfsLoopNode))]
        public static Model.Interfaces.IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstForEachHdfsLoopNode typed) return TranslateForEachHdfsLoop(typed, parentItem, context);
            return null;
        }

        public static IExecutable TranslateForEachHdfsLoop(AstForEachHdfsLoopNode node,  IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container", nameof(AstForEachHdfsLoopNode), node.ScopedName);

                // Licensing is tested first; without the license the version is never compared.
                if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
                {
                    throw new UnlicensedFeatureAccessException("ForEachHdfsLoop", "Use CustomComponent syntax or acquire an upgraded license key.");
                }

                // A higher floor than the ADLS Gen2 loop's 2012; for example, a 2014 target throws
                // here.
                if (context.SsisVersion < SsisVersion.Ssis2016)
                {
                    throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2016);
                }

                IContainer container = (IContainer)ForEachLoopTranslator.TranslateForEachLoop(node, parentItem, context);

                var objectDataRoot = new XElement("FEEHdfsEnumerator");
                objectDataRoot.Add(new XAttribute("Connection", node.Connection.RefId));
                // The boolean is turned into one of two fixed words rather than written raw.
                objectDataRoot.Add(new XAttribute("RetrieveFileName", node.UseFullyQualifiedFileName ? "FullyQualified" : "NameOnly"));
                objectDataRoot.Add(new XAttribute("FileNameFilter", node.FileNamePattern));
                // XAttribute writes a bool as "true" or "false", whereas the ADLS Gen2 enumerator
                // stores its recursion flag as 1 or 0.
                objectDataRoot.Add(new XAttribute("IsRecursive", node.SearchRecursively));
                objectDataRoot.Add(new XAttribute("DirectoryPath", node.FolderPath));

                // Fetched after the XML is built; the enumerator was already attached to the
                // container by the base translator.
                var forEachEnumerator = container.ForEachEnumerator;
                forEachEnumerator.ObjectData = new UnencodedXml(objectDataRoot);

                return container;
            }
            finally
            {
                // Closes the log entry whether the checks threw or the container was returned.
                logEvent.LogEnd();
            }
        }
    }
}
