/*
 * Models one end of a pre-2012 precedence constraint as an IDREF and an IsFrom flag. It parses the
 * two from attributes and writes them back out in its own attribute fragment. Any other attribute
 * goes to the base parser. Structural equality looks only at these two values.
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// One end of a pre-2012 precedence constraint: a DTS:Executable element whose IDREF names the
    /// executable's DTSID and whose IsFrom tells the source (-1) from the target (0).
    /// </summary>
    public class ExecutableReference : AstNode
    {
        public ExecutableReference(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        /// <summary>
        /// The DTSID of the referenced executable.
        /// </summary>
        public string IDREF { get; set; }

        public SsisBoolean IsFrom { get; set; }

        public override string GetSchemaLocalName()
        {
            return "DTS:Executable";
        }

        public override bool StructureEquals(object value)
        {
            // Only IDREF and IsFrom are compared; the base comparison is not consulted. Two
            // references with equal IDREFs and the same IsFrom are equal whatever their parents.
            return value is ExecutableReference other && other.IDREF == IDREF && other.IsFrom == IsFrom;
        }

        public static new string FriendlyTypeNameStatic => "ExecutableReference";

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == XName.Get("IDREF"))
            {
                IDREF = attribute.Value;
            }
            else if (attribute.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}IsFrom"))
            {
                // Only the exact text "0" gives False. Any other value, such as "-1", "1" or an
                // empty string, gives True.
                IsFrom = attribute.Value == "0" ? SsisBoolean.False : SsisBoolean.True;
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // A null IDREF leaves the attribute out, but an empty string is still written as
            // IDREF="".
            if (IDREF != null)
            {
                builder.Append(" IDREF=\"{0}\"", UnencodedXml.EscapeXmlAttribute(IDREF));
            }

            // Always written, even when no IsFrom attribute was parsed, in which case it holds the
            // enum's default; the value is the enum's integer, formatted with the invariant
            // culture.
            builder.Append(" DTS:IsFrom=\"{0}\"", ((int)IsFrom).ToString(CultureInfo.InvariantCulture));
        }
    }
}
