/*
 * Backup compression choices for a database backup task, with Default first at zero.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum BackupDatabaseTaskBackupCompressionOption
    {
        Default,
        Never,
        Preferred
    }
}
