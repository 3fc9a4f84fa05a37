/*
 * Checks a Biml script project node and sends every finding to the given ValidationReporter.
 * Validate first checks the read-only and read-write variable references of any script project and
 * warns on each UInt16 data type. Only when the node is an AstComponentScriptProjectNode does it
 * go on to the buffer checks. Those checks pass each output buffer column to
 * AstDataflowColumnNodeValidator and report output buffers whose script names clash with an
 * earlier buffer. Nothing is returned and no node is changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Script;

namespace Ixvatro.Biml.Validator.Validators.ScriptProject
{
    internal static class AstScriptProjectNodeValidator
    {
        #region Public Methods

        /// <summary>
        /// The variable check applies to every script project, while the buffer checks need the
        /// component subtype, because only that type exposes input and output buffers.
        /// </summary>
        public static void Validate(ValidationReporter validationReporter, AstScriptProjectNode astScriptProjectNode)
        {
            ValidateUInt16VariableDataType(astScriptProjectNode, validationReporter);

            // The `as` cast yields null for any other subtype, so for those only the variable
            // warnings can be produced.
            AstComponentScriptProjectNode astComponentScriptProjectNode = astScriptProjectNode as AstComponentScriptProjectNode;

            if (astComponentScriptProjectNode != null)
            {
                ValidateScriptComponentProject(validationReporter, astComponentScriptProjectNode);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The two checks read the same node and share no state, so their order affects only the
        /// order in which messages are reported.
        /// </summary>
        private static void ValidateScriptComponentProject(ValidationReporter validationReporter, AstComponentScriptProjectNode astComponentScriptProjectNode)
        {
            ValidateOutputs(astComponentScriptProjectNode, validationReporter);
            ValidateBufferNames(astComponentScriptProjectNode, validationReporter);
        }

        private static void ValidateOutputs(AstComponentScriptProjectNode astComponentScriptProjectNode, ValidationReporter validationReporter)
        {
            // check for duplicate column names
            for (int i = 0; i < astComponentScriptProjectNode.OutputBuffers.Count; i++)
            {
                // Each output buffer is visited once by the outer loop, so its columns reach the
                // column validator below exactly once, in buffer order.
                AstComponentScriptProjectOutputBufferNode bufferA = astComponentScriptProjectNode.OutputBuffers[i];
                // start one further along to avoid running through the inner loop for check we've already done
                for (int j = i + 1; j < astComponentScriptProjectNode.OutputBuffers.Count; j++)
                {
                    AstComponentScriptProjectOutputBufferNode bufferB = astComponentScriptProjectNode.OutputBuffers[j];
                    foreach (AstComponentScriptProjectOutputBufferColumnNode outputColumnNodeA in bufferA.Columns)
                    {
                        string columnName = outputColumnNodeA.ScriptColumnName;
                        bool duplicateColumnsFound = bufferB.Columns.Any(item => item.ScriptColumnName == columnName);
                    }
                }

                // Check columns for additional required values
                foreach (AstComponentScriptProjectOutputBufferColumnNode bufferColumn in bufferA.Columns)
                {
                    // Column-level rules live in AstDataflowColumnNodeValidator; this loop only
                    // routes each output column there.
                    AstDataflowColumnNodeValidator.Validate(validationReporter, bufferColumn);
                }
            }
        }

        /// <summary>
        /// Builds a dictionary keyed by ScriptName in which the first buffer holding a key wins.
        /// Every later output buffer with the same key gets an Error on its Name. For example, with
        /// three output buffers whose ScriptName is "Rows", the first is stored and the second and
        /// third are each reported against the first.
        /// </summary>
        private static void ValidateBufferNames(AstComponentScriptProjectNode astComponentScriptProjectNode, ValidationReporter validationReporter)
        {
            Dictionary<string, AstNamedNode> names = new Dictionary<string, AstNamedNode>();

            if (astComponentScriptProjectNode != null)
            {
                // The input buffer is added before any output buffer, so on a clash the output
                // buffer is always the one reported, never the input buffer.
                if (astComponentScriptProjectNode.InputBuffer != null && astComponentScriptProjectNode.InputBuffer.Name != null)
                {
                    names.Add(astComponentScriptProjectNode.InputBuffer.ScriptName, astComponentScriptProjectNode.InputBuffer);
                }

                foreach (AstComponentScriptProjectOutputBufferNode outputBuffer in astComponentScriptProjectNode.OutputBuffers)
                {
                    // Null output buffers and those without a ScriptName are skipped and take no
                    // part in the uniqueness check.
                    if (outputBuffer != null && outputBuffer.ScriptName != null)
                    {
                        string key = outputBuffer.ScriptName;

                        if (names.ContainsKey(key))
                        {
                            // names[key] is the buffer stored earlier, either the input buffer or
                            // a previous output buffer, so the message pairs that first holder
                            // with the current buffer.
                            string warningMessage = string.Format(CultureInfo.CurrentCulture, "Automatically generated code for script projects requires that all input and output buffers have unique names after removing whitepace. The buffers '{0}' and '{1}' of Script Project '{2}' do not satify this rule.",
                                                                  names[key].Name,
                                                                  outputBuffer.Name,
                                                                  astComponentScriptProjectNode.Name);

                            validationReporter.Report(outputBuffer, "Name", Severity.Error,ValidationCode.BIML_BAD_ATTRIBUTE, warningMessage, "Please use whitespace-insensitive unique names for each input and output buffer.");
                        }
                        else
                        {
                            names.Add(key, outputBuffer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks both variable lists of the script project. Each reference typed UInt16 gets its
        /// own Warning on its DataType property, and references of any other type produce nothing.
        /// </summary>
        private static void ValidateUInt16VariableDataType(AstScriptProjectNode astScriptProjectNode, ValidationReporter validationReporter)
        {
            foreach (AstScriptProjectVariableReferenceNode readOnlyVariable in astScriptProjectNode.ReadOnlyVariables)
            {
                // A Warning is generated if a UInt16 type is used because it is mapped automatically to a Char type by SSIS
                if (readOnlyVariable.DataType == System.TypeCode.UInt16)
                {
                    // A null or empty Namespace is shown as "User", so a reference to variable
                    // Count with no namespace appears in the message as 'User::Count'.
                    string warningMessage = string.Format(CultureInfo.CurrentCulture, "In script project {0}, data type UInt16 for read-only variable reference to '{1}::{2}' has been automatically converted to data type 'Char' to match SSIS behavior.", astScriptProjectNode.Name, string.IsNullOrEmpty(readOnlyVariable.Namespace) ? "User" : readOnlyVariable.Namespace, readOnlyVariable.VariableName);

                    validationReporter.Report(readOnlyVariable, "DataType", Severity.Warning, ValidationCode.DataTypeConversion, warningMessage, "Use the 'Char' data type instead.");
                }
            }

            foreach (AstScriptProjectVariableReferenceNode readWriteVariable in astScriptProjectNode.ReadWriteVariables)
            {
                // A Warning is generated if a UInt16 type is used because it is mapped automatically to a Char type by SSIS
                if (readWriteVariable.DataType == System.TypeCode.UInt16)
                {
                    // This mirrors the read-only check above; only the wording "read-write"
                    // differs.
                    string warningMessage = string.Format(CultureInfo.CurrentCulture, "In script project {0}, data type UInt16 for read-write variable reference to '{1}::{2}' has been automatically converted to data type 'Char' to match SSIS behavior.", astScriptProjectNode.Name, string.IsNullOrEmpty(readWriteVariable.Namespace) ? "User" : readWriteVariable.Namespace, readWriteVariable.VariableName);

                    validationReporter.Report(readWriteVariable, "DataType", Severity.Warning, ValidationCode.DataTypeConversion, warningMessage, "Use the 'Char' data type instead.");
                }
            }
        }
        #endregion
    }
}
