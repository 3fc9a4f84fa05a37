using System;
using System.Linq;
using System.Reflection;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.CSharp.Implementation;
using ActiproSoftware.Text.Utility;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using Ixvatro.Utility.TextTemplating;
using Ixvatro.Utility.TextTemplating.Engine;

namespace Ixvatro.Windows.Controls.AstFramework.SyntaxEditor;

#region BimlScript Parameter Info Provider
/// <summary>
/// Implements an <see cref="ActiproSoftware.Text.Languages.CSharp.CSharpParameterInfoProvider"/> for the BimlScript editor
/// </summary>
public class BimlScriptParameterInfoProvider : CSharpParameterInfoProvider
{
    //Public instance properties
    public bool IsInDocumentTextChanged { get; set; }

    //Protected instance methods
    /// <summary>
    /// When overridden in a derived class, creates a context value for the given view.
    /// </summary>
    /// <param name="view">The view for which the context value is being created.</param>
    /// <returns>An <see cref="IDotNetContext"/> object.</returns>
    protected override ActiproSoftware.Text.Languages.DotNet.IDotNetContext? CreateContext(IEditorView view)
    {
        // Make sure we are in a legit .NET context with a valid parse data instance
        if (view.SyntaxEditor.Document.ParseData is BimlScriptParseData bimlScriptParseData)
        {
            // This is true only while the base class handles a text change. The text is
            // re-translated so that the snapshot, settings and mappings on the shared parse data
            // describe the current text. All three are replaced together.
            if (IsInDocumentTextChanged)
            {
                // Recreate the .NET Compilation and Roslyn syntax tree with data about the current snapshot
                bimlScriptParseData.Snapshot = BimlScriptParser.GetInstance().GetUpdatedSnapshot(
                    null, null, null,
                    view.SyntaxEditor.Text,
                    view.SyntaxEditor.Document.FileName!,
                    out TemplateSettings? settings,
                    out TranslatedTextMappings? translatedTextMappings,
                    out var _);
                bimlScriptParseData.TemplateSettings = settings;
                bimlScriptParseData.TranslatedTextMappings = translatedTextMappings;
            }

            // Go to the current caret location
            TextSnapshotOffset textSnapshotOffset = view.SyntaxEditor.ActiveView.Selection.EndSnapshotOffset;

            // Ensure we have text mappings
            if (bimlScriptParseData.TranslatedTextMappings is not null)
            {
                // First, translate the position in the Biml file to the position it was mapped to in the .NET (which we are storing in the TranslatedTextMappings object)
                var pos = bimlScriptParseData.TranslatedTextMappings.GetTextPosition(textSnapshotOffset.Position.DisplayLine, textSnapshotOffset.Position.DisplayCharacter);

                // Ok, now lets do the real work. First, set the .NET snapshot that we're going to use for this context to the "real .NET" snapshot the CSharpParameterInfoProvider will expect
                var offset = bimlScriptParseData.Snapshot!.PositionToOffset(new ActiproSoftware.Text.TextPosition(pos.Line - 1, pos.Offset - 1));
                TextSnapshotOffset snapOffset = new (bimlScriptParseData.Snapshot, offset);

                // Create the context from the translated .NET snapshot, which carries the type information
                var context = new CSharpContextFactory().CreateContext(snapOffset, ActiproSoftware.Text.Languages.DotNet.DotNetContextKind.Member);

                // Create another context, but initialize it from the caret snapshot instead, to pick up use-site information that will be current. The above context is good for type data
                // but may be stale. The caret snapshot additionally has any code of the current document context inside the code block (if we're in a code block)
                var context2 = new TranslatedCSharpContextFactory().CreateContext(view.Selection.EndSnapshotOffset, ActiproSoftware.Text.Languages.DotNet.DotNetContextKind.Member);
                var type = context.GetType();
                var fields = type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Use Reflection to munge together both types of contextual information that we desire, the type data from the translated snapshot and the use site
                // information from the caret snapshot (the initialization snapshot range field)
                fields[5].SetValue(context, context2.InitializationSnapshotRange);
                return context;
            }
        }
        // Null when the parse data is not BimlScript parse data or has no text mappings.
        return null;
    }

    /// <summary>
    /// Called after changes are made to the document.
    /// </summary>
    /// <param name="editor">The <see cref="SyntaxEditor"/> that fired the notification.</param>
    /// <param name="e">A <see cref="EditorSnapshotChangedEventArgs"/> that contains the event data.</param>
    protected override void OnDocumentTextChanged(ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor editor, EditorSnapshotChangedEventArgs e)
    {
        // We need to know if we are in OnDocumentTextChanged because we are going to recompute the semantic state of the language on the current snapshot, which
        // CreateContext cares about
        IsInDocumentTextChanged = true;
        // The flag is raised only for the duration of the base call, so contexts created at other
        // times reuse the stored translated snapshot.
        base.OnDocumentTextChanged(editor, e);
        IsInDocumentTextChanged = false;
    }

    /// <summary>
    /// Requests an <see cref="IEditor"/> session.
    /// </summary>
    /// <param name="view">An <see cref="IEditorView"/> instance.</param>
    /// <returns><b>true</b> if the session should be created; otherwise, <b>false</b>.</returns>
    public override bool RequestSession(IEditorView view)
    {
        // Sessions start only in the .NET scope. Any exception from the base request counts as no
        // session.
        bool retVal;
        // Don't request session if we are currently in a Biml lexical scope, only do it if we are in a .NET lexical scope
        if (BimlScriptSyntaxLanguage.GetBimlScriptLexicalScopeAtCaret(view) == BimlScriptLexicalScope.DotNet)
        {
            try
            {
                retVal = base.RequestSession(view);
            }
            catch (Exception)
            {
                // Parameter info for generic calls such as Add<T> can throw an index out of bounds exception, so ignore it
                retVal = false;
            }
        }
        else
        {
            return false;
        }

        return retVal;
    }
}
#endregion
