/*
 * Turns a Biml parameter node into an SSIS package parameter model. Translate adds a fixed set of
 * properties and builds a ParameterValue according to the parameter's type code. For a sensitive
 * parameter in a package that encrypts sensitive data, it serialises that value, encrypts it and
 * stores the encrypted form instead. Any failure is reported through the emitter's error handler
 * with the parent's source position and rethrown wrapped as already reported.
 */
using System;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.DataType;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Encryption;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    internal static class PackageParameterTranslator
    {
        /// <summary>The PackageParameterTranslator method.</summary>
        public static PackageParameter Translate(AstParameterNode astParameterNode, IFrameworkItem parentItem, Context context)
        {
            try
            {
                PackageParameter parameter = new PackageParameter(parentItem);

                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "DTSID", Utility.CreateSsisFormattedGuid()));
                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "ObjectName", astParameterNode.Name));
                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "CreationName", string.Empty));
                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "Description", astParameterNode.CombineAnnotations(AnnotationType.Documentation)));

                if (astParameterNode.IncludeInDebugDump == Ixvatro.Languages.Biml.Task.IncludeInDebugDump.DoNotInclude)
                {
                    // This property is added only for DoNotInclude; for any other setting it is
                    // absent.
                    parameter.Properties.Add(Utility.CreateProperty(context, parameter, "IncludeInDebugDump", 100));
                }

                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "Required", BoolNum(astParameterNode.IsRequired)));
                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "Sensitive", BoolNum(astParameterNode.IsSensitive)));
                parameter.Properties.Add(Utility.CreateProperty(context, parameter, "DataType", (int)Utility.ConvertToVariableDataType(astParameterNode.DataType)));

                ParameterValue value = new ParameterValue(parameter)
                {
                    Name = "ParameterValue",
                    DataType = Utility.ConvertToVariableDataType(astParameterNode.DataType),
                };

                switch (astParameterNode.DataType)
                {
                    // Object parameters ignore the node's Value and always get this fixed, empty
                    // serialised envelope.
                    case System.TypeCode.Object:
                        value.DataSubtype = "ManagedSerializable";
                        value.Value = new UnencodedXml(
                            @"<SOAP-ENV:Envelope SOAP-ENV:encodingStyle=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:SOAP-ENC=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:clr=""http://schemas.microsoft.com/soap/encoding/clr/1.0"">
        <SOAP-ENV:Body>
          <xsd:anyType id=""ref-1"" />
        </SOAP-ENV:Body>
      </SOAP-ENV:Envelope>");
                        break;
                    case System.TypeCode.Char:
                        // Stores the code point of the first character as invariant text; for
                        // example, A becomes 65. A surrogate pair at the start counts as one code
                        // point, and an empty value throws and lands in the catch.
                        value.Value = new UnencodedXml(char.ConvertToUtf32(astParameterNode.Value, 0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case System.TypeCode.DateTime:
                        // DateTime text is escaped but is not parsed or reformatted.
                        value.Value = new UnencodedXml(UnencodedXml.EscapeXml(astParameterNode.Value));
                        break;
                    // DBNull leaves Value unset.
                    case System.TypeCode.DBNull:
                        break;
                    case TypeCode.Boolean:
                    default:
                        // Boolean and every other type: the text is converted with invariant
                        // culture, formatted for the target version by Utility.ConvertValue, then
                        // escaped. Text that does not convert throws into the catch.
                        value.Value = new UnencodedXml(UnencodedXml.EscapeXml(Utility.ConvertValue(Convert.ChangeType(astParameterNode.Value, astParameterNode.DataType, System.Globalization.CultureInfo.InvariantCulture), context.SsisVersion)));
                        break;
                }

                // The package may be null; the null-conditional tests below then fail and the
                // value stays plain.
                AstPackageNode package = astParameterNode.FirstThisOrParent<AstPackageNode>();

                if (astParameterNode.IsSensitive)
                {
                    if (package?.ProtectionLevel == ProtectionLevel.EncryptSensitiveWithPassword || package?.ProtectionLevel == ProtectionLevel.EncryptSensitiveWithUserKey)
                    {
                        // Sets the mapping name used when the value is serialised on the next
                        // line.
                        value.XmlMapping.PropertyName = "ParameterValue";

                        string valueXml = value.EmitAllXml();

                        // The wrapper declares the DTS prefix so that DTS-prefixed names in the
                        // fragment resolve when parsed; its first child is the value element.
                        XElement element = XElement.Parse("<Wrapper xmlns:DTS=\"www.microsoft.com/SqlServer/Dts\">" + valueXml + "</Wrapper>").Elements().First();

                        ParameterValue encryptedValue = new ParameterValue(parameter)
                        {
                            Name = "ParameterValue",
                            DataType = value.DataType,
                        };

                        if (package?.ProtectionLevel == ProtectionLevel.EncryptSensitiveWithUserKey)
                        {
                            // User-key mode encrypts the element's value in place and marks it
                            // with Encrypted set to 1.
                            element.EncryptValueWithUserKey(Encoding.Unicode, true);
                            element.SetAttributeValue("Encrypted", 1);

                            encryptedValue.Value = new UnencodedXml(element.ToString());
                            parameter.ParameterValue = encryptedValue;
                        }
                        else
                        {
                            // Password mode encrypts with the package password and stores the
                            // returned element.
                            var encryptedElement = element.EncryptWithPassword(package.PackagePassword);
                            encryptedValue.Value = new UnencodedXml(encryptedElement.ToString());
                            parameter.ParameterValue = encryptedValue;
                        }
                    }
                    else
                    {
                        parameter.ParameterValue = value;
                    }
                }
                else
                {
                    parameter.ParameterValue = value;
                }

                return parameter;
            }
            catch (Exception ex)
            {
                // Source position of the parent item, or -1 when there is no parent or no mapping.
                int lineNumber = (parentItem != null && parentItem.XmlMapping != null) ? parentItem.XmlMapping.LineNumber : -1;
                int serializeLinePosition = (parentItem != null && parentItem.XmlMapping != null) ? parentItem.XmlMapping.LinePosition : -1;
                Utility.HandleEmitterException(context, null, ex, lineNumber, serializeLinePosition);
                // The wrapper marks the error as already reported, so callers do not report it
                // again.
                throw new AlreadyReportedValidationException(ex);
            }

        }

        /// <summary>
        /// Maps true to 1 and false to 0 for the numeric Required and Sensitive properties.
        /// </summary>
        static int BoolNum(bool value)
        {
            if (value)
            {
                return 1;
            }

            return 0;
        }
    }
}
