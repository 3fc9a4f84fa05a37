using System;
using System.Linq;
using Ixvatro.Languages.Biml.Table;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    public class StaticSourceTSqlEmitter
    {
        public string QualifiedTableName { get; private set; }
        public bool IdentityInsert { get; set; }
        public AstTableStaticSourceNode StaticSource { get; set; }

        public StaticSourceTSqlEmitter(string qualifiedTableName, bool identityInsert, AstTableStaticSourceNode staticSource)
        {
            QualifiedTableName = qualifiedTableName;
            IdentityInsert = identityInsert;
            StaticSource = staticSource;
        }

        public string EmitInsertStatement()
        {
            var template = new CoreLowererTemplatePlatformEmitter("SimpleInsert");
            var returnValue = new System.Text.StringBuilder();

            // Explicit identity values fail unless IDENTITY_INSERT is on, and a row that leaves
            // the identity column out fails while it is on: the switch is turned on before each
            // run of rows that give the identity column and off after it. The surrounding
            // newlines keep it a separate statement.
            bool identityInsertOn = false;
            foreach (var row in StaticSource.Rows)
            {
                bool givesIdentity = IdentityInsert && row.ColumnValues.Any(arg => arg.Column.IsIdentityColumn);
                if (givesIdentity != identityInsertOn)
                {
                    returnValue.AppendFormat("{1}SET IDENTITY_INSERT {0} {2}{1}", QualifiedTableName, Environment.NewLine, givesIdentity ? "ON" : "OFF");
                    identityInsertOn = givesIdentity;
                }

                template.Map("Table", QualifiedTableName);
                // Columns and values come from the same sequence in the same order, so position N
                // in each list pairs up.
                template.Map("Columns", string.Join(",", row.ColumnValues.Select(arg => arg.Column.QualifiedName).ToArray()));
                template.Map("Values", string.Join(",", row.ColumnValues.Select(arg => arg.Value).ToArray()));

                returnValue.Append(template.Emit()).AppendLine();
            }

            if (identityInsertOn)
            {
                // SQL Server lets only one table per session have IDENTITY_INSERT on, so it is
                // switched off after the last row.
                returnValue.AppendFormat("{1}SET IDENTITY_INSERT {0} OFF{1}", QualifiedTableName, Environment.NewLine);
            }

            return returnValue.ToString();
        }
    }
}
