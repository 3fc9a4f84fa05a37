/*
 * A message-box-style dialog built by static Show helpers. They map a ConfirmationDialogType to
 * button labels and a default button, show the dialog modally, and translate its result for the
 * caller. An instance stores its text, labels and default button in dependency properties before
 * its markup loads. Once the dialog is loaded, it focuses whichever button DefaultButtonControl
 * selects. A label left null marks a button that the chosen type does not use.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Windows.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for ModernConfirmationDialog.
    /// </summary>
    public partial class ModernConfirmationDialog
    {
        #region Dependency Properties

        /// <summary>
        /// Show reads this value after ShowDialog returns. Nothing in this file sets it, so it
        /// holds the type default, MessageBoxResult.None, until the dialog's markup or handlers
        /// assign it.
        /// </summary>
        public static readonly DependencyProperty ConfirmationDialogResultProperty = DependencyProperty.Register("ConfirmationDialogResult", typeof(MessageBoxResult), typeof(ModernConfirmationDialog));
        public static readonly DependencyProperty DialogTextProperty = DependencyProperty.Register("DialogText", typeof(string), typeof(ModernConfirmationDialog));
        /// <summary>
        /// Defaults to false, and none of the constructors or Show helpers here change it.
        /// </summary>
        public static readonly DependencyProperty IsDialogTextUrlProperty = DependencyProperty.Register("IsDialogTextUrl", typeof(bool), typeof(ModernConfirmationDialog), new PropertyMetadata(false));
        public static readonly DependencyProperty ApplyToAllProperty = DependencyProperty.Register("ApplyToAll", typeof(bool), typeof(ModernConfirmationDialog), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to false. The six-argument constructor passes true, and the static Show helpers
        /// pass false.
        /// </summary>
        public static readonly DependencyProperty ShowApplyToAllProperty = DependencyProperty.Register("ShowApplyToAll", typeof(bool), typeof(ModernConfirmationDialog), new PropertyMetadata(false));

        public static readonly DependencyProperty YesButtonLabelProperty = DependencyProperty.Register("YesButtonLabel", typeof(string), typeof(ModernConfirmationDialog));
        public static readonly DependencyProperty NoButtonLabelProperty = DependencyProperty.Register("NoButtonLabel", typeof(string), typeof(ModernConfirmationDialog));
        public static readonly DependencyProperty CancelButtonLabelProperty = DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(ModernConfirmationDialog));

        public static readonly DependencyProperty DefaultButtonProperty = DependencyProperty.Register("DefaultButton", typeof(ConfirmationDialogButton), typeof(ModernConfirmationDialog));

        #endregion

        #region Public Methods

        /// <summary>
        /// Default button by type: OkCancel and YesNoCancel get Cancel, YesNo gets No, and every
        /// other type, Ok included, gets Ok. The work is then delegated to the overload that takes
        /// an explicit default button.
        /// </summary>
        public static MessageBoxResult Show(string message, string title, ConfirmationDialogType confirmationDialogType)
        {
            // Assign default to support cancel for back-compat
            ConfirmationDialogButton defaultButton = ConfirmationDialogButton.Cancel;
            if (confirmationDialogType == ConfirmationDialogType.OkCancel || confirmationDialogType == ConfirmationDialogType.YesNoCancel)
            {
                // Back compat default -- In old overloaded versions non-button use cases defaulted to Cancel
                defaultButton = ConfirmationDialogButton.Cancel;
            }
            else if (confirmationDialogType == ConfirmationDialogType.YesNo)
            {
                // No is the most commonly use type of dual button option as it is safer in general.
                defaultButton = ConfirmationDialogButton.No;
            }
            else
            {
                // For Ok there is no other option
                defaultButton = ConfirmationDialogButton.Ok;
            }
            
            return (Show(message, title, confirmationDialogType, defaultButton));
        }

        /// <summary>
        /// Labels by type: Ok and OkCancel put "OK" in the yes slot, YesNo and YesNoCancel use
        /// "Yes" and "No", and OkCancel and YesNoCancel add "Cancel". For example, OkCancel yields
        /// yes "OK", no null, cancel "Cancel".
        /// </summary>
        public static MessageBoxResult Show(string message, string title, ConfirmationDialogType confirmationDialogType, ConfirmationDialogButton defaultButton)
        {
            string yesButton = null;
            string noButton = null;
            string cancelButton = null;

            if (confirmationDialogType == ConfirmationDialogType.Ok || confirmationDialogType == ConfirmationDialogType.OkCancel)
            {
                yesButton = "OK";
            }
            else if (confirmationDialogType == ConfirmationDialogType.YesNo || confirmationDialogType == ConfirmationDialogType.YesNoCancel)
            {
                yesButton = "Yes";
                noButton = "No";
            }

            if (confirmationDialogType == ConfirmationDialogType.YesNoCancel || confirmationDialogType == ConfirmationDialogType.OkCancel)
            {
                cancelButton = "Cancel";
            }

            // The apply-to-all option is turned off. The close button is shown for Ok, OkCancel
            // and YesNoCancel, and hidden for YesNo and any other value.
            var dialog = new ModernConfirmationDialog(message, title, false, yesButton, noButton, cancelButton, defaultButton)
                {
                    ShowCloseButton = confirmationDialogType == ConfirmationDialogType.Ok || confirmationDialogType == ConfirmationDialogType.OkCancel || confirmationDialogType == ConfirmationDialogType.YesNoCancel,
                    ResizeMode = ResizeMode.CanResizeWithGrip
                };

            // ShowDialog blocks until the dialog closes, so the result is read only after the user
            // has answered.
            dialog.ShowDialog();

            // When using an old style API where we only have Yes for our OK, update the output
            if (dialog.ConfirmationDialogResult == MessageBoxResult.Yes)
            {
                // Because OK occupies the yes slot, a Yes from an Ok or OkCancel dialog is
                // returned as OK. Pressing the OK button of an OkCancel dialog therefore gives the
                // caller OK, not Yes.
                if (confirmationDialogType == ConfirmationDialogType.Ok || confirmationDialogType == ConfirmationDialogType.OkCancel)
                {
                    return MessageBoxResult.OK;
                }
            }

            return dialog.ConfirmationDialogResult;
        }

        /// <summary>
        /// This overload merges the two above, but the first button's label is okLabel for every
        /// type, YesNo and YesNoCancel included, while No and Cancel keep fixed labels. The
        /// Yes-to-OK remapping still depends only on the type, so a YesNo dialog with a custom
        /// label still returns Yes.
        /// </summary>
        public static MessageBoxResult Show(string message, string title, ConfirmationDialogType confirmationDialogType, string okLabel)
        {
            // Assign default to support cancel for back-compat
            ConfirmationDialogButton defaultButton = ConfirmationDialogButton.Cancel;
            if (confirmationDialogType == ConfirmationDialogType.OkCancel || confirmationDialogType == ConfirmationDialogType.YesNoCancel)
            {
                // Back compat default -- In old overloaded versions non-button use cases defaulted to Cancel
                defaultButton = ConfirmationDialogButton.Cancel;
            }
            else if (confirmationDialogType == ConfirmationDialogType.YesNo)
            {
                // No is the most commonly use type of dual button option as it is safer in general.
                defaultButton = ConfirmationDialogButton.No;
            }
            else
            {
                // For Ok there is no other option
                defaultButton = ConfirmationDialogButton.Ok;
            }

            string yesButton = null;
            string noButton = null;
            string cancelButton = null;

            if (confirmationDialogType == ConfirmationDialogType.Ok || confirmationDialogType == ConfirmationDialogType.OkCancel)
            {
                yesButton = okLabel;
            }
            else if (confirmationDialogType == ConfirmationDialogType.YesNo || confirmationDialogType == ConfirmationDialogType.YesNoCancel)
            {
                yesButton = okLabel;
                noButton = "No";
            }

            if (confirmationDialogType == ConfirmationDialogType.YesNoCancel || confirmationDialogType == ConfirmationDialogType.OkCancel)
            {
                cancelButton = "Cancel";
            }

            var dialog = new ModernConfirmationDialog(message, title, false, yesButton, noButton, cancelButton, defaultButton)
            {
                ShowCloseButton = confirmationDialogType == ConfirmationDialogType.Ok || confirmationDialogType == ConfirmationDialogType.OkCancel || confirmationDialogType == ConfirmationDialogType.YesNoCancel,
                ResizeMode = ResizeMode.CanResizeWithGrip
            };

            dialog.ShowDialog();

            // When using an old style API where we only have Yes for our OK, update the output
            if (dialog.ConfirmationDialogResult == MessageBoxResult.Yes)
            {
                if (confirmationDialogType == ConfirmationDialogType.Ok || confirmationDialogType == ConfirmationDialogType.OkCancel)
                {
                    return MessageBoxResult.OK;
                }
            }

            return dialog.ConfirmationDialogResult;
        }

        /// <summary>
        /// This shortcut always sets ShowApplyToAll to true.
        /// </summary>
        public ModernConfirmationDialog(string text, string title, string yesButtonLabel, string noButtonLabel, string cancelButtonLabel, ConfirmationDialogButton defaultButton)
            : this(text, title, true, yesButtonLabel, noButtonLabel, cancelButtonLabel, defaultButton)
        {
        }

        /// <summary>
        /// The properties are assigned before InitializeComponent so the markup sees final values
        /// when it loads. Focusing the default button is deferred to Loaded.
        /// </summary>
        public ModernConfirmationDialog(string text, string title, bool showApplyToAll, string yesButtonLabel, string noButtonLabel, string cancelButtonLabel, ConfirmationDialogButton defaultButton)
        {
            // Initialize data
            DialogText = text;
            ShowApplyToAll = showApplyToAll;
            Title = title;
            YesButtonLabel = yesButtonLabel;
            NoButtonLabel = noButtonLabel;
            CancelButtonLabel = cancelButtonLabel;
            DefaultButton = defaultButton;

            InitializeComponent();

            Loaded += OnLoaded;
        }

        /// <summary>
        /// If DefaultButton matches no button, DefaultButtonControl is null and nothing receives
        /// focus.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (null != DefaultButtonControl)
            {
                DefaultButtonControl.Focus();
            }
        }

        #endregion

        #region Accessor methods

        public MessageBoxResult ConfirmationDialogResult
        {
            get { return (MessageBoxResult)GetValue(ConfirmationDialogResultProperty); }
            set { SetValue(ConfirmationDialogResultProperty, value); }
        }

        public string DialogText
        {
            get { return (string)GetValue(DialogTextProperty); }
            set { SetValue(DialogTextProperty, value); }
        }

        public bool IsDialogTextUrl
        {
            get { return (bool)GetValue(IsDialogTextUrlProperty); }
            set { SetValue(IsDialogTextUrlProperty, value); }
        }

        public bool ApplyToAll
        {
            get { return (bool)GetValue(ApplyToAllProperty); }
            set { SetValue(ApplyToAllProperty, value); }
        }

        public bool ShowApplyToAll
        {
            get { return (bool)GetValue(ShowApplyToAllProperty); }
            set { SetValue(ShowApplyToAllProperty, value); }
        }

        #region Buttons

        public string YesButtonLabel
        {
            get { return (string)GetValue(YesButtonLabelProperty); }
            set { SetValue(YesButtonLabelProperty, value); }
        }

        public string NoButtonLabel
        {
            get { return (string)GetValue(NoButtonLabelProperty); }
            set { SetValue(NoButtonLabelProperty, value); }
        }

        public string CancelButtonLabel
        {
            get { return (string)GetValue(CancelButtonLabelProperty); }
            set { SetValue(CancelButtonLabelProperty, value); }
        }

        public ConfirmationDialogButton DefaultButton
        {
            get { return (ConfirmationDialogButton)GetValue(DefaultButtonProperty); }
            set { SetValue(DefaultButtonProperty, value); }
        }

        /// <summary>
        /// Checked in the order Yes, No, Cancel. Ok selects the yes button, because the Show
        /// helpers place the OK label in that slot. Any other DefaultButton value returns null.
        /// </summary>
        public Button DefaultButtonControl
        {
            get
            {
                if (IsYesButtonDefault)
                {
                    return yesButton;
                }

                if (IsNoButtonDefault)
                {
                    return noButton;
                }

                if (IsCancelButtonDefault)
                {
                    return cancelButton;
                }
                
                return null;
            }
        }

        public bool IsYesButtonDefault
        {
            // Yes and Ok both map to the first button, which matches how the Show helpers reuse
            // the yes slot for OK.
            get { return (DefaultButton == ConfirmationDialogButton.Yes) || (DefaultButton == ConfirmationDialogButton.Ok); }
        }

        public bool IsNoButtonDefault
        {
            get { return (DefaultButton == ConfirmationDialogButton.No); }
        }

        public bool IsCancelButtonDefault
        {
            get { return (DefaultButton == ConfirmationDialogButton.Cancel); }
        }

        #endregion

        #endregion
    }
}
