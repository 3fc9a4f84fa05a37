/*
 * Turns Biml variable and parameter nodes into SsisVariable entries and loads them into an
 * EvaluationContext's Variables dictionary, keyed by variable name. Variables go in first and a
 * name already present is skipped. Project parameters are then added under the "$Project"
 * namespace and package parameters under "$Package", with no duplicate check. Each value is
 * converted with the invariant culture. It falls back to the data type's default value when the
 * node is an expression, has a null value, is typed DBNull, or fails to convert.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.SsisGrammar;
using Ixvatro.Utility.DataType;

namespace Ixvatro.Biml.SsisEmitter
{
    /// <summary>
    /// New utility class
    /// </summary>
    public static class PublicUtility
    {
        #region Variables and Parameters
        /// <summary>
        /// An expression variable keeps its Value text as the Expression, and its stored value is
        /// only the default for its DataType; a plain variable with DataType Int32 and Value "42"
        /// gets the Int32 value 42 from ChangeType.
        /// </summary>
        private static SsisVariable ConvertVariableToSsisVariable(AstVariableNode variableNode)
        {
            Expression expression = variableNode.EvaluateAsExpression
                ? new Expression(variableNode.Value)
                : null;

            object value;
            try
            {
                // The condition routes null values and DBNull targets to the default, so
                // ChangeType only sees a non-null value and a convertible type code.
                value = variableNode.EvaluateAsExpression || variableNode.Value == null ||
                        variableNode.DataType == TypeCode.DBNull
                    ? DataTypeConversion.CalculateDefaultValue(variableNode.DataType)
                    : Convert.ChangeType(variableNode.Value, variableNode.DataType, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any conversion exception, such as Value "abc" with DataType Int32, is swallowed
                // and replaced by the type's default.
                value = DataTypeConversion.CalculateDefaultValue(variableNode.DataType);
            }

            return new SsisVariable(variableNode.Namespace, variableNode.Name, expression,
                new EvaluationResult(value));
        }

        /// <summary>
        /// Parameters never carry an expression; isProject only selects the namespace the variable
        /// is created under.
        /// </summary>
        internal static SsisVariable ConvertParameterToSsisVariable(AstParameterNode parameterNode, bool isProject)
        {
            object value = null;
            try
            {
                value = parameterNode.Value == null || parameterNode.DataType == TypeCode.DBNull
                    ? DataTypeConversion.CalculateDefaultValue(parameterNode.DataType)
                    : Convert.ChangeType(parameterNode.Value, parameterNode.DataType, CultureInfo.InvariantCulture);
            }
            catch
            {
                value = DataTypeConversion.CalculateDefaultValue(parameterNode.DataType);
            }

            string ns = "$Package";
            if (isProject) ns = "$Project";

            return new SsisVariable(ns, parameterNode.Name, null, new EvaluationResult(value));
        }

        [CLSCompliant(false)]
        public static void PopulateEvaluationContextVariables(EvaluationContext evaluationContext,
            IEnumerable<AstVariableNode> variableNodes, IEnumerable<AstParameterNode> projectParameterNodes,
            IEnumerable<AstParameterNode> packageParameterNodes)
        {
            // variableNodes has no null check, so it must be non-null; among variables with the
            // same name, the first one enumerated wins.
            foreach (AstVariableNode variableNode in variableNodes)
            {
                SsisVariable variable = ConvertVariableToSsisVariable(variableNode);
                if (!evaluationContext.Variables.ContainsKey(variable.Name))
                    evaluationContext.Variables.Add(variable.Name, variable);
            }

            // Either parameter sequence may be null, in which case it is skipped.
            if (projectParameterNodes != null)
            {
                foreach (AstParameterNode parameterNode in projectParameterNodes)
                {
                    SsisVariable variable = ConvertParameterToSsisVariable(parameterNode, true);
                    // Don't check contains key as parameters will always shadow variables
                    evaluationContext.Variables.Add(variable.Name, variable);
                }
            }

            if (packageParameterNodes != null)
            {
                // Package parameters are added after project parameters.
                foreach (AstParameterNode parameterNode in packageParameterNodes)
                {
                    SsisVariable variable = ConvertParameterToSsisVariable(parameterNode, false);
                    // Don't check contains key as parameters will always shadow variables
                    evaluationContext.Variables.Add(variable.Name, variable);
                }
            }
        }
        #endregion
    }
}
