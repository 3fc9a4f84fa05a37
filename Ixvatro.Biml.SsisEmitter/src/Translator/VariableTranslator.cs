/*
 * Turns Biml variable nodes into SSIS variable models and keeps each result in a static dictionary
 * keyed by the source node, so later lookups can find a variable's model and its DTSID.
 * ProcessCollection feeds user variables and qualifying system variables through ToSsisModel,
 * which builds the properties and value, registers any parent-package configuration, and stores
 * the result. GetProcessedVariable and GetVariableId see only variables translated since the last
 * Cleanup, so translation must come before lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model;
using Ixvatro.Biml.SsisEmitter.Model.ControlFlow;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    public static class VariableTranslator
    {
        /// <summary>
        /// Empties the dictionary shared by all methods here, so lookups after this return null
        /// until variables are translated again.
        /// </summary>
        public static void Cleanup()
        {
            if (_allVariables != null)
            {
                _allVariables.Clear();
            }
        }

        /// <summary>
        /// Returns the model stored by ToSsisModel for this node, or null when the node has not
        /// been translated since the last Cleanup.
        /// </summary>
        public static IVariable GetProcessedVariable(AstVariableNode astVariableNode)
        {
            IVariable variable = null;

            _allVariables.TryGetValue(astVariableNode, out variable);

            return variable;
        }

        /// <summary>
        /// Gives the DTSID of a translated variable, and null for a null node or one not yet
        /// translated.
        /// </summary>
        public static string GetVariableId(AstVariableNode astVariableNode)
        {
            if (astVariableNode == null)
            {
                return null;
            }

            var variable = GetProcessedVariable(astVariableNode);

            if (variable != null)
            {
                // ToSsisModel adds a DTSID property to every variable it stores, so First finds
                // one here.
                var dtsProperty = variable.Properties.First(item => item.Name == "DTSID");
                if (dtsProperty != null)
                {
                    return dtsProperty.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns models for every user variable, followed by the system variables that qualify
        /// below. Any translation failure reaches the caller as AlreadyReportedValidationException
        /// from ToSsisModel.
        /// </summary>
        public static VulcanCollection<IVariable> ProcessCollection(VulcanCollection<AstVariableNode> userVariables, VulcanCollection<AstVariableNode> systemVariables, IFrameworkItem parentItem, Context context)
        {
            var variablesDeclared = new List<string>();

            VulcanCollection<IVariable> variables = new VulcanCollection<IVariable>();

            // Depending on specialization, we'll have a set of user variables and system variables, explicitly declared by the
            // user. Because the user is allowed to declare these explicitly, we need to make sure we do not create duplicates
            // as a result of the SSIS runtime needed the generated object.
            foreach (AstVariableNode variable in userVariables)
            {
                variables.Add(ToSsisModel(variable, parentItem, context));
                variablesDeclared.Add(variable.QualifiedName);
            }
            
            // We also need to make sure to account for system variables with non-default values.
            foreach (AstVariableNode variable in systemVariables)
            {
                // A DBNull variable's current value is null. Any other value is converted to its
                // declared type and formatted for the target SSIS version, just as ToSsisModel
                // does, so it can be compared with the type's default.
                string currentValue = variable.DataType == TypeCode.DBNull ? null : Utility.ConvertValue(Convert.ChangeType(variable.Value, variable.DataType, CultureInfo.InvariantCulture), context.SsisVersion);
                // A system variable is emitted only when it is writable, is not at its type's
                // default, and was not already emitted as a user variable with the same qualified
                // name. A read-only system variable is skipped whatever its value.
                if (!variable.ReadOnly && currentValue != Utility.GetDefaultValueForType(variable, context) && !variablesDeclared.Contains(variable.QualifiedName))
                {
                    variables.Add(ToSsisModel(variable, parentItem, context));
                }
            }
            
            return variables;
        }

        /// <summary>
        /// Failures anywhere in translation, including the system-variable check, are reported
        /// through the context and reach the caller as AlreadyReportedValidationException.
        /// </summary>
        public static IVariable ToSsisModel(AstVariableNode astVariableNode, IFrameworkItem parentItem, Context context)
        {
            try
            {
                // We only emit variables for which the emitter is responsible
                if (astVariableNode.IsSystemVariable && astVariableNode.ReadOnly)
                {
                    // Writable system variables pass this check, which is how ProcessCollection
                    // can emit non-default system variables.
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The variable {0} cannot be emitted, because it is a System variable.", astVariableNode.Name), "astVariableNode");
                }

                IVariable variable = Variable.CreateVariable(parentItem, context);

                // The raw Value is the expression text only when EvaluateAsExpression is set.
                // Otherwise Expression is null.
                variable.Properties.Add(Utility.CreateProperty(context, variable, "Expression", astVariableNode.EvaluateAsExpression ? astVariableNode.Value : null));
                variable.Properties.Add(Utility.CreateProperty(context, variable, "EvaluateAsExpression", astVariableNode.EvaluateAsExpression));
                // Variables without a namespace go into User.
                variable.Properties.Add(Utility.CreateProperty(context, variable, "Namespace", astVariableNode.Namespace ?? "User"));
                variable.Properties.Add(Utility.CreateProperty(context, variable, "ReadOnly", astVariableNode.ReadOnly));
                variable.Properties.Add(Utility.CreateProperty(context, variable, "RaiseChangedEvent", astVariableNode.RaiseChangedEvent));

                // IncludeInDebugDump is not exposed prior to SSIS 2012
                if (context.SsisVersion != SsisVersion.SqlServer2008)
                {
                    // If we're dealing with the default value, set it based on the data type - string does not support debug dump.
                    if (astVariableNode.IncludeInDebugDump == IncludeInDebugDump.Default)
                    {
                        // Default picks 2345 for String variables and 6789 for every other type.
                        variable.Properties.Add(Utility.CreateProperty(context, variable, "IncludeInDebugDump", astVariableNode.DataType == TypeCode.String ? 2345 : 6789));
                    }
                    else
                    {
                        // An explicit Include gives 6789. Any other explicit setting gives 2345.
                        variable.Properties.Add(Utility.CreateProperty(context, variable, "IncludeInDebugDump", astVariableNode.IncludeInDebugDump == IncludeInDebugDump.Include ? 6789 : 2345));
                    }
                }
            
                variable.Properties.Add(Utility.CreateProperty(context, variable, "ObjectName", astVariableNode.SsisSafeName));
            
                // A set node Id is written in braced, upper-case form. An unset Id equal to new
                // Guid() gets a generated SSIS-formatted GUID instead.
                variable.Properties.Add(Utility.CreateProperty(context, variable, "DTSID", astVariableNode.Id != new Guid() ? astVariableNode.Id.ToString("B").ToUpper(CultureInfo.InvariantCulture) : Utility.CreateSsisFormattedGuid()));
                variable.Properties.Add(Utility.CreateProperty(context, variable, "Description", astVariableNode.CombineAnnotations(AnnotationType.Description)));
                variable.Properties.Add(Utility.CreateProperty(context, variable, "CreationName", string.Empty));


                VariableValue variableValue = new VariableValue(variable)
                {
                    DataType = Utility.ConvertToVariableDataType(astVariableNode.DataType)
                };

                string value = astVariableNode.Value;

                if (astVariableNode.EvaluateAsExpression)
                {
                    // For expressions, the stored value is the evaluated result rather than the
                    // expression text, so the switch below types the result.
                    value = Utility.EvaluateVariableExpression(astVariableNode, context).ToString();
                }

                switch (astVariableNode.DataType)
                {
                    // Only the first character's code point is kept; for example, "AB" yields 65.
                    // An empty or null value throws and is handled in the catch below.
                    case (TypeCode.Char):
                        variableValue.Value = new UnencodedXml(char.ConvertToUtf32(value, 0).ToString(CultureInfo.InvariantCulture)); // need a char#; i.e. - 123 for '{'
                        break;
                    case (TypeCode.Object):
                        // In BIDS, setting as a System.Object results in the DataSubtype being set to ManagedSerializable

                        variableValue.DataSubtype = "ManagedSerializable";
                        // Object variables ignore the node's Value and always get this fixed SOAP
                        // envelope.
                        variableValue.Value = new UnencodedXml("<SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:clr=\"http://schemas.microsoft.com/soap/encoding/clr/1.0\">\r\n        <SOAP-ENV:Body>\r\n          <xsd:anyType id=\"ref-1\" />\r\n        </SOAP-ENV:Body>\r\n      </SOAP-ENV:Envelope>");
                        break;
                    case (TypeCode.DBNull):
                        // Leave value as default (null)
                        break;
                    default:
                        // Other types are converted with the invariant culture; for example, "42"
                        // as Int32 becomes 42 before version-specific formatting and XML escaping.
                        // A value that cannot convert, such as "abc" as Int32, throws and is
                        // reported below.
                        variableValue.Value = new UnencodedXml(UnencodedXml.EscapeXml(Utility.ConvertValue(Convert.ChangeType(value, astVariableNode.DataType, CultureInfo.InvariantCulture), context.SsisVersion)));
                        break;
                }

                variable.VariableValue = variableValue;
            
                // A parent-package binding adds a configuration to the nearest package at or above
                // parentItem, targeting this variable's value path.
                if (!String.IsNullOrEmpty(astVariableNode.InheritFromPackageParentConfigurationString))
                {
                    IPackage packageParent = parentItem.FirstThisOrParent<IPackage>();

                    packageParent.Configurations.Add(ConfigurationTranslator.CreateParentVariableConfiguration(context, null, packageParent, astVariableNode.Name, astVariableNode.InheritFromPackageParentConfigurationString, GetVariablePath(astVariableNode)));    
                }

                // Indexer assignment replaces any earlier entry for the same node instead of
                // throwing, so translating a node twice keeps the latest model.
                _allVariables[astVariableNode] = variable;

                
                return variable;
            }
            catch (Exception ex)
            {
                // -1 marks an unknown position when the node has no XML mapping.
                int lineNumber = astVariableNode?.XmlMapping != null ? astVariableNode.XmlMapping.LineNumber : -1;
                int linePosition = astVariableNode?.XmlMapping != null ? astVariableNode.XmlMapping.LinePosition : -1;
                
                Utility.HandleEmitterException(context, astVariableNode, ex, lineNumber, linePosition);

                // The error has been reported above, so it is rethrown as already reported.
                throw new AlreadyReportedValidationException(ex);
            }
        }

        /// <summary>
        /// Builds the configuration target path by prefixing the name of each enclosing task. For
        /// example, a variable with qualified name Q in task Load inside a package gives
        /// \Package.Load.Variables[Q].Properties[Value].
        /// </summary>
        private static string GetVariablePath(AstVariableNode variableNode)
        {
            string path = ".Variables[" + variableNode.QualifiedName + "].Properties[Value]";

            for (AstTaskNode taskNode = variableNode.FirstParent<AstTaskNode>(); taskNode != null; taskNode = taskNode.FirstParent<AstTaskNode>())
            {
                if (taskNode is AstPackageNode)
                {
                    // The walk stops at the first package and writes the literal \Package rather
                    // than the package's name. With no package above, no prefix is added.
                    path = @"\Package" + path;
                    break;
                }
                path = "." + taskNode.Name + path;
            }

            return path;
        }

        /// <summary>
        /// Written only by ToSsisModel, emptied by Cleanup and read by both lookups, keyed by the
        /// node instances passed in.
        /// </summary>
        private static readonly Dictionary<AstVariableNode, IVariable> _allVariables = new Dictionary<AstVariableNode, IVariable>();
    }
}
