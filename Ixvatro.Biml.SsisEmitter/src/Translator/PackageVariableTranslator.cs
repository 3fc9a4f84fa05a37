/*
 * Creates a designer package variable that holds one named string value. Translate builds the
 * variable through PackageVariable.CreatePackageVariable and attaches its properties. On any
 * failure it reports the error with the parent's source position, then rethrows it wrapped as
 * already reported.
 */
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.DataType;
using System;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    internal static class PackageVariableTranslator
    {
        /// <summary>The PackageVariableTranslator method.</summary>
        public static IPackageVariable Translate(string objectId, string value, IFrameworkItem parentItem, Context context)
        {
            try
            {
                IPackageVariable packageVariable = PackageVariable.CreatePackageVariable(parentItem, context);

                packageVariable.Properties.Add(Utility.CreateProperty(context, packageVariable, "PackageVariableValue", value, SsisDataType.DT_BSTR));
                packageVariable.Properties.Add(Utility.CreateProperty(context, packageVariable, "Namespace", "dts-designer-1.0"));
                packageVariable.Properties.Add(Utility.CreateProperty(context, packageVariable, "ObjectName", objectId));
                packageVariable.Properties.Add(Utility.CreateProperty(context, packageVariable, "DTSID", Utility.CreateSsisFormattedGuid()));
                packageVariable.Properties.Add(Utility.CreateProperty(context, packageVariable, "Description", string.Empty));
                packageVariable.Properties.Add(Utility.CreateProperty(context, packageVariable, "CreationName", string.Empty));

                return packageVariable;
            }
            catch (Exception ex)
            {
                // -1 marks an unknown position when the parent or its mapping is missing.
                int lineNumber = (parentItem != null && parentItem.XmlMapping != null) ? parentItem.XmlMapping.LineNumber : -1;
                int serializeLinePosition = (parentItem != null && parentItem.XmlMapping != null) ? parentItem.XmlMapping.LinePosition : -1;
                Utility.HandleEmitterException(context, null, ex, lineNumber, serializeLinePosition);
                throw new AlreadyReportedValidationException(ex);
            }
        }
    }
}
