/*
 * Translates a Biml XML task node into an SSIS task whose object data is an XMLTaskData element.
 * Generic task translation creates the executable. Each of the node's five resources goes through
 * TaskResourceTranslator, and each setting becomes an attribute. For targets older than SSIS 2012,
 * every attribute is written. For 2012 and later, an attribute is left out when its value equals
 * the default the code compares against: a default storage type, an empty value, false, or a
 * default enum member. GetDiffOptions supplies the diff flags in a version-dependent format.
 */
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.Xml;
using AstNode = Ixvatro.Languages.Biml.AstNode;

namespace Ixvatro.Biml.SsisEmitter.Translator.Tasks
{
    internal static class XmlTranslator
    {
        /// <summary>
        /// Registered for AstXmlTaskNode; any other node type yields null.
        /// </summary>
        [AstToSsisTranslator(typeof(AstXmlTaskNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            if (node is AstXmlTaskNode node2) return TranslateXmlTask(node2, parentItem, context);
            return null;
        }

        public static IExecutable TranslateXmlTask(AstXmlTaskNode node, IFrameworkItem parentItem, Context context)
        {
            LogEvent logEvent = null;
            try
            {
                logEvent = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Task",
                                                             nameof(AstXmlTaskNode), node.ScopedName);
                // The executable is created first because each ToTaskSource call below takes it as
                // an argument.
                var executable = ExecutableTranslator.TranslateTaskNode(node, parentItem, context);

                // All five resources are converted whatever the operation type, and their
                // ResourceType and ResourceValue are read by the checks below.
                var source                   = TaskResourceTranslator.ToTaskSource(context, node.Source, executable);
                var secondOperand            = TaskResourceTranslator.ToTaskSource(context, node.SecondOperand, executable);
                var xPathStringSource        = TaskResourceTranslator.ToTaskSource(context, node.MergeXPathSource, executable);
                var destination              = TaskResourceTranslator.ToTaskSource(context, node.Destination, executable);
                var outputDifferenceFilePath = TaskResourceTranslator.ToTaskSource(context, node.DiffGramDestination, executable);

                var xmlTaskData = new XElement("XMLTaskData");

                var xmlTaskOperationTypeConverter = new EnumFriendlyValueConverter<XmlTaskOperationType>();

                // Every check below has the form "older than 2012, or not the default". For
                // example, on a 2012 target a ValidateXml operation writes no OperationType
                // attribute, while an older target always writes one.
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.OperationType != XmlTaskOperationType.ValidateXml)
                {
                    // The friendly-name converter's null result becomes an empty string, so the
                    // attribute is still written with a value.
                    xmlTaskData.Add(new XAttribute("OperationType", xmlTaskOperationTypeConverter.ConvertToString(node.OperationType) ?? string.Empty));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || source.ResourceType != ResourceStorageType.FileConnection)
                {                
                    // XAttribute writes an enum value as its member name.
                    xmlTaskData.Add(new XAttribute("SourceType", source.ResourceType));
                }

                // Source is the only attribute here that is written unconditionally, for every
                // version.
                xmlTaskData.Add(new XAttribute("Source", source.ResourceValue));

                if (context.SsisVersion < SsisVersion.Ssis2012 || secondOperand.ResourceType != ResourceStorageType.DirectInput)
                {
                    xmlTaskData.Add(new XAttribute("SecondOperandType", secondOperand.ResourceType));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || !string.IsNullOrEmpty(secondOperand.ResourceValue))
                {
                    xmlTaskData.Add(new XAttribute("SecondOperand", secondOperand.ResourceValue));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.SaveOperationResult)
                {
                    // bool.ToString gives "True" or "False" with a capital letter, unlike the
                    // lowercase text XAttribute would produce from a bool; the other flags below
                    // follow the same pattern.
                    xmlTaskData.Add(new XAttribute("SaveOperationResult", node.SaveOperationResult.ToString()));
                }

                // Default is mapped to FileConnection before the comparison, so on 2012 and later
                // both Default and FileConnection are left out, and older targets write
                // FileConnection.
                var destinationType = destination.ResourceType == ResourceStorageType.Default ? ResourceStorageType.FileConnection : destination.ResourceType;

                if (context.SsisVersion < SsisVersion.Ssis2012 || destinationType != ResourceStorageType.FileConnection)
                {                                
                    xmlTaskData.Add(new XAttribute("DestinationType", destinationType));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || !string.IsNullOrEmpty(destination.ResourceValue))
                {                
                    xmlTaskData.Add(new XAttribute("Destination", destination.ResourceValue));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.OverwriteDestination)
                {
                    xmlTaskData.Add(new XAttribute("OverwriteDestination", node.OverwriteDestination.ToString()));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.FailOnValidationFail)
                {
                    // The node's FailOnValidationFail is written under the attribute name
                    // FailOpOnValidationFail; FailOnDifference likewise becomes
                    // FailOpOnDifference.
                    xmlTaskData.Add(new XAttribute("FailOpOnValidationFail", node.FailOnValidationFail.ToString()));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.FailOnDifference)
                {
                    xmlTaskData.Add(new XAttribute("FailOpOnDifference", node.FailOnDifference.ToString()));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.DiffGramDestination != null)
                {
                    // SaveDiffGram comes from whether a diffgram destination is set, not from a
                    // separate flag; on older targets a null destination writes "False".
                    xmlTaskData.Add(new XAttribute("SaveDiffGram", (node.DiffGramDestination != null).ToString()));
                }

                // Same Default-to-FileConnection mapping as for the destination, for the same
                // reason.
                var diffGramDestinationType = outputDifferenceFilePath.ResourceType == ResourceStorageType.Default
                                                  ? ResourceStorageType.FileConnection
                                                  : outputDifferenceFilePath.ResourceType;

                if (context.SsisVersion < SsisVersion.Ssis2012 || diffGramDestinationType != ResourceStorageType.FileConnection)
                {
                    xmlTaskData.Add(new XAttribute("DiffGramDestinationType", diffGramDestinationType));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || !string.IsNullOrEmpty(outputDifferenceFilePath.ResourceValue))
                {
                    xmlTaskData.Add(new XAttribute("DiffGramDestination", outputDifferenceFilePath.ResourceValue));
                }

                // Computed before the check, because the empty value to compare against depends on
                // the format GetDiffOptions chose.
                string diffOptionsString = GetDiffOptions(context, node);

                // Since && binds tighter than ||, this reads: older than 2012, or (not "0" and not
                // "None"). "0" is the empty result of the older integer format and "None" the
                // empty result of the enum-name format.
                if (context.SsisVersion < SsisVersion.Ssis2012 || diffOptionsString != "0" && diffOptionsString != nameof(SsisXmlTaskDiffOptions.None))
                {
                    xmlTaskData.Add(new XAttribute("DiffOptions", diffOptionsString));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.DiffAlgorithm != XmlTaskDiffAlgorithm.Auto)
                {
                    xmlTaskData.Add(new XAttribute("DiffAlgorithm", node.DiffAlgorithm));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || xPathStringSource.ResourceType != ResourceStorageType.DirectInput)
                {                
                    xmlTaskData.Add(new XAttribute("XPathStringSourceType", xPathStringSource.ResourceType));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || !string.IsNullOrEmpty(xPathStringSource.ResourceValue))
                {         
                    xmlTaskData.Add(new XAttribute("XPathStringSource", xPathStringSource.ResourceValue));
                }            

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.XPathOperation != XmlTaskXPathOperation.EvaluateXPath)
                {
                    xmlTaskData.Add(new XAttribute("XPathOperation", node.XPathOperation));
                }

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.PutResultInOneNode)
                {
                    xmlTaskData.Add(new XAttribute("PutResultInOneNode", node.PutResultInOneNode.ToString()));
                }

                var xmlTaskValidationTypeConverter = new EnumFriendlyValueConverter<XmlTaskValidationType>();

                // The friendly text is computed even when the attribute is left out; a null result
                // becomes an empty string.
                string validationType = xmlTaskValidationTypeConverter.ConvertToString(node.ValidationType) ?? string.Empty;

                if (context.SsisVersion < SsisVersion.Ssis2012 || node.ValidationType != XmlTaskValidationType.None)
                {
                    xmlTaskData.Add(new XAttribute("ValidationType", validationType));
                }

                // Set only after all attributes have been added, so the stored XML is complete.
                executable.ObjectData = new UnencodedXml(xmlTaskData);
                return executable;
            }
            finally
            {
                logEvent.LogEnd();
            }
        }

        /// <summary>
        /// For 2012 and later, each Biml option is cast to SsisXmlTaskDiffOptions and OR-ed onto
        /// None, and the enum's ToString text is returned. Older targets OR the XmlTaskDiffOptions
        /// values and write the number in invariant culture; for example, options with values 1 and
        /// 4 give "5". An empty option list returns the seed None in the chosen format.
        /// </summary>
        private static string GetDiffOptions(Context context, AstXmlTaskNode node)
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement

            if (context.SsisVersion >= SsisVersion.Ssis2012)
            {
                return node.DiffOptions.Aggregate(SsisXmlTaskDiffOptions.None, (current, diffOption) => current | (SsisXmlTaskDiffOptions) diffOption).ToString();
            }

            // backwards compatibility
            return ((int) node.DiffOptions.Aggregate(XmlTaskDiffOptions.None, (current, diffOption) => current | diffOption)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
