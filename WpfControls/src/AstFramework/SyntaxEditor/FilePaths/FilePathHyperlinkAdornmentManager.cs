/*
 * Draws a thin blue underline beneath each text range tagged with a FilePathHyperlinkTag in an
 * editor view. The base class hands each tagged range, with its line and text bounds, to
 * AddAdornment, which builds a one-unit-high rectangle and places it on a dedicated adornment
 * layer. OnClosed clears that layer.
 */
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using ActiproSoftware.Text.Utility;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments.Implementation;

    public class FilePathHyperlinkAdornmentManager : DecorationAdornmentManagerBase<IEditorView, FilePathHyperlinkTag>
    {
        public FilePathHyperlinkAdornmentManager(IEditorView view)
            : base(view, FilePathHyperlinkAdornmentManager.layerDefinition)
        {
        }

        protected override void AddAdornment(ITextViewLine viewLine, ActiproSoftware.Text.Tagging.TagSnapshotRange<FilePathHyperlinkTag> tagRange, TextBounds bounds)
        {
            var decoratorElement = FilePathHyperlinkAdornmentManager.CreateDecorator(bounds.Width, Colors.Blue);
            // The left edge is rounded to a whole unit, and the line starts one unit above the
            // bottom of the text bounds, so its one-unit height ends exactly at that bottom.
            var decoratorLocation = new Point(Math.Round(bounds.Left), bounds.Bottom - 1);

            // ExpandBothEdges ties the underline to the tagged range as the text changes at either
            // edge.
            this.AdornmentLayer.AddAdornment(decoratorElement, decoratorLocation, viewLine,
                tagRange.SnapshotRange, ActiproSoftware.Text.TextRangeTrackingModes.ExpandBothEdges, null);
        }

        protected override void OnClosed()
        {
            this.AdornmentLayer.RemoveAllAdornments();
            base.OnClosed();
        }

        static UIElement CreateDecorator(double width, Color color)
        {
            System.Windows.Shapes.Rectangle result = new System.Windows.Shapes.Rectangle();
            result.Width = width;
            result.Height = 1;
            result.Fill = new SolidColorBrush(color);
            // Freezing makes the brush immutable, so WPF need not track it for changes.
            result.Fill.Freeze();

            return result;
        }

        /// <summary>
        /// The static field is initialized before the constructor passes it to the base class, and
        /// the layer is ordered to come after the caret layer.
        /// </summary>
        private static AdornmentLayerDefinition layerDefinition = new AdornmentLayerDefinition("FilePathHyperlink", new ActiproSoftware.Text.Utility.Ordering(AdornmentLayerDefinitions.Caret.Key, OrderPlacement.After));
    }
}
