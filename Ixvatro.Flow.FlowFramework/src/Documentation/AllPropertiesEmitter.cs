/*
 * Renders an HTML group documenting the public properties of a framework item's runtime type. Emit
 * gets one documentation emitter for each property that is not marked non-browsable, sorted by
 * name, and wraps the shared member-list markup in a titled div. It returns an empty string when
 * no properties remain.
 */
namespace Ixvatro.Flow.FlowFramework.Documentation
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Web;
    using System.Web.Configuration;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.Common;

    #endregion

    public static class AllPropertiesEmitter
    {
        public static String Emit(IFrameworkItem frameworkItem, String groupTitle, DocumenterConfiguration documenterConfiguration)
        {

            MemberType memberType = MemberType.Property;
            CulturedStringBuilder result = new CulturedStringBuilder();
            IEnumerable<IEmittableMemberDocumentation> items = GetDocumentation(documenterConfiguration, frameworkItem);
            if (items.Any())
            {
                result.Append("<div class=\"{0}Group\">", memberType.ToString());
                result.Append("<div class=\"{0}GroupHeader\">{1}</div>", memberType.ToString(), groupTitle);
                // Image links use the relative path ../images/, so they resolve from a directory
                // one level below the folder that holds the images.
                result.Append(CommonDocumentation.EmitMemberList(null, frameworkItem, memberType, items, false, false, "../images/"));
                result.Append("</div>");
            }

            return result.ToString();
        }

        private static IEnumerable<IEmittableMemberDocumentation> GetDocumentation(DocumenterConfiguration documenterConfiguration, IFrameworkItem frameworkItem)
        {
            List<IEmittableMemberDocumentation> items = new List<IEmittableMemberDocumentation>();

            // Reflection runs on the runtime type rather than the IFrameworkItem interface, so the
            // concrete class's public properties are included, both instance and static.
            foreach (PropertyInfo property in frameworkItem.GetType().GetProperties())
            {
                BrowsableAttribute browsableAttribute = CustomAttributeProvider.Global.GetAttribute<BrowsableAttribute>(property, false).FirstOrDefault();
                // Only an explicit Browsable(false) skips a property; properties that have no
                // BrowsableAttribute are documented.
                if (browsableAttribute != null && !browsableAttribute.Browsable) continue;

                PropertyInfoDocumentationEmitter item = new PropertyInfoDocumentationEmitter(documenterConfiguration, frameworkItem, property);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            // Ordering by Name keeps the output stable, since reflection does not guarantee
            // property order.
            return items.OrderBy(item => item.Name);
        }
    }
}
