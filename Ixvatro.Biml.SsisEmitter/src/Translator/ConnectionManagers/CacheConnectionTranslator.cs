/*
 * Translates a cache connection node into an SSIS connection manager whose ObjectData carries
 * cache settings and one element per raw file format column. Translate matches the node and calls
 * the typed Translate overload, which builds the base manager and adds the CreationName "CACHE".
 * For targets older than SSIS 2012 it writes every property and column field, inserting the
 * columns after RetainData; for newer targets it writes only set values and groups the columns
 * under CacheColumns. CreateColumn builds each column element. GenerateConnectionParameters stores
 * parameter XML for the manager in the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Logging;
using Ixvatro.Utility.LicenseKeys;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator.ConnectionManagers
{
    internal static class CacheConnectionTranslator
    {
        /// <summary>
        /// Returns null when TryMatch cannot resolve both the reference node and the cache node.
        /// </summary>
        [AstToSsisTranslator(typeof(AstCacheConnectionNode))]
        public static IAstNode Translate(AstNode node, IFrameworkItem parentItem, Context context)
        {
            AstConnectionReferenceBaseNode connectionReferenceBaseNode;
            AstCacheConnectionNode sourceNode;
            if (ConnectionManagerTranslator.TryMatch(node, out connectionReferenceBaseNode, out sourceNode))
            {
                return Translate(connectionReferenceBaseNode, sourceNode, parentItem, context);
            }

            return null;
        }

        public static IConnectionManager Translate(AstConnectionReferenceBaseNode connectionReferenceBaseNode, AstCacheConnectionNode node, IFrameworkItem parentItem, Context context)
        {
            // Declared before the try so the finally block ends the log entry on every exit path.
            LogEvent dataItem = null;
            try
            {
                dataItem = LoggingManager.TryDefaultLogStart(false, "Emit SSIS Connection Manager", "AstCacheConnectionNode", node.ScopedName);
                var connectionManager = ConnectionManagerTranslator.TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
                connectionManager.Properties.Add(Utility.CreateProperty(context, connectionManager, "CreationName", "CACHE"));

                // For an SSIS 2012 or newer target with no PersistFileConnection and an empty
                // connection string, all three checks fail and the dictionary stays empty.
                var connectionProperties = new Dictionary<string, object>();
                if (context.SsisVersion < SsisVersion.Ssis2012 || node.PersistFileConnection != null)
                {
                    // UseFile is 0 when PersistFileConnection is null and -1 otherwise; for 2012
                    // and later it is written only in the -1 case.
                    connectionProperties.Add("UseFile", node.PersistFileConnection == null ? 0 : -1);
                }
                // Before SSIS 2012, UseEncryption and RetainData are always written with fixed
                // values, and RetainData is later the anchor for the columns.
                if (context.SsisVersion < SsisVersion.Ssis2012)
                {
                    connectionProperties.Add("UseEncryption", 0);
                    connectionProperties.Add("RetainData", -1);
                }
                // Before SSIS 2012, the connection string is written even when it is empty; for
                // later targets it is written only when it is non-empty.
                if (context.SsisVersion < SsisVersion.Ssis2012 || !string.IsNullOrEmpty(node.RenderedConnectionString))
                {
                    connectionProperties.Add("ConnectionString", node.RenderedConnectionString);
                }


                var objectData = XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("ConnectionManager", connectionProperties, context.SsisVersion));
                if (context.SsisVersion < SsisVersion.Ssis2012){
                    // Finds the RetainData property by its namespaced Name attribute; if it is not
                    // found, no columns are written for the older format.
                    var anchor = objectData.Descendants(XName.Get("Property", "www.microsoft.com/SqlServer/Dts")).FirstOrDefault(item => item.Attribute(XName.Get("Name", "www.microsoft.com/SqlServer/Dts")).Value == "RetainData");
                    if (anchor != null)
                    {
                        // Moving the anchor to each new element keeps the columns in source order.
                        // Adding every column after the original anchor would reverse them.
                        foreach (var column in node.RawFileFormat.Columns)
                        {
                            var element = CreateColumn(column, context);
                            anchor.AddAfterSelf(element);
                            anchor = element;
                        }
                    }
                }
                else if (node.RawFileFormat.Columns.Count > 0)
                {
                    XElement elements = new XElement(XName.Get("CacheColumns", "www.microsoft.com/SqlServer/Dts"));
                    objectData.Add(elements);
                    foreach (var column in node.RawFileFormat.Columns)
                    {
                        var element = CreateColumn(column, context);
                        elements.Add(element);
                    }
                }

                connectionManager.ObjectData = new UnencodedXml(objectData);

                GenerateConnectionParameters(context, node, connectionManager);

                return connectionManager;
            }
            finally
            {
                dataItem.LogEnd();
            }
        }

        /// <summary>
        /// Converts the column's data type, then lets a non-Unknown SsisDataTypeOverride replace
        /// it. Each call gets a freshly generated DTSID.
        /// </summary>
        private static XElement CreateColumn(AstCacheColumnNode columnNode, Context context)
        {
            var dataType = Utility.ConvertToSsisDataType(columnNode.DataType);
            if (columnNode.SsisDataTypeOverride != SsisDataType.Unknown)
            {
                dataType = columnNode.SsisDataTypeOverride;
            }
            
            var columnProperties = new Dictionary<string, object>()
            {
                { "DataType", (int)dataType },
                { "ObjectName", columnNode.Name },
                { "DTSID", Utility.CreateSsisFormattedGuid() },
                { "CreationName", string.Empty }
            };
            // Before SSIS 2012 every numeric field is written, including zeros. For later targets
            // zero values are left out, so a column with Length 0 and Precision 0 gets neither
            // property.
            if (context.SsisVersion < SsisVersion.Ssis2012 || columnNode.CodePage != 0)
            {
                columnProperties.Add("CodePage", columnNode.CodePage);
            }
            var annotation = columnNode.CombineAnnotations(AnnotationType.Description);
            // The combined Description annotations are written on older targets even when empty,
            // and on newer targets only when non-empty.
            if (context.SsisVersion < SsisVersion.Ssis2012 || !string.IsNullOrEmpty(annotation))
            {
                columnProperties.Add("Description", annotation);
            }
            if (context.SsisVersion < SsisVersion.Ssis2012 || columnNode.Length != 0)
            {
                columnProperties.Add("Length", columnNode.Length);
            }
            if (context.SsisVersion < SsisVersion.Ssis2012 || columnNode.IndexPosition != 0)
            {
                columnProperties.Add("IndexPosition", columnNode.IndexPosition);
            }
            if (context.SsisVersion < SsisVersion.Ssis2012 || columnNode.Precision != 0)
            {
                columnProperties.Add("Precision", columnNode.Precision);
            }
            if (context.SsisVersion < SsisVersion.Ssis2012 || columnNode.Scale != 0)
            {
                columnProperties.Add("Scale", columnNode.Scale);
            }
            
            // Each column is serialized with the same generic object data helper as the connection
            // itself, using "CacheColumn" as the element name.
            return XElement.Parse(ConnectionManagerTranslator.CreateGenericObjectData("CacheColumn", columnProperties, context.SsisVersion));
        }

        /// <summary>
        /// Writes the parameters as an XML fragment and stores the text in
        /// context.ConnectionParameters under this connection manager, replacing any earlier entry.
        /// </summary>
        private static void GenerateConnectionParameters(Context context, AstCacheConnectionNode node, IConnectionManager connectionManager)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, new System.Xml.XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
            {
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "ConnectionString", node.RenderedConnectionString);
                // RetainData and UseEncryption are fixed at true and false whatever the target
                // version. Only UseFile depends on the node.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "RetainData", true);
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "UseEncryption", false);
                // True exactly when a PersistFileConnection is set, which matches the -1 UseFile
                // value written into ObjectData.
                ConnectionManagerTranslator.WriteConnectionParameter(xmlWriter, connectionManager, "UseFile", node.PersistFileConnection != null);

                context.ConnectionParameters[connectionManager] = sb.ToString();
            }
        }
    }
}
