using System.Globalization;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    /// <summary>
    /// Base of the input and output columns: the lineage the column carries, its link to an external
    /// metadata column and its error handling.
    /// </summary>
    public abstract class InputOutputColumnBase : ColumnBase
    {
        protected InputOutputColumnBase(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
            ErrorRowDisposition = SsisRowDisposition.NotUsed;
            TruncationRowDisposition = SsisRowDisposition.NotUsed;
        }

        protected InputOutputColumnBase(IFrameworkItem parentItem) : this(parentItem, null)
        {
        }

        #region Properties

        /// <summary>
        /// The lineage id: the column's ref id from 2012 on, its numeric id as text before.
        /// </summary>
        public string LineageId { get; set; }

        /// <summary>
        /// The id or ref id of the matching external metadata column; "0" or empty for none.
        /// </summary>
        public string ExternalMetadataColumnId { get; set; }

        public string ErrorOrTruncationOperation { get; set; }

        public SsisRowDisposition ErrorRowDisposition { get; set; }

        public SsisRowDisposition TruncationRowDisposition { get; set; }

        #endregion

        #region Biml Serialization

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            AppendText(builder, "lineageId", LineageId);
            if (EmitsNumericId || (!string.IsNullOrEmpty(ExternalMetadataColumnId) && ExternalMetadataColumnId != "0"))
            {
                AppendText(builder, "externalMetadataColumnId", ExternalMetadataColumnId ?? "0");
            }

            AppendText(builder, "errorOrTruncationOperation", ErrorOrTruncationOperation);
            AppendDisposition(builder, "errorRowDisposition", ErrorRowDisposition);
            AppendDisposition(builder, "truncationRowDisposition", TruncationRowDisposition);
        }

        /// <summary>
        /// NotUsed (and NotSet) are left out from 2012 on; before 2012 every disposition is written.
        /// </summary>
        private void AppendDisposition(CulturedStringBuilder builder, string attributeName, SsisRowDisposition disposition)
        {
            if (disposition == SsisRowDisposition.NotSet)
            {
                disposition = SsisRowDisposition.NotUsed;
            }

            if (EmitsNumericId || disposition != SsisRowDisposition.NotUsed)
            {
                builder.Append(" {0}=\"{1}\"", attributeName, disposition.ToString());
            }
        }

        #endregion
    }
}
