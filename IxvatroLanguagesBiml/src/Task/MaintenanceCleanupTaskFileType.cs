/*
 * File kinds a maintenance cleanup task targets: all files or text reports.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum MaintenanceCleanupTaskFileType
    {
        AllFiles,
        TextReports
    }
}
