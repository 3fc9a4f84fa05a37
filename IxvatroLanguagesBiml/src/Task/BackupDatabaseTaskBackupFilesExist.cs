/*
 * Whether a backup task appends to or overwrites existing backup files.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum BackupDatabaseTaskBackupFilesExist
    {
        Append,
        Overwrite
    }
}
