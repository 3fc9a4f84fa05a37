using System.Globalization;
using System.Text;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    /// <summary>
    /// Writes a table's script from what its column and constraint emitters collected: the CREATE
    /// TABLE statement with its keys and check constraints, then the default constraints, foreign
    /// keys and indexes. CreateOnly leaves out the defaults and foreign keys; ConstraintsOnly
    /// leaves out the CREATE TABLE statement.
    /// </summary>
    public class TableTSqlEmitter
    {
        public string Name { get; private set; }
        public string Compression { get; private set; }
        public string PartitionClause { get; private set; }
        public SqlServerVersion SqlServerVersion { get; private set; }
        public TableEmissionMode TableEmissionMode { get; private set; }

        public ColumnsTSqlEmitter ColumnsEmitter { get; private set; }
        public ConstraintTSqlEmitter ConstraintsEmitter { get; private set; }

        public TableTSqlEmitter(string name, string compression, string partitionClause, SqlServerVersion sqlServerVersion, TableEmissionMode tableEmissionMode)
        {
            Name = name;
            Compression = compression;
            PartitionClause = partitionClause;
            SqlServerVersion = sqlServerVersion;
            TableEmissionMode = tableEmissionMode;
            ColumnsEmitter = new ColumnsTSqlEmitter();
            ConstraintsEmitter = new ConstraintTSqlEmitter(sqlServerVersion);
        }

        public string Emit()
        {
            var script = new StringBuilder();

            if (TableEmissionMode != TableEmissionMode.ConstraintsOnly)
            {
                var template = new CoreLowererTemplatePlatformEmitter("CreateTable");
                template.Map("Name", Name);
                template.Map("Columns", ColumnsEmitter.Emit());
                template.Map("Constraints", ConstraintsEmitter.TableConstraints);
                template.Map("PartitionClause", PartitionClause);

                // Data compression exists from SQL Server 2008 on; NONE is the server default.
                if (!string.IsNullOrEmpty(Compression) && Compression != "NONE" && SqlServerVersion >= SqlServerVersion.Sql2008)
                {
                    template.Map("Options", string.Format(CultureInfo.InvariantCulture, " WITH (DATA_COMPRESSION = {0})", Compression));
                }

                script.Append(template.Emit());
            }

            if (TableEmissionMode != TableEmissionMode.CreateOnly)
            {
                script.Append(ConstraintsEmitter.Defaults);
                script.Append(ConstraintsEmitter.ForeignKeys);
            }

            script.Append(ConstraintsEmitter.Indexes);

            return script.ToString();
        }
    }
}
