/*
 * Component inputs and outputs are modelled here, and their shared settings are written as DTSX
 * attributes plus one child element. Both constructors assign a new external metadata columns node
 * through the property setter, which tags it, and start both dispositions at NotUsed. Attribute
 * writing runs the inherited attributes first and then adds the flags, operation and dispositions,
 * with EmitsNumericId deciding whether unset values are still written. Child writing places the
 * external metadata columns after the inherited children. HasAnyBimlChildNodes must give the same
 * answer, since it decides between a self-closing element and one with content.
 */
using System.Reflection;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    /// <summary>
    /// Base of component inputs and outputs: the external metadata columns, the error handling of
    /// the whole input or output and its side-effect and dangling flags.
    /// </summary>
    public abstract class InputOutputBase : PipelinePropertyProvider
    {
        /// <summary>
        /// Backing field; set it only through the property so any node stored here gets its
        /// property-name tag.
        /// </summary>
        private ExternalMetadataColumns _externalMetadataColumns;

        protected InputOutputBase(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        {
            // Assigned through the property rather than the field, so the new node is tagged
            // before anything writes it.
            ExternalMetadataColumns = new ExternalMetadataColumns(this, context);
            // NotUsed is the starting value, which the ref-id formats then leave out of the
            // output.
            ErrorRowDisposition = SsisRowDisposition.NotUsed;
            TruncationRowDisposition = SsisRowDisposition.NotUsed;
        }

        protected InputOutputBase(IFrameworkItem parentItem) : base(parentItem)
        {
            // Same setup as the constructor above, but the child node is made without a context.
            ExternalMetadataColumns = new ExternalMetadataColumns(this);
            ErrorRowDisposition = SsisRowDisposition.NotUsed;
            TruncationRowDisposition = SsisRowDisposition.NotUsed;
        }

        #region Properties

        /// <summary>
        /// The node assigned here is tagged with this property name, which makes it write itself as
        /// the externalMetadataColumns element.
        /// </summary>
        public ExternalMetadataColumns ExternalMetadataColumns
        {
            get
            {
                return _externalMetadataColumns;
            }

            set
            {
                _externalMetadataColumns = value;
                // Null is accepted and leaves the tag untouched; with null, neither the child
                // fragment nor HasAnyBimlChildNodes counts this element.
                if (value != null)
                {
                    value.XmlMapping.PropertyName = "ExternalMetadataColumns";
                }
            }
        }

        /// <summary>
        /// The component the input or output belongs to.
        /// </summary>
        public Component Component => ParentItem as Component;

        public bool HasSideEffects { get; set; }

        public bool Dangling { get; set; }

        /// <summary>
        /// Written escaped; a null operation becomes an empty attribute in the numeric-id formats.
        /// </summary>
        public string ErrorOrTruncationOperation { get; set; }

        public SsisRowDisposition ErrorRowDisposition { get; set; }

        public SsisRowDisposition TruncationRowDisposition { get; set; }

        #endregion

        #region Type information

        /// <summary>
        /// Hides the inherited static and forwards to PipelinePropertyProvider, so inputs and
        /// outputs add no parse paths of their own.
        /// </summary>
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            return PipelinePropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }

        public static new object GetDefaultValue(string propertyName)
        {
            return PipelinePropertyProvider.GetDefaultValue(propertyName);
        }

        public static new T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws when the stored default is not a T.
            return (T)GetDefaultValue(propertyName);
        }

        #endregion

        #region Biml Serialization

        /// <summary>
        /// Before 2012 every flag and disposition is written; from 2012 on only true flags, a
        /// non-empty operation and dispositions other than NotUsed.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // For example, HasSideEffects false writes hasSideEffects="false" when EmitsNumericId
            // is true and writes nothing otherwise.
            if (EmitsNumericId || HasSideEffects)
            {
                // bool.ToString yields "True" or "False"; the lowercase form matches XML boolean
                // text.
                builder.Append(" hasSideEffects=\"{0}\"", HasSideEffects.ToString().ToLowerInvariant());
            }

            if (EmitsNumericId || Dangling)
            {
                builder.Append(" dangling=\"{0}\"", Dangling.ToString().ToLowerInvariant());
            }

            if (EmitsNumericId || !string.IsNullOrEmpty(ErrorOrTruncationOperation))
            {
                // The ?? keeps a null operation from reaching the escaper; the numeric-id formats
                // then write an empty value.
                builder.Append(" errorOrTruncationOperation=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute(ErrorOrTruncationOperation ?? string.Empty));
            }

            // NotSet is folded into NotUsed so it is never written as NotSet: in the ref-id
            // formats it is left out, and in the numeric-id formats it is written as "NotUsed".
            var errorRowDisposition = ErrorRowDisposition == SsisRowDisposition.NotSet ? SsisRowDisposition.NotUsed : ErrorRowDisposition;
            if (EmitsNumericId || errorRowDisposition != SsisRowDisposition.NotUsed)
            {
                builder.Append(" errorRowDisposition=\"{0}\"", errorRowDisposition.ToString());
            }

            var truncationRowDisposition = TruncationRowDisposition == SsisRowDisposition.NotSet ? SsisRowDisposition.NotUsed : TruncationRowDisposition;
            if (EmitsNumericId || truncationRowDisposition != SsisRowDisposition.NotUsed)
            {
                builder.Append(" truncationRowDisposition=\"{0}\"", truncationRowDisposition.ToString());
            }
        }

        /// <summary>
        /// The external metadata columns follow the base children (properties).
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The inherited children come first, so their elements precede
            // externalMetadataColumns.
            bool hasChild = base.GetBimlChildFragment(builder, indentCount);
            if (ExternalMetadataColumns != null)
            {
                // False keeps the default namespace off the nested element.
                ExternalMetadataColumns.GetBimlFragment(builder, indentCount, false);
                hasChild = true;
            }

            return hasChild;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Must stay in step with GetBimlChildFragment, or a node with children would be
            // written self-closing.
            return ExternalMetadataColumns != null || base.HasAnyBimlChildNodes();
        }

        #endregion
    }
}
