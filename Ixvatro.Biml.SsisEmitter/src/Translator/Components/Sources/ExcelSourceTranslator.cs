/*
 * Builds the Excel source component by delegating the whole component to the OLE DB source
 * translation and then changing only its identity. After the OLE DB component is built, its class
 * id, version and contact info are replaced with Excel-specific values read from the context's
 * version resource, so everything else matches the OLE DB source.
 */
using System;
using System.Data;
using System.Globalization;
using Ixvatro.Biml.Extensions;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.Dataflow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Database.Providers;
using Ixvatro.Utility.Logging;
using Microsoft.Data.SqlClient;

namespace Ixvatro.Biml.SsisEmitter.Translator.Components.Sources
{
    internal static class ExcelSourceTranslator
    {
        [AstToSsisTranslator(typeof(AstExcelSourceNode))]
        public static Ixvatro.Biml.SsisEmitter.Model.AstNode Translate(Ixvatro.Languages.Biml.AstNode node, IFrameworkItem parentItem, IR.Context context)
        {
            AstExcelSourceNode typedNode = node as AstExcelSourceNode;
            if (typedNode != null)
            {
                // We're using ole db implementation underpin the excel source.
                Component component = OleDbSourceTranslator.TranslateOleDbSourceComponent(typedNode, parentItem, context);
                // The version resource holds the version as a string; parsing with the invariant
                // culture keeps the result the same on any machine locale.
                int excelSourceVersion = Convert.ToInt32(context.VersionResource.GetString("ExcelSourceVersion"), CultureInfo.InvariantCulture);
                component.ComponentClassId = context.VersionResource.GetString("ExcelSourceId");
                component.Version = excelSourceVersion;
                component.ContactInfo = context.VersionResource.GetString("ExcelSourceContactInfo");
                return component;
            }

            return null;
        }
    }
}
