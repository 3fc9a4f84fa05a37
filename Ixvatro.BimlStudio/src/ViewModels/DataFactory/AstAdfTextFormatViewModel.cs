/*
 * Presents a delimited-text file format node for editing in a property grid. The factory returns
 * the view model already attached to the node if there is one, otherwise it builds a new one that
 * stores the node. Every property then reads and writes that node directly, adding no validation,
 * defaults or change notification. The descriptions state rules between properties, such as
 * EscapeChar and QuoteChar being alternatives, but the setters do not enforce them.
 */
using System;
using System.ComponentModel;
using System.Text;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels.DataFactory
{
    public class AstAdfTextFormatViewModel : AstAdfFormatBaseViewModel
    {
        #region Constructor

        public AstAdfTextFormatViewModel(AstAdfTextFormatNode astAdfTextFormatNode, ViewModelBase logicalParent, ViewModelBase treeParent) :
            base(astAdfTextFormatNode, logicalParent, treeParent)
        {
            InitializeViewModel(astAdfTextFormatNode, logicalParent);
        }

        #endregion

        #region Factory

        public static AstAdfTextFormatViewModel CreateViewModel(AstAdfTextFormatNode astAdfTextFormatNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            // The cast throws if the attached target is not a text-format view model.
            if (astAdfTextFormatNode.PropertyChangeNotificationTarget != null)
                return (AstAdfTextFormatViewModel)astAdfTextFormatNode.PropertyChangeNotificationTarget;

            // No derived text-format types are checked, so every unattached node gets this class.
            return new AstAdfTextFormatViewModel(astAdfTextFormatNode, logicalParent, treeParent);
        }

        #endregion

        #region Functionality

        private void InitializeViewModel(AstAdfTextFormatNode astAdfTextFormatNode, ViewModelBase logicalParent)
        {
            // Assigned once here; every property accessor below dereferences it, so it must be set
            // before any of them is used.
            AstAdfTextFormatNode = astAdfTextFormatNode;
        }

        #endregion

        #region Properties

        [Browsable(false)]
        public AstAdfTextFormatNode AstAdfTextFormatNode { get; private set; }

        #region ColumnDelimiter Property

        [DisplayName("Column Delimiter")]
        [Category("Optional")]
        [Description("Specifies the character used to separate colums in a file.")]
        public string ColumnDelimiter
        {
            // Typed as string, so a multi-character delimiter or an empty value passes through
            // this layer unchanged.
            get => AstAdfTextFormatNode.ColumnDelimiter;
            set => AstAdfTextFormatNode.ColumnDelimiter = value;
        }
        #endregion

        #region RowDelimiter Property

        [DisplayName("Row Delimiter")]
        [Category("Optional")]
        [Description("Specifies the character used to separate rows in a file.")]
        public string RowDelimiter
        {
            get => AstAdfTextFormatNode.RowDelimiter;
            set => AstAdfTextFormatNode.RowDelimiter = value;
        }
        #endregion

        #region EscapeChar Property

        [DisplayName("Escape Char")]
        [Category("Optional")]
        [Description("Specifies the character used to escape appearances of the ColumnDelimiter within column text data. This property should only be specified if QuoteChar is not provided.")]
        public string EscapeChar
        {
            // Stored even when QuoteChar is also set; nothing here clears or checks the other
            // property.
            get => AstAdfTextFormatNode.EscapeChar;
            set => AstAdfTextFormatNode.EscapeChar = value;
        }
        #endregion

        #region QuoteChar Property

        [DisplayName("Quote Char")]
        [Category("Optional")]
        [Description("Specifies the character used to quote a column value when the ColumnDelimiter appears within the text data for a column. This property should only be specified if EscapeChar is not provided.")]
        public string QuoteChar
        {
            get => AstAdfTextFormatNode.QuoteChar;
            set => AstAdfTextFormatNode.QuoteChar = value;
        }
        #endregion

        #region NullValue Property

        [DisplayName("Null Value")]
        [Category("Optional")]
        [Description("Specifies the character(s) used to indicate a null value in a column.")]
        public string NullValue
        {
            get => AstAdfTextFormatNode.NullValue;
            set => AstAdfTextFormatNode.NullValue = value;
        }
        #endregion

        #region Encoding Property

        [DisplayName("Encoding")]
        [Category("Optional")]
        [Description("Specifies the name of the encoding used in the file.")]
        public string Encoding
        {
            // Inside this class the simple name Encoding resolves to this string property, so
            // System.Text.Encoding must be written out in full here.
            get => AstAdfTextFormatNode.Encoding;
            set => AstAdfTextFormatNode.Encoding = value;
        }
        #endregion

        #region FirstRowAsHeader Property

        [DisplayName("First Row As Header")]
        [Category("Optional")]
        [Description("Specifies whether or not the first row in the file should be treated as a list of header labels. The default value is false.")]
        public bool FirstRowAsHeader
        {
            get => AstAdfTextFormatNode.FirstRowAsHeader;
            set => AstAdfTextFormatNode.FirstRowAsHeader = value;
        }
        #endregion

        #region SkipLineCount Property

        [DisplayName("Skip Line Count")]
        [Category("Optional")]
        [Description("Specifies the number of lines that should be skipped in the input file before reading data. If FirstRowAsHeader is set to true, the lines will be skipped prior to reading the header row.")]
        public int SkipLineCount
        {
            // No range check here, so a negative count is passed to the node as is.
            get => AstAdfTextFormatNode.SkipLineCount;
            set => AstAdfTextFormatNode.SkipLineCount = value;
        }
        #endregion

        #region TreatEmptyAsNull Property

        [DisplayName("Treat Empty As Null")]
        [Category("Optional")]
        [Description("Specifies whether or not empty string values in a column should be treated as null values in the resulting dataset. The default value is false.")]
        public bool TreatEmptyAsNull
        {
            // Per its description, an empty string in a column becomes null when this is true; the
            // setter only forwards the flag.
            get => AstAdfTextFormatNode.TreatEmptyAsNull;
            set => AstAdfTextFormatNode.TreatEmptyAsNull = value;
        }
        #endregion
        #endregion
    }
}
