/*
 * Closes BimlScript blocks automatically in a SyntaxEditor. While the attached IsEnabled flag is
 * true, the behavior listens to finished text changes. When the user types "#" right after "<", it
 * inserts " #>" behind it. Setting the flag adds or removes the DocumentTextChanged handler.
 * InsertText places the new text after the typed character and moves the caret back in front of
 * the inserted text.
 */
#region Usings
using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ixvatro.Windows.Controls.AttachedProperties;
using Ixvatro.Windows.Controls.Enumerations;
#endregion //Usings

namespace Ixvatro.Windows.Controls.Behaviors.SyntaxEditorBehaviors
{
	public static class BimlScriptBlockAutoCompleteBehavior
	{
		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(BimlScriptBlockAutoCompleteBehavior),
				new UIPropertyMetadata(false, OnIsEnabledChanged));

		public static bool GetIsEnabled(SyntaxEditor syntaxEditor)
		{
			return (bool)syntaxEditor.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(SyntaxEditor syntaxEditor, bool value)
		{
			syntaxEditor.SetValue(IsEnabledProperty, value);
		}

		private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			SyntaxEditor editor = obj as SyntaxEditor;

			if (editor == null)
				return;

			if (!(e.NewValue is bool))
				return;

			if ((bool)(e.NewValue))
			{
				editor.DocumentTextChanged += DocumentTextChanged;
			}
			else
			{
				editor.DocumentTextChanged -= DocumentTextChanged;
			}
		}

		private static void DocumentTextChanged(object sender, EditorSnapshotChangedEventArgs e)
		{
			SyntaxEditor editor = sender as SyntaxEditor;
			if (editor == null)
			{
				return;
			}

			if (e.TypedText == "#")
			{
				// This is the offset of the character just before the typed "#". The >= 0 check
				// skips a "#" typed at the very start of the document, where no "<" can come
				// before it.
				int startOffset = e.ChangedSnapshotRange.StartOffset - 1;
				if (startOffset >= 0 && e.ChangedSnapshotRange.Snapshot.GetWordText(startOffset) == "<")
					{
						InsertText(editor, TextChangeTypes.AutoFormat, e, " #>");
					}
			}

		}
		public static void InsertText(SyntaxEditor editor, ITextChangeType textChangeType, EditorSnapshotChangedEventArgs e, string typedText)
		{
			// This is the length of the changed range in front of the typed text. Example: "#"
			// typed at offset 10 gives the range 10–11 with length 1, so this is 0 and offset is
			// 11. " #>" goes in at 11, and the caret start is set back to 11, between "<#" and "
			// #>".
			int typedTextStartOffset = e.ChangedSnapshotRange.Length - e.TypedText.Length;
			int offset = e.ChangedSnapshotRange.EndOffset - typedTextStartOffset;

			editor.Document.InsertText(textChangeType, offset, typedText);
			editor.ActiveView.Selection.StartOffset = offset;
		}
	}
}
