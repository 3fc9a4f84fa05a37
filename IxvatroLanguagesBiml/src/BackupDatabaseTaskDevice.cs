/*
 * Three backup target kinds for the backup task, with Disk as zero.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum BackupDatabaseTaskDevice
    {
        Disk,
        Tape,
        Url
    }
}
