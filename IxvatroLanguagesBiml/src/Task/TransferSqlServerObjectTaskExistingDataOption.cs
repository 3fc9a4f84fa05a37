using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// What a SQL Server object transfer does with existing data: replace or append.
    /// </summary>
    public enum TransferSqlServerObjectTaskExistingDataOption
    {
        Replace,
        Append
    }
}
