/*
 * One-way converter from a path string to the small icon that ShellFileInfo gives for it; a null,
 * empty or non-string value gives null, so the target shows no image. ConvertBack throws because
 * an icon cannot be turned back into a path.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixvatro.Windows.Controls.WindowsShell;

namespace Ixvatro.Windows.Controls.Converters
{
    /// <summary>
    /// Converts a file path to the shell's small icon for it.
    /// </summary>
    public class FileNameToSmallShellIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            return string.IsNullOrEmpty(path) ? null : ShellFileInfo.GetShellFileInfo(path).SmallIcon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
