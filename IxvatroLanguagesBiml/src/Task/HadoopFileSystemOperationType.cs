/*
 * File operations on a Hadoop file system: delete, download or upload.
 */
using System;

namespace Ixvatro.Languages.Biml.Task
{
    public enum HadoopFileSystemOperationType
    {
        Delete,
        Download,
        Upload
    }
}
