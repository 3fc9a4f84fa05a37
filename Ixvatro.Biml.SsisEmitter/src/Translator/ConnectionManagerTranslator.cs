/*
 * Turns Biml connection references into SSIS connection manager models and provides string and XML
 * helpers used when emitting connection data. ToSsisModel first offers the connection to
 * TranslatorManagement.Lower, which selects a specific translator. When that returns null, it
 * falls back to TranslateConnectionBase, which writes only the properties common to every
 * connection manager. The object-data builders produce element-or-attribute XML text, with the
 * layout chosen by SSIS version. WriteConnectionParameter emits project-level parameter entries
 * through an XmlWriter.
 */
using System;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Biml.SsisEmitter.IR;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.Translator.PlugIns;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Utility.Xml;
using System.Collections.Generic;
using System.Text;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Extensions;
using System.Xml;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    /// <summary>
    /// Stateless; all methods depend only on their arguments.
    /// </summary>
    public static class ConnectionManagerTranslator
    {
        public static IConnectionManager ToSsisModel(AstConnectionReferenceBaseNode connectionReferenceBaseNode,
            IFrameworkItem parentItem, Context context)
        {
            // Lower receives both the connection and its reference, so a matching translator can
            // read reference-level settings as well.
            var ccon = TranslatorManagement.Lower<ConnectionManager>(connectionReferenceBaseNode.Connection, connectionReferenceBaseNode, parentItem, context);

            if (ccon != null)
            {
                // This is the value for the connectionmanager in the DTSX
                ccon.DtsNamespace = "www.microsoft.com/SqlServer/Dts";

                // Only connection managers from a matched translator get DtsNamespace set here;
                // the generic fallback result is returned without it.
                return ccon;
            }
            else
            {
                ccon = (ConnectionManager)TranslateConnectionBase(connectionReferenceBaseNode, parentItem, context);
            }

            return ccon;
        }

        /// <summary>
        /// Connection translators are handed the connection reference; this splits it into the
        /// reference and its connection when the connection is a TConnection.
        /// </summary>
        public static bool TryMatch<TConnection>(Ixvatro.Languages.Biml.AstNode node, out AstConnectionReferenceBaseNode connectionReferenceBaseNode, out TConnection connectionNode)
            where TConnection : class
        {
            // If node is a reference but its connection is not a TConnection, the method returns
            // false with the reference output still set; a non-reference node leaves both outputs
            // null.
            connectionReferenceBaseNode = node as AstConnectionReferenceBaseNode;
            connectionNode = connectionReferenceBaseNode?.Connection as TConnection;
            return connectionNode != null;
        }

        public static IConnectionManager TranslateConnectionBase(AstConnectionReferenceBaseNode connectionReferenceBaseNode, IFrameworkItem parentItem, Context context)
        {
            // Produces a generic connection manager that holds only shared properties; it has no
            // connection-string or type-specific data.
            var ccon = ConnectionManager.CreateConnectionManager(parentItem, context);

            ccon.Properties.Add(Utility.CreateProperty(context, ccon, "DelayValidation", connectionReferenceBaseNode.Connection.DelayValidation));
            ccon.Properties.Add(Utility.CreateProperty(context, ccon, "ObjectName", connectionReferenceBaseNode.Connection.Name));
            // A non-empty reference Id is reused in braced, uppercase form, such as
            // {3F2504E0-4F89-11D3-9A0C-0305E82C3301}, so the DTSID stays the same across builds;
            // an empty Id gets a new random GUID.
            ccon.Properties.Add(Utility.CreateProperty(context, ccon, "DTSID",
                connectionReferenceBaseNode.Id == Guid.Empty ? Utility.CreateSsisFormattedGuid() : connectionReferenceBaseNode.Id.ToString("B").ToUpper(CultureInfo.InvariantCulture)));
            ccon.Properties.Add(Utility.CreateProperty(context, ccon, "Description", connectionReferenceBaseNode.CombineAnnotations(AnnotationType.Documentation)));

            if (context.SsisVersion >= SsisVersion.Ssis2012)
            {
                // refId is written only for 2012 and later formats, taken from the manager's own
                // RefId.
                ccon.Properties.Add(Utility.CreateProperty(context, ccon, "refId", ccon.RefId));
            }

            // Expressions on the reference fully replace those on the connection; the two sets are
            // never merged.
            if (connectionReferenceBaseNode.Expressions.Count > 0)
            {
                foreach (var prop in connectionReferenceBaseNode.Expressions)
                {
                    ccon.Expressions.Add(PropertyExpressionTranslator.CreatePropertyExpression(ccon, prop, context));
                }
            }
            else
            {
                foreach (var prop in connectionReferenceBaseNode.Connection.Expressions)
                {
                    // Connection-level expressions also receive the nearest parent task, which can
                    // be null when the reference is not inside a task.
                    ccon.Expressions.Add(PropertyExpressionTranslator.CreatePropertyExpression(ccon, prop,
                        connectionReferenceBaseNode.FirstParent<AstTaskNode>(), context));
                }
            }

            return ccon;
        }

        public static string CreateGenericObjectData(string rootName, Dictionary<string, object> rootProperties, SsisVersion ssisVersion)
        {
            // Shortcut for a root element with the DTS namespace and no nested element; an empty
            // nestedName skips the nested part.
            return CreateGenericObjectData(rootName, rootProperties, string.Empty, null, ssisVersion, true);
        }

        public static string CreateGenericObjectData(string rootName, Dictionary<string, object> rootProperties, string nestedName, Dictionary<string, object> nestedProperties, SsisVersion ssisVersion, bool includeDtsNamespace)
        {
            StringBuilder objectData = new StringBuilder();
            if (includeDtsNamespace)
            {
                // The root tag is left open so that the version-specific code below can decide
                // where '>' goes.
                objectData.AppendFormat(CultureInfo.InvariantCulture, "<DTS:{0} xmlns:DTS=\"www.microsoft.com/SqlServer/Dts\" ", rootName);
            }
            else
            {
                objectData.AppendFormat(CultureInfo.InvariantCulture, "<{0} ", rootName);
            }

            // Before 2012, properties are child elements, so the root tag closes right away; from
            // 2012 on they are attributes and the tag closes after them.
            if (ssisVersion < SsisVersion.Ssis2012)
            {
                objectData.Append(">");
            }

            if (rootProperties != null)
            {
                foreach (KeyValuePair<string, object> property in rootProperties)
                {
                    CreateProperty(objectData, ssisVersion, property, includeDtsNamespace);
                }
            }

            if (ssisVersion >= SsisVersion.Ssis2012)
            {
                objectData.Append(">");
            }

            // A null, empty or whitespace nestedName leaves out the nested element entirely.
            if (!string.IsNullOrWhiteSpace(nestedName))
            {
                if (includeDtsNamespace)
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "<DTS:{0} ", nestedName);
                }
                else
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "<{0} ", nestedName);
                }

                if (ssisVersion < SsisVersion.Ssis2012)
                {
                    objectData.Append(">");
                }

                if (nestedProperties != null)
                {
                    foreach (KeyValuePair<string, object> property in nestedProperties)
                    {
                        CreateProperty(objectData, ssisVersion, property, includeDtsNamespace);
                    }
                }

                if (ssisVersion >= SsisVersion.Ssis2012)
                {
                    // From 2012 the nested element is self-closing with its properties as
                    // attributes, for example <DTS:Inner DTS:A="1" />; earlier versions write an
                    // explicit end tag after the child property elements.
                    objectData.Append(" />");
                }
                else if (includeDtsNamespace)
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "</DTS:{0}>", nestedName);
                }
                else
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "</{0}>", nestedName);
                }
            }

            // The root always gets an explicit end tag, so in 2012 form a root without nested
            // content looks like <DTS:Root DTS:A="1"></DTS:Root>.
            if (includeDtsNamespace)
            {
                objectData.AppendFormat(CultureInfo.InvariantCulture, "</DTS:{0}>", rootName);
            }
            else
            {
                objectData.AppendFormat(CultureInfo.InvariantCulture, "</{0}>", rootName);
            }

            return objectData.ToString();
        }

        /// <summary>
        /// Writes each property as its own child element, with the key as the tag name, for example
        /// &lt;Root&gt;&lt;Server&gt;value&lt;/Server&gt;&lt;/Root&gt;.
        /// </summary>
        public static string CreateFlatElementContainer(string rootName, Dictionary<string, object> rootProperties)
        {
            StringBuilder objectData = new StringBuilder();
            objectData.AppendFormat(CultureInfo.InvariantCulture, "<{0}>", rootName);
            if (rootProperties != null)
            {
                foreach (KeyValuePair<string, object> property in rootProperties)
                {
                    // Values are turned into text with plain ToString and escaped, without the
                    // version-aware ConvertValue step; keys are written without escaping.
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "<{0}>{1}</{0}>",
                        property.Key, UnencodedXml.EscapeXml(property.Value.ToString()));
                }
            }
            objectData.AppendFormat(CultureInfo.InvariantCulture, "</{0}>", rootName);
            return objectData.ToString();
        }

        /// <summary>
        /// Create SSIS XML for a property
        /// </summary>
        /// <param name="objectData"></param>
        /// <param name="ssisVersion"></param>
        /// <param name="property"></param>
        /// <param name="includeDtsNamespace"></param>
        private static void CreateProperty(StringBuilder objectData, SsisVersion ssisVersion, KeyValuePair<string, object> property, bool includeDtsNamespace)
        {
            // Values are converted with Utility.ConvertValue for the target version and then
            // escaped, while keys are inserted as given.
            if (ssisVersion >= SsisVersion.Ssis2012)
            {
                if (includeDtsNamespace)
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, " DTS:{0}=\"{1}\"",
                        property.Key, UnencodedXml.EscapeXml(Utility.ConvertValue(property.Value, ssisVersion)));
                }
                else
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, " {0}=\"{1}\"",
                        property.Key, UnencodedXml.EscapeXml(Utility.ConvertValue(property.Value, ssisVersion)));
                }
            }
            else
            {
                if (includeDtsNamespace)
                {
                    // In the pre-2012 layout the property name is an attribute of a Property
                    // element and the value is its text.
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "<DTS:Property DTS:Name=\"{0}\">{1}</DTS:Property>",
                        property.Key, UnencodedXml.EscapeXml(Utility.ConvertValue(property.Value, ssisVersion)));
                }
                else
                {
                    objectData.AppendFormat(CultureInfo.InvariantCulture, "<Property Name=\"{0}\">{1}</Property>",
                        property.Key, UnencodedXml.EscapeXml(Utility.ConvertValue(property.Value, ssisVersion)));
                }
            }
        }

        /// <summary>
        /// Writes one SSIS:Parameter element for a connection property and flushes the writer; the
        /// caller owns the writer and where it is positioned.
        /// </summary>
        public static void WriteConnectionParameter<T>(XmlWriter packageInfoWriter, IConnectionManager connection, string propertyName, T value, bool isSensitive = false, bool omitSensitiveValue = false)
        {
            string dataType = string.Empty;
            bool hasValue = false;
            string valueAsString;

            // The SSIS DataType is the numeric System.TypeCode of T: String is 18, Int32 is 9 and
            // Boolean is 3, and any other type is treated as String.
            if (typeof(T) == typeof(string))
            {
                // Only strings can lack a value; a null string leaves out the Value property but
                // still writes DataType.
                hasValue = value != null;
                valueAsString = hasValue ? value.ToString() : string.Empty;
                dataType = Convert.ToString((int)TypeCode.String, CultureInfo.InvariantCulture);
            }
            else if (typeof(T) == typeof(int))
            {
                hasValue = true;
                valueAsString = value.ToString();
                dataType = Convert.ToString((int)TypeCode.Int32, CultureInfo.InvariantCulture);
            }
            else if (typeof(T) == typeof(bool))
            {
                hasValue = true;
                // Booleans become lowercase text, so true is written as "true".
                valueAsString = value.ToString().ToLowerInvariant();
                dataType = Convert.ToString((int)TypeCode.Boolean, CultureInfo.InvariantCulture);
            }
            else
            {
                hasValue = true;
                valueAsString = value.ToString();
                dataType = Convert.ToString((int)TypeCode.String, CultureInfo.InvariantCulture);
            }

            // For connection "Src" and property "ServerName", the parameter is named
            // "CM.Src.ServerName".
            string parameterName = connection.Name + "." + propertyName;

            packageInfoWriter.WriteStartElement("SSIS", "Parameter", "www.microsoft.com/SqlServer/SSIS");
            packageInfoWriter.WriteAttributeString("SSIS", "Name", "www.microsoft.com/SqlServer/SSIS", "CM." + parameterName);

            packageInfoWriter.WriteStartElement("SSIS", "Properties", "www.microsoft.com/SqlServer/SSIS");
            SsisProject.WritePackageInfoProperty(packageInfoWriter, "ID", string.Empty);
            SsisProject.WritePackageInfoProperty(packageInfoWriter, "CreationName", string.Empty);
            SsisProject.WritePackageInfoProperty(packageInfoWriter, "Description", string.Empty);
            SsisProject.WritePackageInfoProperty(packageInfoWriter, "IncludeInDebugDump", "0");
            SsisProject.WritePackageInfoProperty(packageInfoWriter, "Required", "0");
            // The Sensitive flag is written whether or not the value itself is omitted.
            SsisProject.WritePackageInfoProperty(packageInfoWriter, "Sensitive", isSensitive ? "1" : "0");
            // omitSensitiveValue suppresses the Value property even when a value exists.
            if (hasValue && !omitSensitiveValue)
            {
                SsisProject.WritePackageInfoProperty(packageInfoWriter, "Value", valueAsString, true);
            }

            SsisProject.WritePackageInfoProperty(packageInfoWriter, "DataType", dataType);
            // This closes Properties; the next end-element closes Parameter, so the two must stay
            // in this order.
            packageInfoWriter.WriteEndElement();

            packageInfoWriter.WriteEndElement();
            packageInfoWriter.Flush();
        }

        public static string GetTargetServerVersion(SsisVersion ssisVersion)
        {
            // Each supported version maps to a fixed code string, for example Ssis2016 gives
            // "130".
            switch (ssisVersion)
            {
                case SsisVersion.Ssis2005:
                    return "90";
                case SsisVersion.Ssis2008:
                    return "100";
                case SsisVersion.Ssis2008R2:
                    return "105";
                case SsisVersion.Ssis2012:
                    return "110";
                case SsisVersion.Ssis2014:
                    return "120";
                case SsisVersion.Ssis2016:
                    return "130";
                case SsisVersion.Ssis2017:
                    return "140";
                case SsisVersion.Ssis2019:
                    return "150";
                default:
                    // Any version not listed throws, with the version name in the message.
                    throw new Exception("The connection does not support a TargetServerVersion of '" + ssisVersion.ToString() + "'.");
            }
        }
    }
}
