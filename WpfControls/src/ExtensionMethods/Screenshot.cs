using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixvatro.Utility.Files;

namespace Ixvatro.Windows.Controls.ExtensionMethods
{    
    /// <summary>
    /// Summary description for Screenshot.
    /// </summary>
    public static class Screenshot
    {
        /// <summary>
        /// Gets the PNG image.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public static byte[] GetPngImage(this UIElement source) {
            // ToArray copies the bytes out before the stream is disposed.
            using (var outputStream = new MemoryStream()) {
                source.WritePngImage(outputStream);
                return outputStream.ToArray( );
            }
        }
        /// <summary>
        /// Writes the PNG image.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="path">The output path.</param>
        public static void WritePngImage(this UIElement source, string path) {
            // FileMode.Create overwrites an existing file.
            using (var outputStream = new FileStream(path, FileMode.Create)) {
                source.WritePngImage(outputStream);
            }
        }
        /// <summary>
        /// Writes the PNG image.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="outputStream">The output stream.</param>
        public static void WritePngImage(this UIElement source, Stream outputStream) {
            // At 96 DPI, one pixel equals one device-independent unit, and the size is truncated
            // to whole pixels: a 120.7 × 30.4 element gives 120 × 30. The element must already be
            // laid out with a nonzero size. Pbgra32 keeps transparency in the PNG.
            var renderTarget = new RenderTargetBitmap((int)source.RenderSize.Width, (int)source.RenderSize.Height, 96, 96, PixelFormats.Pbgra32);
            renderTarget.Render(source);
            var encoder = new PngBitmapEncoder();
            var backgroundBitmap = renderTarget;
            var frame = BitmapFrame.Create(backgroundBitmap);
            encoder.Frames.Add(frame);
            encoder.Save(outputStream);
        }
        /// <summary>
        /// Writes the PNG image.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="path">The output path.</param>
        public static void WritePngImageLongPath(this UIElement source, string path) {
            // The whole image is buffered in memory before the stream is passed to
            // LongPath.WriteFile.
            using (var outputStream = new MemoryStream()) {
                source.WritePngImage(outputStream);
                LongPath.WriteFile(path, outputStream);
            }
        }
    }
}
