/*
 * Supplies the small shell icon for a file path as an IntelliPrompt image source.
 */
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using Ixvatro.Windows.Controls.Converters;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths
{
    public class FileSystemImageSourceProvider : IImageSourceProvider
    {
        private readonly string _filePath;
        /// <summary>
        /// One converter instance is shared by all providers.
        /// </summary>
        private static readonly FileNameToSmallShellIconConverter FileNameToSmallShellIconConverter = new FileNameToSmallShellIconConverter();

        public FileSystemImageSourceProvider(string filePath)
        {
            _filePath = filePath;
        }

        public ImageSource GetImageSource()
        {
            // Only the path is passed, with null for the other arguments, and any result that is
            // not an ImageSource becomes null.
            return FileNameToSmallShellIconConverter.Convert(_filePath, null, null, null) as ImageSource;
        }
    }
}
