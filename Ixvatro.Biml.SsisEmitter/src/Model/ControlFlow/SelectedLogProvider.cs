/*
 * Models a log provider chosen in logging options, keyed by InstanceID. The output shape depends
 * on the parent. Under LoggingOptions2008, InstanceID is written as a DTS:Property child. Under
 * any other parent, it is written as a DTS:InstanceID attribute. Parsing reads only the attribute
 * form; equality compares InstanceID alone.
 */
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// A log provider chosen in logging options, named by the provider's DTSID. The 2012 format
    /// writes it as the DTS:InstanceID attribute; the earlier format as a DTS:Property child.
    /// </summary>
    public class SelectedLogProvider : AstNode
    {
        public SelectedLogProvider(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        /// <summary>
        /// The DTSID of the selected log provider.
        /// </summary>
        public string InstanceID { get; set; }

        /// <summary>
        /// The format is decided by the parent's type at the moment it is read, so moving the node
        /// under another parent changes how it is written.
        /// </summary>
        private bool IsPre2012Format => ParentItem is LoggingOptions2008;

        public override string GetSchemaLocalName()
        {
            return "DTS:SelectedLogProvider";
        }

        public override bool StructureEquals(object value)
        {
            // Ignores the base comparison; any two providers with the same InstanceID, including
            // both null, are equal.
            return value is SelectedLogProvider other && other.InstanceID == InstanceID;
        }

        public static new string FriendlyTypeNameStatic => "SelectedLogProvider";

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}InstanceID"))
            {
                InstanceID = attribute.Value;
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The attribute is left out in the pre-2012 format and whenever InstanceID is null.
            if (!IsPre2012Format && InstanceID != null)
            {
                builder.Append(" DTS:InstanceID=\"{0}\"", UnencodedXml.EscapeXmlAttribute(InstanceID));
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            // Base children come first; a null InstanceID is written as an empty element, not left
            // out.
            builder.AppendLine(indentCount, "<DTS:Property DTS:Name=\"InstanceID\">{0}</DTS:Property>", UnencodedXml.EscapeXmlText(InstanceID ?? string.Empty));
            return true;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // In the pre-2012 format child nodes are always reported, so the InstanceID property
            // child gets written even when the base has nothing.
            return IsPre2012Format || base.HasAnyBimlChildNodes();
        }
    }
}
