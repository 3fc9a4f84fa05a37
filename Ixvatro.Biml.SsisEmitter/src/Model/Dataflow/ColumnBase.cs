using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.DataType;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    /// <summary>
    /// Base of the pipeline columns (output, input and external metadata columns): the data type
    /// with its length, precision, scale and code page. The type is written as the pipeline's type
    /// name (for example "wstr" or "dbTimeStamp"); zero sizes are left out from the 2012 format on.
    /// </summary>
    public abstract class ColumnBase : PipelinePropertyProvider
    {
        /// <summary>
        /// Pipeline type names by package data type.
        /// </summary>
        private static readonly Dictionary<SsisDataType, string> PipelineTypeNames = new Dictionary<SsisDataType, string>
        {
            { SsisDataType.DT_EMPTY, "empty" },
            { SsisDataType.DT_NULL, "null" },
            { SsisDataType.DT_I1, "i1" },
            { SsisDataType.DT_I2, "i2" },
            { SsisDataType.DT_I4, "i4" },
            { SsisDataType.DT_I8, "i8" },
            { SsisDataType.DT_UI1, "ui1" },
            { SsisDataType.DT_UI2, "ui2" },
            { SsisDataType.DT_UI4, "ui4" },
            { SsisDataType.DT_UI8, "ui8" },
            { SsisDataType.DT_R4, "r4" },
            { SsisDataType.DT_R8, "r8" },
            { SsisDataType.DT_CY, "cy" },
            { SsisDataType.DT_DATE, "date" },
            { SsisDataType.DT_BOOL, "bool" },
            { SsisDataType.DT_DECIMAL, "decimal" },
            { SsisDataType.DT_NUMERIC, "numeric" },
            { SsisDataType.DT_GUID, "guid" },
            { SsisDataType.DT_BYTES, "bytes" },
            { SsisDataType.DT_STR, "str" },
            { SsisDataType.DT_WSTR, "wstr" },
            { SsisDataType.DT_DBDATE, "dbDate" },
            { SsisDataType.DT_DBTIME, "dbTime" },
            { SsisDataType.DT_DBTIME2, "dbTime2" },
            { SsisDataType.DT_DBTIMESTAMP, "dbTimeStamp" },
            { SsisDataType.DT_DBTIMESTAMP2, "dbTimeStamp2" },
            { SsisDataType.DT_DBTIMESTAMPOFFSET, "dbTimeStampoffset" },
            { SsisDataType.DT_FILETIME, "fileTime" },
            { SsisDataType.DT_IMAGE, "image" },
            { SsisDataType.DT_TEXT, "text" },
            { SsisDataType.DT_NTEXT, "nText" },
        };

        protected ColumnBase(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
        }

        protected ColumnBase(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        #region Properties

        /// <summary>
        /// The pipeline type name, for example "wstr". SsisDataType reads and writes the same value
        /// as a package data type.
        /// </summary>
        public string DataType { get; set; }

        public SsisDataType SsisDataType
        {
            get
            {
                var pair = PipelineTypeNames.FirstOrDefault(item => item.Value == DataType);
                return pair.Value == null ? SsisDataType.DT_EMPTY : pair.Key;
            }

            set
            {
                DataType = PipelineTypeNames.TryGetValue(value, out string typeName) ? typeName : value.ToString();
            }
        }

        public int Length { get; set; }

        public int Precision { get; set; }

        public int Scale { get; set; }

        public int CodePage { get; set; }

        public int MappedColumnId { get; set; }

        #endregion

        #region Biml Serialization

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            if (DataType != null)
            {
                builder.Append(" dataType=\"{0}\"", UnencodedXml.EscapeXmlAttribute(DataType));
            }

            AppendNumber(builder, "length", Length);
            AppendNumber(builder, "precision", Precision);
            AppendNumber(builder, "scale", Scale);
            AppendNumber(builder, "codePage", CodePage);
            AppendNumber(builder, "mappedColumnId", MappedColumnId);
        }

        /// <summary>
        /// Before 2012 every number is written; from 2012 on a zero is left out.
        /// </summary>
        protected void AppendNumber(CulturedStringBuilder builder, string attributeName, int value)
        {
            if (EmitsNumericId || value != 0)
            {
                builder.Append(" {0}=\"{1}\"", attributeName, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Before 2012 every text is written; from 2012 on a null or empty one is left out.
        /// </summary>
        protected void AppendText(CulturedStringBuilder builder, string attributeName, string value)
        {
            if (EmitsNumericId || !string.IsNullOrEmpty(value))
            {
                builder.Append(" {0}=\"{1}\"", attributeName, UnencodedXml.EscapeXmlAttribute(value ?? string.Empty));
            }
        }

        #endregion
    }
}
