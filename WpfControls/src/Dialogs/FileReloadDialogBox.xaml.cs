/*
 * Reload prompt whose answer is left in FileDialogResult. It starts at No, so a dialog closed
 * without a choice reports No. The implicit base call runs Dialog's parameterless constructor.
 */
using System.Windows;

namespace Ixvatro.Windows.Controls.Dialogs
{
    public partial class FileReloadDialogBox : Dialog
    {
        #region Constructor(s)

        public FileReloadDialogBox(string text, string title)
            : this(text, title, true)
        { }

        public FileReloadDialogBox(string text, string title, bool hasManyFiles)
        {
            // These are plain properties that raise no change notification, so their values must
            // be in place before the XAML binds to them.
            DialogText = text;
            FileDialogResult = FileDialogResult.No;
            HasManyFiles = hasManyFiles;

            Title = title;
            InitializeComponent();
        }

        #endregion // Constructor(s)

        #region Properties

        public string DialogText { get; private set; }

        public FileDialogResult FileDialogResult { get; set; }

        public bool HasManyFiles { get; set; }

        #endregion // Properties
    }
}
