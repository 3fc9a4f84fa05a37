/*
 * Maps a position in the edited BimlScript document to the matching offset in the translated C#
 * snapshot held by BimlScriptParseData, so that the C# context factory works on the translated
 * code.
 */
namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor
{
    using ActiproSoftware.Text.Languages.CSharp.Implementation;
    using ActiproSoftware.Text.Languages.DotNet;

    /// <summary>
    /// This is the Translated .NET context factory using the .NET framework
    /// </summary>
    public class TranslatedCSharpContextFactory : CSharpContextFactory
    {
        /// <summary>
        /// Translate position to correct position in the parse data snapshot
        /// </summary>
        protected override ActiproSoftware.Text.TextSnapshotOffset TranslateToParseDataSnapshot(IDotNetParseData parseData, ActiproSoftware.Text.TextSnapshotOffset snapshotOffset)
        {
            BimlScriptParseData bimlScriptParseData = parseData as BimlScriptParseData;
            if (bimlScriptParseData != null && bimlScriptParseData.TranslatedTextMappings != null)
            {
                Ixvatro.Utility.TextTemplating.TextPosition position = 
                    bimlScriptParseData.TranslatedTextMappings.GetTextPosition(
                        snapshotOffset.Position.DisplayLine, snapshotOffset.Position.DisplayCharacter);

                int offset = parseData.Snapshot.PositionToOffset(new ActiproSoftware.Text.TextPosition(position.Line - 1, position.Offset - 1));
                return new ActiproSoftware.Text.TextSnapshotOffset(parseData.Snapshot, offset);

            }
            // Any other parse data, or missing mappings, yields a default-constructed offset.
            return new ActiproSoftware.Text.TextSnapshotOffset();
        }
    }
}
