/*
 * Adapts one reflected property of a framework item into the member-documentation shape that
 * CommonDocumentation.EmitMemberList renders in property tables. All data is gathered in the
 * constructor, from the property's binding attribute and from the property's current value on the
 * parent item. Summary and details are always empty, and icon, section and friendly name are null,
 * so the table icon is chosen from IsRequired and PropertyRole.
 */
using System.Globalization;
using System.Reflection;
using System.Security;
using Ixvatro.Flow.FlowFramework.Engine;
using static Ixvatro.Flow.FlowFramework.Engine.Utility;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public class PropertyInfoDocumentationEmitter : IEmittableMemberDocumentation
    {
        private readonly PropertyInfo _propertyInfo;

        private readonly DocumenterConfiguration _documenterConfiguration;

        public MemberType MemberType
        { 
            get { return MemberType.Property; } 
        }

        public string PageTitle
        {
            get { return string.Empty; }
        }

        public string DocumentationPath
        {
            get; private set;
        }

        public string Name
        {
            get { return this._propertyInfo.Name; }
        }

        public string TypeName
        {
            get { return string.Empty; }
        }

        public IFrameworkItem ParentItem
        {
            get; private set;
        }

        public PropertyRole PropertyRole
        {
            get; private set;
        }

        public bool IsRequired
        {
            get; private set;
        }

        public string DefaultValue
        {
            get; private set;
        }

        public string Section
        {
            get { return null; }
        }

        public string IconName
        {
            get { return null; }
        }

        public string IconTooltip
        {
            get { return null; }
        }

        public string FriendlyName
        {
            get { return null; }
        }

        public bool IsLanguageVisible
        {
            get { return false; }
        }

        public PropertyInfoDocumentationEmitter(DocumenterConfiguration documenterConfiguration, IFrameworkItem parentItem, PropertyInfo propertyInfo)
        {
            this._documenterConfiguration = documenterConfiguration;
            this._propertyInfo = propertyInfo;
            this.ParentItem = parentItem;
            
            // Only the first binding attribute is used. A property without one keeps the default
            // PropertyRole and an IsRequired of false, and its DefaultValue and DocumentationPath
            // stay null.
            var bindingAttributes = CustomAttributeProvider.Global.GetAttribute<AstXNameBindingAttribute>(propertyInfo, false);

            if (bindingAttributes.Count > 0)
            {
                var bindingAttribute = bindingAttributes[0];

                this.PropertyRole = bindingAttribute.PropertyRole;
                this.IsRequired = bindingAttribute.IsRequired;

                // The value shown as the default is the property's current value on parentItem,
                // read by reflection. An exception from the getter leaves the constructor wrapped
                // in TargetInvocationException.
                object value = propertyInfo.GetValue(parentItem, null);

                if (value != null)
                {
                    // A referenceable value becomes a hyperlink or a label through GetHtml. Any
                    // other value becomes its XML-escaped ToString text, and a null value becomes
                    // empty, which CommonDocumentation.GetDefault treats as having no default.
                    var item = value as IReferenceableItem;
                    if (item != null)
                    {
                        this.DefaultValue = this._documenterConfiguration.GetHtml(item);
                    }
                    else
                    {
                        this.DefaultValue = SecurityElement.Escape(value.ToString());
                    }
                }
                else
                {
                    this.DefaultValue = string.Empty;
                }

                // The page name joins the declaring type's full name and the property name; for
                // example, a property Name declared on Sample.Table gives Sample.Table_Name.html.
                this.DocumentationPath = string.Format(CultureInfo.InvariantCulture, @"http://docs.example/documentation/biml/{0}_{1}.html", propertyInfo.DeclaringType.FullName, propertyInfo.Name);
            }
        }

        public string EmitSummary(bool isInherited)
        {
            return string.Empty;
        }

        public string EmitDetails()
        {
            return string.Empty;
        }
    }
}
