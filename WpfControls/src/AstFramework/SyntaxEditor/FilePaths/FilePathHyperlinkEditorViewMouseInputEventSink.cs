/*
 * Opens the file behind a file-path hyperlink when the user Ctrl+left-clicks it in an editor view.
 * Of the mouse notifications, only NotifyMouseUp acts. It hit-tests the pointer, reads the token
 * there, asks a tag aggregator for FilePathHyperlinkTags over that token, and passes the first
 * tag's path to DocumentHandlingProvider. Every failed check along the way ends the handler with
 * no effect.
 */
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor.FilePaths
{
    using System.Windows;
    using System.Windows.Input;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;
    using Ixvatro.Flow.FlowFramework.Providers;
    using System.Linq;

    class FilePathHyperlinkEditorViewMouseInputEventSink : IEditorViewMouseInputEventSink
    {
        /// <summary>
        /// Nothing is opened while this is null, so whoever creates the sink has to assign it.
        /// </summary>
        public IDocumentHandlingProvider DocumentHandlingProvider { get; set; }

        public void NotifyMouseDown(IEditorView view, MouseButtonEventArgs e)
        {
        }

        public void NotifyMouseEnter(IEditorView view, MouseEventArgs e)
        {
        }

        public void NotifyMouseHover(IEditorView view, MouseEventArgs e)
        {
        }

        public void NotifyMouseLeave(IEditorView view, MouseEventArgs e)
        {
        }

        public void NotifyMouseMove(IEditorView view, MouseEventArgs e)
        {
        }

        public void NotifyMouseUp(IEditorView view, MouseButtonEventArgs e)
        {
            // Only react to Ctrl + left mouse button up
            if (view != null && view.SyntaxEditor != null && view.VisualElement != null && e.ChangedButton == MouseButton.Left)
            {
                // Either Ctrl key counts, and the keyboard state is read when the button is
                // released.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // The pointer position is taken relative to the view's visual element before
                    // being hit-tested.
                    IHitTestResult hitTestResult = view.SyntaxEditor.HitTest(e.GetPosition(view.VisualElement));

                    if (hitTestResult != null && hitTestResult.View != null)
                    {
                        // A new aggregator is created on each click, for the view that was
                        // actually hit.
                        var aggregator = hitTestResult.View.CreateTagAggregator<FilePathHyperlinkTag>();

                        if (aggregator != null)
                        {
                            var reader = hitTestResult.GetReader();
                            var currentSnapshot = hitTestResult.Snapshot;

                            if (reader != null && currentSnapshot != null)
                            {
                                // Tags are looked up over the whole token under the pointer, not
                                // just the clicked character.
                                var token = reader.Token;

                                if (token != null)
                                {
                                    // Get the FilePathHyperlinkTags that are on this token.  There should only be one.
                                    var tags = aggregator.GetTags(new ActiproSoftware.Text.TextSnapshotRange(currentSnapshot, token.TextRange));

                                    if (tags != null)
                                    {
                                        // If several tags overlap the token, only the first is
                                        // used.
                                        var tagSnapshotRange = tags.FirstOrDefault();

                                        if (tagSnapshotRange != null)
                                        {
                                            var tag = tagSnapshotRange.Tag;

                                            // Open the file referenced by the hyperlink.
                                            if (DocumentHandlingProvider != null && tag != null)
                                            {
                                                // FilePath already holds a full path, because the
                                                // tag's constructor expands it.
                                                DocumentHandlingProvider.OpenDocument(tag.FilePath);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void NotifyMouseWheel(IEditorView view, MouseWheelEventArgs e)
        {
        }
    }
}
