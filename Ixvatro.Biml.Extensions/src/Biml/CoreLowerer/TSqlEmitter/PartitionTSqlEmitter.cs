/*
 * Turns partition function and partition scheme nodes into T-SQL text. Each method fills the named
 * slots of a template with values from the node, then returns the emitted template followed by a
 * newline. The two static methods do not depend on each other, and a scheme refers to its function
 * only by name.
 */
using System;
using System.Linq;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    public class PartitionTSqlEmitter
    {
        private readonly SqlServerVersion _sqlServerVersion;
        public PartitionTSqlEmitter(SqlServerVersion sqlServerVersion)
        {
            _sqlServerVersion = sqlServerVersion;
        }
        public static string EmitPartitionFunction(AstPartitionFunctionNode partitionFunctionNode)
        {
            var returnValue = new System.Text.StringBuilder();
            var template = new CoreLowererTemplatePlatformEmitter("CreatePartitionFunction");

            template.Map("Name", partitionFunctionNode.Name);
            // The type text is built from the node's data type, length, precision and scale, with
            // null passed as the last argument.
            template.Map("Type", 
                TSqlTypeTranslator.Translate(partitionFunctionNode.DataType, partitionFunctionNode.Length, 
                    partitionFunctionNode.Precision, 
                    partitionFunctionNode.Scale,
                    null
                ));
            // The boundary side enum member's name is upper-cased before it fills the Range slot.
            template.Map("Range", partitionFunctionNode.BoundarySide.ToString().ToUpperInvariant());
            // Boundary values are joined in list order with commas and no spaces, and no quoting
            // is added. For example, 10 and 20 give "10,20", and an empty list gives an empty
            // string.
            template.Map("BoundaryValues", string.Join(",", partitionFunctionNode.BoundaryValues.Select(item => item.Value).ToArray()));

            returnValue.AppendLine(template.Emit());

            return returnValue.ToString();
        }

        public static string EmitPartitionScheme(AstPartitionSchemeNode partitionSchemeNode)
        {
            var returnValue = new System.Text.StringBuilder();

            var template = new CoreLowererTemplatePlatformEmitter("CreatePartitionScheme");

            template.Map("Name", partitionSchemeNode.Name);
            template.Map("FunctionName", partitionSchemeNode.PartitionFunction.Name);
            // A true SingleFilegroup fills the slot with ALL and false leaves it empty. The
            // filegroup list below is mapped either way.
            template.Map("All", partitionSchemeNode.SingleFilegroup ? "ALL" : string.Empty);
            // Filegroup names are joined with commas, so FG1 and FG2 give "FG1,FG2".
            template.Map("Filegroups", string.Join(",", partitionSchemeNode.Filegroups.Select(item => item.FileGroup).ToArray()));

            returnValue.AppendLine(template.Emit());

            return returnValue.ToString();
        }
    }
}
