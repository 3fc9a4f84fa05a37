using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// Comparer for view model items.
    /// </summary>
    public class ValidationItemViewModelComparer : IEqualityComparer<ValidationItemViewModel>
    {
        /// <summary>
        /// Determines whether the specified validation items are equal.
        /// </summary>
        public bool Equals(ValidationItemViewModel x, ValidationItemViewModel y)
        {
            // Compares only the displayed fields, not the wrapped ValidationItem or its code. Two
            // nulls are equal, and one null never equals a non-null. Line and Offset are compared
            // in nullable form, so LineNumber 0 and -1 count as the same.
            return (x != null && y != null && y.Message == x.Message && y.Recommendation == x.Recommendation &&
                    y.Severity == x.Severity && y.FileName == x.FileName && y.Line == x.Line &&
                    y.Offset == x.Offset) ||
                    (x == null && y == null);
        }

        /// <summary>
        /// Gets the hash code for the specified validation item.
        /// </summary>
        public int GetHashCode(ValidationItemViewModel obj)
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (obj.Message == null ? 0 : obj.Message.GetHashCode());
                hash = hash * 31 + (obj.Recommendation == null ? 0 : obj.Recommendation.GetHashCode());
                hash = hash * 31 + obj.Severity.GetHashCode();
                hash = hash * 31 + (obj.FileName == null ? 0 : obj.FileName.GetHashCode());
                hash = hash * 31 + obj.Line.GetHashCode();
                hash = hash * 31 + obj.Offset.GetHashCode();
                return hash;
            }
        }
    }

    /// <summary>
    /// A view model containing the data required to use in a grid showing a validation item that emitted from a parser
    /// </summary>
    public class ValidationItemViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// The encapsulated inner model of the view model
        /// </summary>
        public ValidationItem ValidationItem { get; private set; }

        /// <summary>
        /// Gets or sets the framework item that the validation was reported for
        /// </summary>
        public IFrameworkItem InvalidFrameworkItem { get; set; }

        /// <summary>
        /// Gets or sets the file that the validation was reported for
        /// </summary>
        public BimlFile InvalidBimlFile { get; set; }

        /// <summary>
        /// Gets or sets the message reported by the validation item
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the recommendation reported by the validation
        /// </summary>
        public string Recommendation { get; set; }

        /// <summary>
        /// Gets or sets the severity reported by the validation item
        /// </summary>
        public Severity Severity { get; set; }

        /// <summary>
        /// Gets or sets the validation code reported by the validation item
        /// </summary>
        public ValidationCode ValidationCode { get; set; }

        /// <summary>
        /// Gets or sets the path where the validation was initially generated
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the path where the validation was initially generated
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the line number where the validation was initially generated
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Gets or sets the line offset where the validation was initially generated
        /// </summary>
        public int OffsetNumber { get; set; }

        /// <summary>
        /// Gets the line number where the validation was initially generated
        /// </summary>
        public int? Line
        {
            get
            {
                // Zero or negative means no known position and shows as empty; for example, the
                // default -1 becomes null.
                return LineNumber > 0 ? (int?)LineNumber : null;
            }
        }

        /// <summary>
        /// Gets the line offset of the validation item
        /// </summary>
        public int? Offset
        {
            get
            {
                return OffsetNumber > 0 ? (int?)OffsetNumber : null;
            }
        }

        /// <summary>
        /// Gets the 16x16 icon for the validation item view model
        /// </summary>
        [Browsable(false)]
        public ImageSource Icon16
        {
            get
            {
                if (Severity == Severity.Error || Severity == Severity.Fatal)
                {
                    // Each icon is looked up once and cached in a static field shared by all
                    // instances. The lookup needs Application.Current, and FindResource throws
                    // when the key is missing.
                    return _icon16_Error ?? (_icon16_Error = Application.Current.FindResource("icon16_Error") as ImageSource);
                }
                
                if (Severity == Severity.Warning)
                {
                    return _icon16_Warning ?? (_icon16_Warning = Application.Current.FindResource("icon16_Warning") as ImageSource);
                }

                if (Severity == Severity.Message)
                {
                    return _icon16_Message ?? (_icon16_Message = Application.Current.FindResource("icon16_Message") as ImageSource);
                }

                // Any other severity has no icon.
                return null;
            }
        }

        /// <summary>
        /// Gets the color of the validaiton item view model
        /// </summary>
        [Browsable(false)]
        public Color Color
        {
            get
            {
                if (Severity == Severity.Error || Severity == Severity.Fatal)
                {
                    return Color.FromRgb(234, 47, 54);
                }

                if (Severity == Severity.Warning)
                {
                    return Color.FromRgb(255, 192, 0);
                }

                if (Severity == Severity.Message)
                {
                    return Color.FromRgb(22, 54, 81);
                }

                // Any other severity is drawn in black.
                return Colors.Black;
            }
        }
        #endregion

        #region Private Fields
        private static ImageSource _icon16_Error;
        private static ImageSource _icon16_Warning;
        private static ImageSource _icon16_Message;

        #endregion

        #region Constructors
        /// <summary>
        /// The constructior for the ValidationItem view model
        /// </summary>
        public ValidationItemViewModel()
            : base(null)
        {
            // The -1 defaults make Line and Offset null until real values are copied in.
            Message = string.Empty;
            Recommendation = string.Empty;
            Severity = Severity.Error;
            FileName = string.Empty;
            FilePath = string.Empty;
            LineNumber = -1;
            OffsetNumber = -1;

            // A placeholder inner item so ValidationItem is never null; the copying constructor
            // replaces it.
            ValidationItem = new ValidationItem
            {
                Message = Message,
                Recommendation = Recommendation,
                Severity = Severity,
                FileName = FileName,
                FilePath = FilePath,
                Line = 0,
                Offset = 0
            };
        }

        /// <summary>
        /// The copy-constructior for a new view model
        /// </summary>
        /// <param name="validationItem">The valdiation item to populate the model with</param>
        public ValidationItemViewModel(ValidationItem validationItem)
            : this()
        {
            // this() runs first, so anything not copied here, such as InvalidBimlFile, keeps its
            // default.
            ValidationItem = validationItem;
            Message = validationItem.Message;
            Recommendation = validationItem.Recommendation;
            Severity = validationItem.Severity;
            ValidationCode = validationItem.ValidationCode;
            InvalidFrameworkItem = validationItem.InvalidItem;
            FileName = validationItem.FileName;
            FilePath = validationItem.FilePath;
            LineNumber = validationItem.Line;
            OffsetNumber = validationItem.Offset;
        }

        /// <summary>
        /// Filters the input validation based on the user selected filter checkboxes to filter which values to be displayed
        /// </summary>
        /// <param name="errorChecked">Is the error filter checkbox checked</param>
        /// <param name="warningChecked">Is the warning filter checkbox checked</param>
        /// <param name="messageChecked">Is the message filter checkbox checked</param>
        /// <returns>A value to determine if the validation item should be filtered out of the validation grid</returns>
        public bool Filter(bool errorChecked, bool warningChecked, bool messageChecked)
        {
            // True means hide the item. An unchecked box hides its severity, and any severity not
            // matched below is always shown.
            if (Severity == Severity.Error)
            {
                return !errorChecked;
            }

            if (Severity == Severity.Warning)
            {
                return !warningChecked;
            }

            if (Severity == Severity.Message)
            {
                return !messageChecked;
            }

            return false;
        }
        #endregion
    }
}
