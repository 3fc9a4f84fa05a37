using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.CoreLowerer.TSqlEmitter
{
    /// <summary>
    /// Writes the CREATE DATABASE statement; the caller appends the filegroup and file clauses.
    /// </summary>
    public class DatabaseTSqlEmitter
    {
        public string Name { get; private set; }
        public SqlServerVersion SqlServerVersion { get; private set; }

        public DatabaseTSqlEmitter(string name, SqlServerVersion sqlServerVersion)
        {
            Name = name;
            SqlServerVersion = sqlServerVersion;
        }

        public string Emit()
        {
            return new CoreLowererTemplatePlatformEmitter("CreateDatabase", Name).Emit();
        }
    }
}
