/*
 * Builds an SSIS Foreach loop that enumerates Azure blobs from a Biml blob loop node. The license
 * check comes first, then the check for a 2016 or later target. The general Foreach loop
 * translation then produces the container. Only the enumerator's object data is replaced, with a
 * FEECloudEnumerator element built from the node's connection, container, blob path, recursion
 * flag and file pattern. The time-range bounds are included only when they differ from their
 * defaults.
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
  internal static class ForEachAzureBlobLoopTranslator
  {
    [AstToSsisTranslator(typeof(AstForEachAzureBlobLoopNode))]
    public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
    {
      if (node is AstForEachAzureBlobLoopNode n) return TranslateForEachAzureBlobLoop(n, parentItem, context);
      return null;
    }

    public static IExecutable TranslateForEachAzureBlobLoop(AstForEachAzureBlobLoopNode node,
      IFrameworkItem parentItem, Context context)
    {
      LogEvent logEvent = null;
      try
      {
        logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Container",
            nameof(AstForEachAzureBlobLoopNode), node.ScopedName);
        // The license check comes first, so unlicensed use throws before any container is created.
        if (!LicensedFeatureManager.GetInstance().EnableThirdPartySsisTasksAndComponents)
        {
          throw new UnlicensedFeatureAccessException("ForEachAzureBlobLoop", "Use CustomComponent syntax or acquire an upgraded license key.");
        }
        // Targets below SSIS 2016 are rejected; for example, a 2012 target throws with both
        // versions named.
        if (context.SsisVersion < SsisVersion.Ssis2016)
        {
          throw new IncompatibleSsisVersionException(context.SsisVersion, SsisVersion.Ssis2016);
        }

        // Common loop settings come from ForEachLoopTranslator; the cast assumes the result is an
        // IContainer with an enumerator.
        var container = (IContainer)ForEachLoopTranslator.TranslateForEachLoop(node, parentItem, context);
        var enumerator = container.ForEachEnumerator;

        // Enumerator ObjectData
        var feeCloudEnumerator = new XElement("FEECloudEnumerator");
        // The connection is identified by the referenced connection's RefId.
        feeCloudEnumerator.Add(new XAttribute("Connection", node.Connection.RefId));
        feeCloudEnumerator.Add(new XAttribute("Container", node.Container));
        feeCloudEnumerator.Add(new XAttribute("BlobPath", node.BlobPath));
        feeCloudEnumerator.Add(new XAttribute("SearchRecursively", node.SearchRecursively));
        // The node's FileNamePattern is written under the attribute name FileNameFilter.
        feeCloudEnumerator.Add(new XAttribute("FileNameFilter", node.FileNamePattern));
        // Each time-range bound is written only when it differs from the node type's default
        // value, so a bound left at its default produces no attribute at all.
        if (node.TimeRangeFrom != AstForEachAzureBlobLoopNode.TimeRangeFromDefaultValue)
          feeCloudEnumerator.Add(new XAttribute("TimeRangeFrom", node.TimeRangeFrom));
        if (node.TimeRangeTo != AstForEachAzureBlobLoopNode.TimeRangeToDefaultValue)
          feeCloudEnumerator.Add(new XAttribute("TimeRangeTo", node.TimeRangeTo));
        // Replaces any enumerator object data set by the general loop translation.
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
