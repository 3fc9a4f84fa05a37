/*
 * Choices between an existing or created file and an existing or created folder.
 */
using System;

namespace Ixvatro.Languages.Biml.Connection
{
    public enum FileUsageType
    {
        ExistingFile,
        CreateFile,
        ExistingFolder,
        CreateFolder
    }
}
