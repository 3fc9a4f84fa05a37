using System;
using System.Xml.Linq;
using System.Security;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    /// <summary>
    /// Ties one model property to the markup it was read from, so the parent item can resolve that
    /// text into a value when references are bound.
    /// </summary>
    public class BindingItem
    {
        /// <summary>
        /// The collection index for items which are added to collections (used only for FormulaBindings)
        /// </summary>
        public int CollectionIndex { get; private set; }

        /// <summary>
        /// Modification of AddToCollection behaviour for eclipse compatibility
        /// </summary>
        public bool AddToHeadOfCollectionByDefault { get; private set; }

        /// <summary>
        /// This property indicates the corresponding XML source data, I.E. XElement or XAttribute
        /// </summary>
        public XObject XObject { get; internal set; }

        /// <summary>
        /// This property indicates the XML location, the XmlMapping is used in instances where an object is re-loaded
        /// and the XElement or XAttribute changes, but the mapping is static.
        /// </summary>
        public XmlMapping XmlMapping { get; internal set; }

        /// <summary>
        /// Disables the setting of XObject during binding in certain situations like comparison or when disableRebinding
        /// for a collection is true.
        /// The presense of this setting is the reason non-singleton collections require a
        /// special Attribute (ForceNullCollection) to set their property to null mid-binding
        /// </summary>
        public bool DisableXObjectRebinding { get; private set; }

        /// <summary>
        /// Provides specialized BindingEngine rebind prioritization
        /// </summary>
        public int Priority { get; private set; }

        // This is the String representation of the XElement or XAttributes value
        public string XValue { get; private set; }
        // This is the object to which the property is bound
        public IFrameworkItem ParentItem { get; set; }
        // This is the BimlFile associated with the XObject & Parent Item
        public BimlFile BimlFile { get; set; }
        // This is the BimlFormulaAttribute.PropertyName name on the object to which the value will be bound
        public string PropertyName { get; private set; }
        // This is the BimlFormulaAttribute.FriendlyPropertyTypeName, and is multi-use as well
        public string FriendlyPropertyTypeName { get; private set; }

        /// <summary>
        /// XValue is read from the given element or attribute at this point. Later edits to the
        /// markup do not update it.
        /// </summary>
        public BindingItem(string propertyName, string friendlyPropertyTypeName, bool addToHeadOfCollectionByDefault, bool disableXObjectRebinding, XObject xmlObject, IFrameworkItem parentItem, BimlFile bimlFile, int priority, int collectionIndex = -1)
        {
            this.PropertyName = propertyName;
            this.FriendlyPropertyTypeName = friendlyPropertyTypeName;
            this.AddToHeadOfCollectionByDefault = addToHeadOfCollectionByDefault;
            this.DisableXObjectRebinding = disableXObjectRebinding;
            this.XValue = GetXValue(xmlObject);
            this.ParentItem = parentItem;
            this.BimlFile = bimlFile;
            this.Priority = priority;
            this.CollectionIndex = collectionIndex;
        }

        /// <summary>
        /// Holds a mapping that locates the markup by position instead of holding a node, so the
        /// item still resolves after a reload replaces the XElement or XAttribute. XValue is not
        /// read here.
        /// </summary>
        public BindingItem(string propertyName, string friendlyPropertyTypeName, bool addToHeadOfCollectionByDefault, bool disableXObjectRebinding, XmlMapping xmlMapping, IFrameworkItem parentItem, BimlFile bimlFile, int priority, int collectionIndex = -1)
        {
            this.PropertyName = propertyName;
            this.FriendlyPropertyTypeName = friendlyPropertyTypeName;
            this.AddToHeadOfCollectionByDefault = addToHeadOfCollectionByDefault;
            this.DisableXObjectRebinding = disableXObjectRebinding;
            this.XmlMapping = xmlMapping;
            this.ParentItem = parentItem;
            this.BimlFile = bimlFile;
            this.Priority = priority;
            this.CollectionIndex = collectionIndex;
        }

        /// <summary>
        /// The below functions provide convenience to safely get the value from the appropriate XElement / XAttribute
        /// </summary>
        private string GetXValue(XmlMapping xmlMapping)
        {
            // A null BimlFile passes a null document to the mapping. Any result that is not an
            // element yields an empty string.
            XElement element = xmlMapping.GetXObject(BimlFile == null ? null : BimlFile.XDocument) as XElement;
            if (element != null)
            {
                return element.Value;
            }

            return string.Empty;
        }

        private string GetXValue(XObject xmlObject)
        {
            // For an element, Value is the joined text of all its descendants, e.g.
            // <a>x<b>y</b></a> gives "xy". Null or any other node kind yields an empty string.
            XElement element = xmlObject as XElement;
            if(element != null)
                return element.Value;

            XAttribute attributeValue = xmlObject as XAttribute;
            if(attributeValue != null)
                return attributeValue.Value;

            return string.Empty;
        }

        public void ForceNull()
        {
            // Does nothing when the parent is not bindable. CollectionIndex is passed as is and
            // stays -1 unless one was given at construction.
            IBindableItem bindable = ParentItem as IBindableItem;
            if(bindable != null)
                bindable.ForceNull(PropertyName, CollectionIndex);
        }

        // The parent item, when bindable, is responsible for evaluating and binding the reference
        [System.Security.Permissions.EnvironmentPermission(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted = true)]
        public bool Bind(SymbolTable symbolTable)
        {
            // Returns false without binding when the parent is not an IBindableItem.
            IBindableItem bindableItem = ParentItem as IBindableItem;
            return bindableItem != null ? bindableItem.BindReference(symbolTable, this) : false;
        }
    }
}
