/*
 * Builds an Excel destination by running the OLE DB destination translation and then reshaping its
 * result. Fast load is switched off on the node before that call, so the OLE DB path sees it
 * disabled. Afterwards the class ID, version and contact info are replaced from the version
 * resource, and brackets are stripped from the OpenRowset value. The AlwaysUseDefaultCodePage and
 * DefaultCodePage properties are then removed, and any other node type yields null.
 */
namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Destinations
{
    #region Namespaces
    using System;
    using System.Globalization;
    using System.Linq;

    using Ixvatro.Biml.Extensions;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
    using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Cube;
    using Ixvatro.Languages.Biml.Transformation.Destination;
    using Ixvatro.Utility.Extensions;
    using Ixvatro.Utility.Xml;
    #endregion

    /// <summary>
    /// Contains logic to translate Excel destination nodes.
    /// </summary>
    internal static class ExcelDestinationTranslator
    {
        /// <summary>
        /// Translates the Acme component model into a SSIS component node.
        /// </summary>
        /// <param name="node">Node to be translated.</param>
        /// <param name="parentItem">The parent framework item.</param>
        /// <param name="context">Current context.</param>
        /// <returns>Flow framework base.</returns>
        [AstToSsisTranslator(typeof(AstExcelDestinationNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstExcelDestinationNode excelDestination = node as AstExcelDestinationNode;

            if (excelDestination != null)
            {
                // This writes to the input node itself, so the flag stays false after translation
                // returns.
                excelDestination.UseFastLoadIfAvailable = false;
                Component component = OleDbDestinationTranslator.Translate(excelDestination, parentItem, context);
                // A null resource string converts to 0, and a non-numeric one throws
                // FormatException.
                int version = Convert.ToInt32(context.VersionResource.GetString("ExcelDestinationVersion"), CultureInfo.InvariantCulture);
                component.ComponentClassId = context.VersionResource.GetString("ExcelDestinationId");
                component.Version = version;
                component.ContactInfo = context.VersionResource.GetString("ExcelDestinationContactInfo");

                PipelineProperty openRowset = component.properties.Where(p => p.Name == "OpenRowset").FirstOrDefault();
                // Brackets are removed, not replaced, so [Sheet1$] becomes Sheet1$; a missing,
                // empty or whitespace-only value is left as it is.
                if (openRowset != null && !openRowset.Value.UnescapedValue.IsNullOrWhiteSpace())
                {
                    openRowset.Value = new UnencodedXml(openRowset.Value.UnescapedValue.Replace("[", string.Empty).Replace("]", string.Empty));
                }

                // Each of the two properties is removed only if present; if a property is absent,
                // nothing changes.
                PipelineProperty fastLoadProperty = component.properties.FirstOrDefault(item => item.Name == "AlwaysUseDefaultCodePage");

                if (fastLoadProperty != null)
                {
                    component.properties.Remove(fastLoadProperty);
                }

                PipelineProperty codePageProperty = component.properties.FirstOrDefault(item => item.Name == "DefaultCodePage");

                if (codePageProperty != null)
                {
                    component.properties.Remove(codePageProperty);
                }

                return component;
            }

            return null;
        }
    }
}
