/*
 * Four backup kinds for the backup task; Database is zero, the default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum BackupDatabaseTaskBackupAction
    {
        Database,
        DatabaseDifferential,
        DatabaseFull,
        Transaction
    }
}
