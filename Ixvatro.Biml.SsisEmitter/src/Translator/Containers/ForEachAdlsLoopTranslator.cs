/*
 * Builds an SSIS Foreach loop that enumerates Azure Data Lake files from a Biml ADLS loop node.
 * The license and target-version checks run first. The general Foreach loop translation then
 * produces the container. This code only replaces that container's enumerator object data with an
 * AdlsFileEnumerator element built from the node's connection, folder, file pattern and recursion
 * flag.
 */
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;
using AstNode = Ixvatro.Languages.Biml.AstNode;

namespace Ixvatro.Biml.SsisEmitter.Translator.Containers
{
  internal static class ForEachAdlsLoopTranslator
  {
    [AstToSsisTranslator(typeof(AstForEachAdlsLoopNode))]
    public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
    {
      if (node is AstForEachAdlsLoopNode n) return TranslateForEachAdlsLoop(n, parentItem, context);
      return null;
    }

    public static IExecutable TranslateForEachAdlsLoop(AstForEachAdlsLoopNode node,
      IFrameworkItem parentItem, Context context)
    {
      LogEvent logEvent = null;
      try
      {
        logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container",
            nameof(AstForEachAdlsLoopNode), node.ScopedName);
        // The license is checked before any translation work, so an unlicensed build throws before
        // a container is created.
        if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
        {
          throw new UnlicensedFeatureAccessException("ForEachAdlsLoop", "Use CustomComponent syntax or acquire an upgraded license key.");
        }
        // For example, a target of SSIS 2012 throws here and names both the requested version and
        // the 2016 minimum.
        if (context.SsisVersion < SsisVersion.Ssis2016)
        {
          throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2016);
        }

        // Shared loop settings come from the general Foreach translation; the cast assumes its
        // result is an IContainer that exposes a ForEachEnumerator.
        var container = (IContainer)ForEachLoopTranslator.TranslateForEachLoop(node, parentItem, context);
        var enumerator = container.ForEachEnumerator;

        // Enumerator ObjectData
        var feeCloudEnumerator = new XElement("AdlsFileEnumerator");
        // The connection is written as the referenced connection's RefId.
        feeCloudEnumerator.Add(new XAttribute("Connection", node.Connection.RefId));
        feeCloudEnumerator.Add(new XAttribute("AzureDataLakeDirectory", node.FolderPath));
        feeCloudEnumerator.Add(new XAttribute("FileNamePattern", node.FileNamePattern));
        // XAttribute writes a bool value as lowercase "true" or "false".
        feeCloudEnumerator.Add(new XAttribute("SearchRecursively", node.SearchRecursively));
        // Assigning ObjectData replaces whatever enumerator data the general loop translation left
        // on this enumerator.
        enumerator.ObjectData = new UnencodedXml(feeCloudEnumerator);

        return container;
      }
      finally
      {
        logEvent.LogEnd();
      }
    }
  }
}
