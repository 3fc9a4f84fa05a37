/*
 * Declares shell32 and user32 calls for fetching a file's icon, display name or type name.
 * SHGetFileInfo fills an SHFILEINFO passed by reference and takes its size as an argument. With
 * SHGFI_ICON set, hIcon is a new handle that must be freed with DestroyIcon. Flags combine with
 * OR, so SHGFI_ICON | SHGFI_SMALLICON gives 0x101.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixvatro.Windows.Controls.WindowsShell
{
    internal static class NativeMethods
    {
        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute

        public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

        public const uint SHGFI_DISPLAYNAME = 0x000000200;     // get display name
        public const uint SHGFI_TYPENAME = 0x000000400;     // get type name

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);
    }
    /// <summary>
    /// Sequential Unicode layout that matches the native struct; the strings are inline fixed
    /// buffers of 260 and 80 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
