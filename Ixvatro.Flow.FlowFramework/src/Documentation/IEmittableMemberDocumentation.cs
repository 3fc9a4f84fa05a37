using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    /// <summary>
    /// Provides information about the type.
    /// </summary>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Documentation.IEmittableTypeDocumentation"/>
    public interface IEmittableMemberDocumentation
    {
        /// <summary>
        /// Gets the type of the member property.
        /// </summary>
        /// <value>The type of the member.</value>
        MemberType MemberType { get; }
        
        /// <summary>
        /// Gets the title of the page documentation name.
        /// </summary>
        /// <value>The name of the page.</value>
        /// <remarks>Example:  Determines the value of the &lt;title&gt; HTML element that is use to describe the window/tab title</remarks>
        string PageTitle { get; }

        /// <summary>
        /// Gets the documentation path.
        /// </summary>
        /// <value>The documentation path.</value>
        string DocumentationPath { get; }
        
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }
        
        /// <summary>
        /// Gets the type name.
        /// </summary>
        /// <value>The type name.</value>
        string TypeName { get; }
        
        /// <summary>
        /// Gets the parent item.
        /// </summary>
        /// <value>The parent item.</value>
        IFrameworkItem ParentItem { get; }
        
        /// <summary>
        /// Emits the summary.
        /// </summary>
        /// <param name="isInherited">if set to <c>true</c> [is inherited].</param>
        /// <returns>System.String.</returns>
        string EmitSummary(bool isInherited);
        
        /// <summary>
        /// Emits the details.
        /// </summary>
        /// <returns>System.String.</returns>
        string EmitDetails();

        /// <summary>
        /// Gets the property role.
        /// </summary>
        /// <value>The property role.</value>
        PropertyRole PropertyRole { get; }
        
        /// <summary>
        /// Gets a value indicating whether this instance is required.
        /// </summary>
        /// <value><c>true</c> if this instance is required; otherwise, <c>false</c>.</value>
        bool IsRequired { get; }
        
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>The default value.</value>
        string DefaultValue { get; }
        
        /// <summary>
        /// Gets the section that this element (normally a property or method) exists within 
        /// </summary>
        /// <value>The section.</value>
        string Section { get; }

        /// <summary>
        /// Gets the name of the icon.
        /// </summary>
        /// <value>The name of the icon.</value>
        string IconName { get; }

        /// <summary>
        /// Gets the icon tooltip.
        /// </summary>
        /// <value>The icon tooltip.</value>
        string IconTooltip { get; }

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>The friendly name.</value>
        string FriendlyName { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is language visible.
        /// </summary>
        /// <value><c>true</c> if this instance is language visible; otherwise, <c>false</c>.</value>
        bool IsLanguageVisible { get; }
    }
}
