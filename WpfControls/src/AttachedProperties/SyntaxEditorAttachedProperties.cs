/*
 * Stores a language-definition Uri on a SyntaxEditor. The default is null.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System;
    using System.Windows;
    using ActiproSoftware.Windows.Controls.SyntaxEditor;

    public static class SyntaxEditorAttachedProperties
    {
        #region LanguageDefinition attached DependencyProperty

        /// <summary>
        /// Only the Uri is stored. No callback is registered, so setting it does not load anything
        /// into the editor; code that reads the value must act on it.
        /// </summary>
        public static readonly DependencyProperty LanguageDefinitionProperty = DependencyProperty.RegisterAttached("LanguageDefinition", typeof(Uri), typeof(SyntaxEditorAttachedProperties));

        public static void SetLanguageDefinition(SyntaxEditor syntaxEditor, Uri value)
        {
            syntaxEditor.SetValue(LanguageDefinitionProperty, value);
        }

        public static Uri GetLanguageDefinition(SyntaxEditor syntaxEditor)
        {
            return (Uri)syntaxEditor.GetValue(LanguageDefinitionProperty);
        }

        #endregion
    }
}
