using System.IO;
using System.Windows;
using System.Windows.Documents;

namespace Ixvatro.Windows.Controls.Dialogs.Eula
{
    /// <summary>
    /// Interaction logic for EulaDialog.xaml
    /// </summary>
    public partial class EulaDialog : ModernDialog
    {
        public EulaDialog(Stream eulaStream, Window ownerWindow)
            : base(ownerWindow)
        {
            InitializeComponent();
            // The range spans the whole document, so Load replaces all existing content.
            TextRange textRange = new TextRange(
                // TextPointer to the start of content in the RichTextBox.
                flowDocument.ContentStart,
                // TextPointer to the end of content in the RichTextBox.
                flowDocument.ContentEnd
            );
            // The stream must contain RTF and is read from its current position.
            textRange.Load(eulaStream, DataFormats.Rtf);
        }
    }
}
