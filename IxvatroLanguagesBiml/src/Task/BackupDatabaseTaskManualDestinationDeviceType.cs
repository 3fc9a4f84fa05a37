/*
 * Device kinds a backup task can write a manual destination to.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum BackupDatabaseTaskManualDestinationDeviceType
    {
        File,
        Tape,
        Url
    }
}
