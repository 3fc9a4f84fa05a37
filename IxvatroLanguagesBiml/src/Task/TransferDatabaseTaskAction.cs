using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Transfer database actions; CreateDatabaseIfDoesNotExist is the only member and the default.
    /// </summary>
    public enum TransferDatabaseTaskAction
    {
        CreateDatabaseIfDoesNotExist
    }
}
