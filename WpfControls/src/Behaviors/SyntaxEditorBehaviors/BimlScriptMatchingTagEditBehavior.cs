/*
 * Keeps an XML start tag and its matching end tag in step. When a single edit is about to change a
 * tag name, the same edit is copied onto the partner tag. The changing handler classifies the edit
 * by the token at its start in the old snapshot. ReplaceMatchingTagName then counts nesting depth,
 * walking forward from a start-tag name or backward from an end-tag start, until it reaches the
 * partner. The original change is then cancelled and replaced by one change holding both edits. A
 * static flag, shared by every editor that uses the behavior, stops that replacement from being
 * mirrored again.
 */
#region Usings

using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using System;
using System.Windows;

#endregion //Usings

namespace Ixvatro.Windows.Controls.Behaviors.SyntaxEditorBehaviors
{
	public static class BimlScriptMatchingTagEditBehavior
	{
		private static class XmlTokenId
		{
			public const int OpeningTag = 12008;
			public const int Name = 12009;
			public const int ClosingTagStart = 12015;
		}

		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(BimlScriptMatchingTagEditBehavior),
				new UIPropertyMetadata(false, OnIsEnabledChanged));

		/// <summary>
		/// This is true only while the combined change is being applied, so the handler ignores the
		/// DocumentTextChanging event that the change raises.
		/// </summary>
		private static bool _isInMatchingTagEdit;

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

			if ((bool)e.NewValue)
			{
				editor.DocumentTextChanging += DocumentTextChanging;
			}
			else
			{
				editor.DocumentTextChanging -= DocumentTextChanging;
			}
		}

		private static void DocumentTextChanging(object sender, EditorSnapshotChangingEventArgs e)
		{
			try
			{
				if(!_isInMatchingTagEdit && !e.TextChange.IsUndo && !e.TextChange.IsRedo)
				{
					SyntaxEditor editor = sender as SyntaxEditor;

					if (editor == null || e.TextChange.Operations.Count != 1)
					{
						return; // Not handling non single edits at the moment
					}

					int startOffset = e.TextChange.Operations[0].StartOffset;
					ITextSnapshotReader oldReader = e.OldSnapshot.GetReader(startOffset);
					IToken preToken = oldReader.PeekTokenReverse();

					// An edit counts as touching a name when it starts inside a Name token or
					// right at the end of one (the reader sits at a token start with a Name just
					// before it), e.g. typing after the last letter of "<Foo". In that case the
					// reader is stepped back onto the Name token.
					if (oldReader.Token.Id == XmlTokenId.Name || (oldReader.IsAtTokenStart && preToken.Id == XmlTokenId.Name))
					{
						if (oldReader.Token.Id != XmlTokenId.Name)
						{
							oldReader.ReadTokenReverse();
						}
						ReplaceMatchingTagName(e, oldReader, editor, false);
					}
					else if (oldReader.Token.Id == XmlTokenId.ClosingTagStart ||
						(oldReader.IsAtTokenStart && preToken.Id == XmlTokenId.ClosingTagStart))
					{
						if (oldReader.Token.Id != XmlTokenId.ClosingTagStart)
						{
							oldReader.ReadTokenReverse();
						}

						ReplaceMatchingTagName(e, oldReader, editor, true);
					}
				}
			}
			catch(Exception)
			{
				// Do nothing to ensure that this does not crash Mist for an edge case
			}
		}

		private static void ReplaceMatchingTagName(EditorSnapshotChangingEventArgs e, ITextSnapshotReader oldReader, SyntaxEditor editor, bool backwards)
		{
			// The mirrored edit keeps its distance from the start of its token. Example: an edit
			// at 7 in a token starting at 5 (distance 2), whose partner starts at 40, is copied to
			// 42.
			int startEditOffset = oldReader.Token.StartOffset;
			string editedTokenText = oldReader.TokenText.Trim();
			int depth = 1;

			// Depth starts at 1 for the edited tag. Going forward, a Name raises it and a
			// ClosingTagStart or "/>" lowers it; going backward, the signs swap. Example: forward
			// tokens Name, "/>", ClosingTagStart give depth 2, 1, 0. Hitting either end of the
			// document leaves depth above zero, and nothing is changed.
			while(depth > 0)
			{
				if(backwards)
				{
					if(!oldReader.GoToPreviousToken())
					{
						break;
					}
				}
				else
				{
					if(!oldReader.GoToNextToken())
					{
						break;
					}
				}

				if(oldReader.Token.Id == XmlTokenId.ClosingTagStart || (oldReader.Token.Id == XmlTokenId.OpeningTag && oldReader.TokenText == "/>"))
				{
					depth += backwards ? 1 : -1;
				}
				else if(oldReader.Token.Id == XmlTokenId.Name)
				{
					depth += backwards ? -1 : 1;
				}
			}

			if(depth == 0 && oldReader.TokenText == editedTokenText)
			{
				_isInMatchingTagEdit = true;
				ITextChange matchingTagChange = editor.Document.CreateTextChange(e.TextChange.Type);
				// In both directions, the edit at the higher document offset is added to the
				// combined change first.
				foreach (ITextChangeOperation operation in e.TextChange.Operations)
				{
					if (operation.HasDeletion)
					{
						if (backwards)
						{
							matchingTagChange.DeleteText(operation.StartOffset, operation.DeletionLength);
							matchingTagChange.DeleteText(oldReader.Token.StartOffset + (operation.StartOffset - startEditOffset), operation.DeletionLength);
						}
						else
						{
							matchingTagChange.DeleteText(oldReader.Token.StartOffset + (operation.StartOffset - startEditOffset), operation.DeletionLength);
							matchingTagChange.DeleteText(operation.StartOffset, operation.DeletionLength);
						}
					}

					if (operation.HasInsertion)
					{
						if (backwards)
						{
							matchingTagChange.InsertText(operation.StartOffset, operation.InsertedText);
							matchingTagChange.InsertText(oldReader.Token.StartOffset + (operation.StartOffset - startEditOffset), operation.InsertedText);
						}
						else
						{
							matchingTagChange.InsertText(oldReader.Token.StartOffset + (operation.StartOffset - startEditOffset), operation.InsertedText);
							matchingTagChange.InsertText(operation.StartOffset, operation.InsertedText);
						}
					}
				}
				// Cancelling the incoming change and applying the combined one makes both tags
				// change in a single change.
				e.Cancel = true;
				matchingTagChange.Apply();
				_isInMatchingTagEdit = false;
			}
		}
	}
}
