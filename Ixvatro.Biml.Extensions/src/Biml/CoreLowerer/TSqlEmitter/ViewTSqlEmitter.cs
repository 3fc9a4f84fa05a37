/*
 * Builds the T-SQL text for a view. It fills the "CreateView" template with the schema-qualified
 * name of the view's nearest AstTableNode ancestor, an optional WITH attribute clause, the view's
 * SELECT text and an optional check option. It then appends index statements for every index of
 * that table, rendered by ConstraintTSqlEmitter for the given SQL Server version.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
   /// <summary>
   /// Creates a table-sql view definition from an Ast View Node.
   /// </summary>
   public static class ViewTSqlEmitter
   {
      public static string Emit(AstViewNode viewNode, SqlServerVersion sqlServerVersion)
      {
         var sb = new StringBuilder();
         var astTableNode = viewNode.FirstParent<AstTableNode>();

         #region Create View statement

         var templatePlatformEmitter = new CoreLowererTemplatePlatformEmitter("CreateView");
         templatePlatformEmitter.Map("Name", astTableNode.SchemaQualifiedName);
         templatePlatformEmitter.Map("Attributes", BuildAttributes(viewNode));
         templatePlatformEmitter.Map("SelectStatement", viewNode.SelectSql);
         // An empty string leaves the template's check-option slot blank.
         templatePlatformEmitter.Map("CheckOption", viewNode.EnableCheckOption ? "WITH CHECK OPTION" : string.Empty);


         var constraintTsqlEmitter = new ConstraintTSqlEmitter(sqlServerVersion);
         // Each index is appended to the same emitter, which accumulates all of them in its
         // Indexes text.
         foreach (var indexNode in astTableNode.Indexes)
         {
            constraintTsqlEmitter.AppendIndex(astTableNode.SchemaQualifiedName, indexNode);
         }


         // The view definition is written before the index statements that refer to it.
         sb.AppendLine(templatePlatformEmitter.Emit());
         sb.AppendLine(constraintTsqlEmitter.Indexes);
         #endregion

         return sb.ToString();
      }

      private static string BuildAttributes(AstViewNode viewNode)
      {
         var options = new List<string>();
         if (viewNode.EnableEncryption)
         {
            options.Add("ENCRYPTION");
         }
         if (viewNode.EnableSchemaBinding)
         {
            options.Add("SCHEMABINDING");
         }
         if (viewNode.EnableViewMetadata)
         {
            options.Add("VIEW_METADATA");
         }
         // For example, with encryption and view metadata enabled this returns "WITH
         // ENCRYPTION,VIEW_METADATA"; with no option set it returns an empty string.
         if (options.Count > 0)
            return string.Format(CultureInfo.InvariantCulture, "WITH {0}", string.Join(",", options.ToArray()));

         return string.Empty;
      }
   }
}
