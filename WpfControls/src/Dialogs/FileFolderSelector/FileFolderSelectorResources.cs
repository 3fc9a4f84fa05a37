using System;
using System.IO;
using System.Windows.Media;
using Ixvatro.Windows.Controls.WindowsShell;

namespace Ixvatro.Windows.Controls.Dialogs.FileFolderSelector
{
    /// <summary>
    /// Tool tips and icons shown by the file/folder selector's tree. The icons are the shell's icons for a drive, a
    /// folder and a plain file, read on first use.
    /// </summary>
    public static class FileFolderSelectorResources
    {
        private static ImageSource _hardDriveRootImageSource;
        private static ImageSource _folderClosedImageSource;
        private static ImageSource _fileImageSource;

        public static string CheckBoxEnabledFolderLevelToolTip
        {
            get { return "Select this folder with all its files and folders"; }
        }

        public static string CheckBoxEnabledFileLevelToolTip
        {
            get { return "Select this file"; }
        }

        public static ImageSource HardDriveRootImageSource
        {
            get { return _hardDriveRootImageSource ?? (_hardDriveRootImageSource = GetSmallIcon(Path.GetPathRoot(Environment.SystemDirectory))); }
        }

        public static ImageSource FolderClosedImageSource
        {
            get { return _folderClosedImageSource ?? (_folderClosedImageSource = GetSmallIcon(Environment.SystemDirectory)); }
        }

        public static ImageSource FileImageSource
        {
            get { return _fileImageSource ?? (_fileImageSource = GetSmallIcon("file.txt")); }
        }

        private static ImageSource GetSmallIcon(string path)
        {
            return string.IsNullOrEmpty(path) ? null : ShellFileInfo.GetShellFileInfo(path).SmallIcon;
        }
    }
}
