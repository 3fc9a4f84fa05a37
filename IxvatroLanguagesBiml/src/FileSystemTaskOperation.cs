/*
 * Operations a file system task can carry out on files and directories: copy, create, delete, move
 * or rename.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum FileSystemTaskOperation
    {
        Copy,
        CopyDirectory,
        CreateDirectory,
        CreateFile,
        DeleteDirectory,
        DeleteDirectoryContent,
        DeleteFile,
        MoveDirectory,
        RenameFile
    }
}
