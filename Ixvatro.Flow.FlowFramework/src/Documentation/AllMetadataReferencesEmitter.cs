/*
 * Builds an HTML fragment that lists every item referencing the given item under a titled group,
 * or returns an empty string when nothing references it.
 */
namespace Ixvatro.Flow.FlowFramework.Documentation
{
    #region Namespaces

    using System;
    using System.Linq;
    using System.Web;
    using System.Web.Configuration;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.Common;

    #endregion

    public static class AllMetadataReferencesEmitter
    {
        public static String Emit(IReferenceableItem referenceableItem, String groupTitle, DocumenterConfiguration documenterConfiguration)
        {
            CulturedStringBuilder result = new CulturedStringBuilder();

            if (referenceableItem.References.Count > 0)
            {
                // The CSS class names reuse the Property member type name (PropertyGroup,
                // PropertyGroupHeader), so the references group is styled like the property group.
                result.Append("<div class=\"{0}Group\">", MemberType.Property.ToString());
                result.Append("<div class=\"{0}GroupHeader\">{1}</div>", MemberType.Property.ToString(), groupTitle);
                result.Append(CommonDocumentation.EmitFrameworkItemList(documenterConfiguration, "References", referenceableItem.References.Select(item => item.ReferencingItem)));
                result.Append("</div>");
            }

            return result.ToString();
        }
    }
}
