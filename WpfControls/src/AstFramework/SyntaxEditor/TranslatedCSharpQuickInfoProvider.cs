/*
 * Builds a C# context for quick info at a cursor in a BimlScript document by querying the
 * translated C# code. The cursor is mapped to an offset in the parse data's translated snapshot,
 * and a standard C# context is created there. A second context, created through
 * TranslatedCSharpContextFactory at the original cursor, supplies its initialization range, which
 * is written into the first context by reflection.
 */
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    using System.Windows.Controls;
    using ActiproSoftware.Text;
    using ActiproSoftware.Text.Languages.CSharp.Implementation;
    using ActiproSoftware.Text.Languages.DotNet;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;

    /// <summary>
    /// Contains methods related to dealing with presenting QuickInfo tooltips.
    /// </summary>
    public class TranslatedCSharpQuickInfoProvider : CSharpQuickInfoProvider
    {
        /// <summary>
        /// Get the dotnet context.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="cursorSnapshotOffset">The snapshotOffset.</param>
        /// <returns>The translated context, or <c>null</c> if none could be created.</returns>
        public static IDotNetContext CreateTranslatedDotNetContext(ITextView view, TextSnapshotOffset cursorSnapshotOffset)
        {
            // Null is returned when the document's parse data is not BimlScriptParseData or has no
            // mappings.
            BimlScriptParseData bimlScriptParseData = view.SyntaxEditor.Document.ParseData as BimlScriptParseData;

            if (bimlScriptParseData != null && bimlScriptParseData.TranslatedTextMappings != null)
            {
                Ixvatro.Utility.TextTemplating.TextPosition position =
                    bimlScriptParseData.TranslatedTextMappings.GetTextPosition(
                        cursorSnapshotOffset.Position.DisplayLine, cursorSnapshotOffset.Position.DisplayCharacter);

                // One-based mapping values become zero-based TextPosition values, as in
                // TranslatedCSharpContextFactory.
                int offset = bimlScriptParseData.Snapshot.PositionToOffset(new ActiproSoftware.Text.TextPosition(position.Line - 1, position.Offset - 1));

                TextSnapshotOffset translatedOffsetToQuery =
                    new ActiproSoftware.Text.TextSnapshotOffset(bimlScriptParseData.Snapshot, offset);

                IDotNetContext dotNetContext =
                    new CSharpContextFactory().CreateContext(translatedOffsetToQuery, DotNetContextKind.Document);

                IDotNetContext translatedDotNetContext =
                    new TranslatedCSharpContextFactory().CreateContext(cursorSnapshotOffset, DotNetContextKind.Document);

                // The range goes into the sixth entry of the context type's non-public instance
                // fields, which is picked by its position in that list rather than by name.
                dotNetContext.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)[5]
                    .SetValue(dotNetContext, translatedDotNetContext.InitializationSnapshotRange);

                return dotNetContext;
            }
            return null;
        }
    }
}
