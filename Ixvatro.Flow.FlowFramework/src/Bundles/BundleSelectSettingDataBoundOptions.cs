/*
 * Holds the settings for a data-bound option list: five string attributes (supplier type name,
 * supplier scoped name, property path, filter path, filter value) and one reference to another
 * bundle setting used as a filter. Values arrive through ParseAttribute while XML is parsed. The
 * string attributes are assigned directly, but the filter setting is queued as a BindingItem and
 * resolved later by BindReference through a scoped symbol-table search. Each setter respects the
 * node's read-only state, records whether a value was explicitly set and raises change
 * notifications. EmitXmlForAction and EmitXmlForProperty write a named property back to the mapped
 * XElement, GetBimlFragment and GetJson render the item as text, and CopyFrom, MergeFrom and the
 * Duplicate family move the six properties between instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Markup;

namespace Ixvatro.Flow.FlowFramework.Bundles {
    /// <summary>
    /// BundleSelectSettingDataBoundOptions
    /// </summary>
    public class BundleSelectSettingDataBoundOptions: BundleItem {
        #region Constructors and Initializers

        /// <summary>
        /// The parent goes to BundleItem and InitializeAstNode runs, which is empty here. A new
        /// instance therefore starts with all six properties null and every explicit-set flag
        /// false.
        /// </summary>
        public BundleSelectSettingDataBoundOptions(IFrameworkItem parentItem):base(parentItem) { InitializeAstNode(); } 
        #endregion
        #region Class Backing Fields

        #region OptionsSupplierTypeName
        /// <summary>
        /// Backing value for OptionsSupplierTypeName. Null means unset, and the XML, Biml and JSON
        /// writers then omit the attribute; JSON writes it anyway when includeNullValues is true.
        /// </summary>
        private string _optionsSupplierTypeName;
        /// <summary>
        /// Becomes true the first time a setter stores a different value and is never reset in this
        /// class. The XML emitter writes a non-null value only while this flag is true.
        /// </summary>
        private bool _isOptionsSupplierTypeNameExplicitlySet;
        //Disable warning that this field is only ever assigned -- it is not used explicitly but is counted
        #pragma warning disable 0169
        private int _countSetOptionsSupplierTypeName;
        #pragma warning restore 0169
        #endregion

        #region OptionsSupplierScopedName
        /// <summary>
        /// Backing value and explicit-set flag for OptionsSupplierScopedName; they follow the same
        /// rules as the supplier type name fields above.
        /// </summary>
        private string _optionsSupplierScopedName;
        private bool _isOptionsSupplierScopedNameExplicitlySet;
        //Disable warning that this field is only ever assigned -- it is not used explicitly but is counted
        #pragma warning disable 0169
        private int _countSetOptionsSupplierScopedName;
        #pragma warning restore 0169
        #endregion

        #region OptionsPropertyPath
        /// <summary>
        /// Backing value and explicit-set flag for OptionsPropertyPath; null is the default and
        /// means the attribute is absent.
        /// </summary>
        private string _optionsPropertyPath;
        private bool _isOptionsPropertyPathExplicitlySet;
        //Disable warning that this field is only ever assigned -- it is not used explicitly but is counted
        #pragma warning disable 0169
        private int _countSetOptionsPropertyPath;
        #pragma warning restore 0169
        #endregion

        #region OptionsFilterPath
        /// <summary>
        /// Backing value and explicit-set flag for OptionsFilterPath; set from the XML attribute of
        /// the same name during parsing.
        /// </summary>
        private string _optionsFilterPath;
        private bool _isOptionsFilterPathExplicitlySet;
        //Disable warning that this field is only ever assigned -- it is not used explicitly but is counted
        #pragma warning disable 0169
        private int _countSetOptionsFilterPath;
        #pragma warning restore 0169
        #endregion

        #region OptionsFilterValue
        /// <summary>
        /// Backing value and explicit-set flag for OptionsFilterValue; compared as a string by
        /// value in the setter and in StructureEquals.
        /// </summary>
        private string _optionsFilterValue;
        private bool _isOptionsFilterValueExplicitlySet;
        //Disable warning that this field is only ever assigned -- it is not used explicitly but is counted
        #pragma warning disable 0169
        private int _countSetOptionsFilterValue;
        #pragma warning restore 0169
        #endregion

        #region OptionsFilterSetting
        /// <summary>
        /// Resolved target of the filter-setting reference. It has no explicit-set flag or counter.
        /// Its setter instead keeps the target's referrer records in step through Reference and
        /// Unreference, and it is serialized by the target's ScopedName or Guid rather than by its
        /// own text.
        /// </summary>
        private BundleSettingBase _optionsFilterSetting;
        #endregion

        #endregion
        #region Class Properties

        #region OptionsSupplierTypeName
        /// <summary>
        /// Binds the property to an XML attribute of the same name in the Definition role.
        /// ParseAttribute, GetReflectionInfoFromXmlParsePath and the emit method all use that same
        /// literal name, so renaming the attribute means changing each of them.
        /// </summary>
        [AstXNameBinding("OptionsSupplierTypeName", PropertyRole.Definition, SchemaType.Attribute)]
        public string OptionsSupplierTypeName {
            get { return _optionsSupplierTypeName; }
            set {
                // Writes to a read-only node are dropped silently unless the global override flag
                // is on. No exception is raised, so a caller cannot tell from the setter that
                // nothing changed.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
                    // Counts every write that passes the read-only guard, including writes of the
                    // value already held.
                    ++_countSetOptionsSupplierTypeName;
                    // With the global change-event switch off, the value is stored and flagged
                    // only if it differs, then the setter returns. Neither VulcanOnPropertyChanged
                    // nor the singleton notification runs, so listeners never see this change.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // Only flag explicitly set if actually have value
                        if (_optionsSupplierTypeName != value) _isOptionsSupplierTypeNameExplicitlySet = true;
                        
                        _optionsSupplierTypeName = value;
                        return;
                    }

                    // Strings compare by value, so assigning the same text again is a no-op apart
                    // from the counter. Example: the field holds "A" and "A" is assigned again;
                    // the counter rises by one, no event fires and the flag stays as it was.
                    if (_optionsSupplierTypeName != value) {
                        string oldValue = _optionsSupplierTypeName;
                        _optionsSupplierTypeName = value;
                        _isOptionsSupplierTypeNameExplicitlySet = true;
                        // The old and new values go to the change event first. The singleton
                        // notification follows only when a PropertyChangeNotificationTarget is
                        // attached.
                        VulcanOnPropertyChanged("OptionsSupplierTypeName", oldValue, _optionsSupplierTypeName);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("OptionsSupplierTypeName"));
                    }
                }
            }
        }
        #endregion

        #region OptionsSupplierScopedName
        [AstXNameBinding("OptionsSupplierScopedName", PropertyRole.Definition, SchemaType.Attribute)]
        public string OptionsSupplierScopedName {
            get { return _optionsSupplierScopedName; }
            set {
                // Same guarded write as OptionsSupplierTypeName: read-only check, counter, quiet
                // path when events are disabled, and notifications only when the text actually
                // changes.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
                    ++_countSetOptionsSupplierScopedName;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // Only flag explicitly set if actually have value
                        if (_optionsSupplierScopedName != value) _isOptionsSupplierScopedNameExplicitlySet = true;
                        
                        _optionsSupplierScopedName = value;
                        return;
                    }

                    if (_optionsSupplierScopedName != value) {
                        string oldValue = _optionsSupplierScopedName;
                        _optionsSupplierScopedName = value;
                        _isOptionsSupplierScopedNameExplicitlySet = true;
                        VulcanOnPropertyChanged("OptionsSupplierScopedName", oldValue, _optionsSupplierScopedName);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("OptionsSupplierScopedName"));
                    }
                }
            }
        }
        #endregion

        #region OptionsPropertyPath
        [AstXNameBinding("OptionsPropertyPath", PropertyRole.Definition, SchemaType.Attribute)]
        public string OptionsPropertyPath {
            get { return _optionsPropertyPath; }
            set {
                // Same guarded write pattern; an equal string assigned again leaves the explicit
                // flag and listeners untouched.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
                    ++_countSetOptionsPropertyPath;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // Only flag explicitly set if actually have value
                        if (_optionsPropertyPath != value) _isOptionsPropertyPathExplicitlySet = true;
                        
                        _optionsPropertyPath = value;
                        return;
                    }

                    if (_optionsPropertyPath != value) {
                        string oldValue = _optionsPropertyPath;
                        _optionsPropertyPath = value;
                        _isOptionsPropertyPathExplicitlySet = true;
                        VulcanOnPropertyChanged("OptionsPropertyPath", oldValue, _optionsPropertyPath);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("OptionsPropertyPath"));
                    }
                }
            }
        }
        #endregion

        #region OptionsFilterPath
        [AstXNameBinding("OptionsFilterPath", PropertyRole.Definition, SchemaType.Attribute)]
        public string OptionsFilterPath {
            get { return _optionsFilterPath; }
            set {
                // Same guarded write pattern; ParseAttribute reaches this setter, so parsing a
                // read-only node does not change the path.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
                    ++_countSetOptionsFilterPath;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // Only flag explicitly set if actually have value
                        if (_optionsFilterPath != value) _isOptionsFilterPathExplicitlySet = true;
                        
                        _optionsFilterPath = value;
                        return;
                    }

                    if (_optionsFilterPath != value) {
                        string oldValue = _optionsFilterPath;
                        _optionsFilterPath = value;
                        _isOptionsFilterPathExplicitlySet = true;
                        VulcanOnPropertyChanged("OptionsFilterPath", oldValue, _optionsFilterPath);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("OptionsFilterPath"));
                    }
                }
            }
        }
        #endregion

        #region OptionsFilterValue
        [AstXNameBinding("OptionsFilterValue", PropertyRole.Definition, SchemaType.Attribute)]
        public string OptionsFilterValue {
            get { return _optionsFilterValue; }
            set {
                // Same guarded write pattern; a null assignment over a non-null value counts as a
                // change and fires the event.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
                    ++_countSetOptionsFilterValue;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // Only flag explicitly set if actually have value
                        if (_optionsFilterValue != value) _isOptionsFilterValueExplicitlySet = true;
                        
                        _optionsFilterValue = value;
                        return;
                    }

                    if (_optionsFilterValue != value) {
                        string oldValue = _optionsFilterValue;
                        _optionsFilterValue = value;
                        _isOptionsFilterValueExplicitlySet = true;
                        VulcanOnPropertyChanged("OptionsFilterValue", oldValue, _optionsFilterValue);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("OptionsFilterValue"));
                    }
                }
            }
        }
        #endregion

        #region OptionsFilterSetting
        /// <summary>
        /// Bound in the Reference role to the XML attribute OptionsFilterSettingName. The XML holds
        /// the target's scoped name, while this property holds the resolved BundleSettingBase
        /// object.
        /// </summary>
        [AstXNameBinding("OptionsFilterSettingName", PropertyRole.Reference, SchemaType.Attribute)]
        public BundleSettingBase OptionsFilterSetting {
            get { return _optionsFilterSetting; }
            set { 
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly)
                {
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        // On the quiet path the referrer bookkeeping still runs and only the
                        // events are skipped, so the target's referrer records stay consistent
                        // whichever path is taken.
                        bool updateReferrer = _optionsFilterSetting != value;
                        if (updateReferrer && _optionsFilterSetting != null) {   
                            _optionsFilterSetting.Unreference(this, "OptionsFilterSetting");
                        }
                        
                        _optionsFilterSetting = value;

                        if (updateReferrer && _optionsFilterSetting != null) {
                            _optionsFilterSetting.Reference(this, "OptionsFilterSetting");
                        }
                        return;
                    }

                    // Reference equality decides the change: assigning the same object again does
                    // nothing, while assigning a different object that happens to be structurally
                    // equal still swaps the referrer records.
                    if (_optionsFilterSetting != value) {
                        // The old target is unreferenced before the field changes, so a setting
                        // that is swapped out no longer lists this item under
                        // OptionsFilterSetting. Assigning null only unreferences.
                        if (_optionsFilterSetting != null) {
                            _optionsFilterSetting.Unreference(this, "OptionsFilterSetting");
                        }
                        
                        BundleSettingBase oldValue = _optionsFilterSetting;
                        _optionsFilterSetting = value;

                        // The new target is registered only after the field holds it, so it sees
                        // this item as a referrer under the property name OptionsFilterSetting.
                        if (_optionsFilterSetting != null) {
                            _optionsFilterSetting.Reference(this, "OptionsFilterSetting");
                        }
                        VulcanOnPropertyChanged("OptionsFilterSetting", oldValue, _optionsFilterSetting);
                        if (PropertyChangeNotificationTarget != null) PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("OptionsFilterSetting"));
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Property Accessors
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            // Lookup by property name, not by XML attribute name: "OptionsFilterSetting" returns
            // the object, while "OptionsFilterSettingName" is unknown here and goes to BundleItem.
            // Any other unmatched name is also answered by the base.
            switch (propertyName) {
                case "OptionsSupplierTypeName": {
                    return OptionsSupplierTypeName;
                }
                case "OptionsSupplierScopedName": {
                    return OptionsSupplierScopedName;
                }
                case "OptionsPropertyPath": {
                    return OptionsPropertyPath;
                }
                case "OptionsFilterPath": {
                    return OptionsFilterPath;
                }
                case "OptionsFilterValue": {
                    return OptionsFilterValue;
                }
                case "OptionsFilterSetting": {
                    return OptionsFilterSetting;
                }
                default: {
                    return base.GetPropertyValue(propertyName);
                }
            }
        }
        #endregion
        #region Class Methods

        #region Clipboard support methods

        #region CopyFrom
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            // The base part is copied first. The six properties follow only when the source is of
            // this type; any other IFrameworkItem copies just the base part, with no error.
            base.CopyFrom(frameworkItem, unboundReferences);

            BundleSelectSettingDataBoundOptions newItem = frameworkItem as BundleSelectSettingDataBoundOptions;
            if (newItem != null) {

                // Copying goes through the setters, so read-only guards, explicit flags and change
                // events apply exactly as for direct edits.
                OptionsSupplierTypeName = newItem.OptionsSupplierTypeName;
                OptionsSupplierScopedName = newItem.OptionsSupplierScopedName;
                OptionsPropertyPath = newItem.OptionsPropertyPath;
                OptionsFilterPath = newItem.OptionsFilterPath;
                OptionsFilterValue = newItem.OptionsFilterValue;
                // The reference is shared, not remapped: both items point at the same
                // BundleSettingBase, and this item is added as another referrer.
                OptionsFilterSetting = newItem.OptionsFilterSetting;
            }
        }
        #endregion
        #region MergeFrom
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) {

            // The pending bindings for the incoming item are read first. They decide below whether
            // a null incoming filter setting should clear the current one.
            HashSet<BindingItem> references = unboundReferences[frameworkItem];
            
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            BundleSelectSettingDataBoundOptions newItem = frameworkItem as BundleSelectSettingDataBoundOptions;
            if (newItem != null) {
                // The mapped element of this item is looked up once. If it is not an XElement, the
                // annotation steps are skipped but every value is still merged.
                XElement element = XmlMapping.GetXObject() as XElement;
                XName name = null;
            
                name = XName.Get("OptionsSupplierTypeName");
                if (element != null) {
                    XAttribute attrib = element.Attribute(name);
                    if (attrib != null) {
                        // Each existing attribute's IFrameworkItem annotations are replaced by
                        // this item, so the attribute points at the merge target. Example:
                        // OptionsPropertyPath annotated with the incoming item ends up annotated
                        // with this item only.
                        attrib.RemoveAnnotations<IFrameworkItem>();
                        attrib.AddAnnotation(this);
                    }
                }
                // String values are copied even when null, so a null in the incoming item clears
                // the value here and fires a change if one was set.
                OptionsSupplierTypeName = newItem.OptionsSupplierTypeName;

                name = XName.Get("OptionsSupplierScopedName");
                if (element != null) {
                    XAttribute attrib = element.Attribute(name);
                    if (attrib != null) {
                        attrib.RemoveAnnotations<IFrameworkItem>();
                        attrib.AddAnnotation(this);
                    }
                }
                OptionsSupplierScopedName = newItem.OptionsSupplierScopedName;

                name = XName.Get("OptionsPropertyPath");
                if (element != null) {
                    XAttribute attrib = element.Attribute(name);
                    if (attrib != null) {
                        attrib.RemoveAnnotations<IFrameworkItem>();
                        attrib.AddAnnotation(this);
                    }
                }
                OptionsPropertyPath = newItem.OptionsPropertyPath;

                name = XName.Get("OptionsFilterPath");
                if (element != null) {
                    XAttribute attrib = element.Attribute(name);
                    if (attrib != null) {
                        attrib.RemoveAnnotations<IFrameworkItem>();
                        attrib.AddAnnotation(this);
                    }
                }
                OptionsFilterPath = newItem.OptionsFilterPath;

                name = XName.Get("OptionsFilterValue");
                if (element != null) {
                    XAttribute attrib = element.Attribute(name);
                    if (attrib != null) {
                        attrib.RemoveAnnotations<IFrameworkItem>();
                        attrib.AddAnnotation(this);
                    }
                }
                OptionsFilterValue = newItem.OptionsFilterValue;

                // A null incoming reference clears the current target only when no pending binding
                // names OptionsFilterSetting; otherwise the current target is kept. A non-null
                // incoming target is always assigned.
                if (newItem.OptionsFilterSetting == null) {
                    //A binding is used to distinguish between "unset" and "set to null" states
                    if (!references.Any(item => item.PropertyName == "OptionsFilterSetting")) {
                        OptionsFilterSetting = null; //Not XObject bound
                    }
                } else {
                    OptionsFilterSetting = newItem.OptionsFilterSetting; 
                }
            }
        }
        #endregion
        #region EmitXmlForActionProperty

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action) {
            // Nothing is emitted until the XML mapping reports completion. After the base handles
            // its own properties, the action's property name selects at most one of the six
            // emitters.
            if (XmlMapping.IsMappingComplete) {
                base.EmitXmlForAction(action);
        
                if (action.PropertyName == "OptionsSupplierTypeName") OptionsSupplierTypeName_EmitSingletonXml();
                if (action.PropertyName == "OptionsSupplierScopedName") OptionsSupplierScopedName_EmitSingletonXml();
                if (action.PropertyName == "OptionsPropertyPath") OptionsPropertyPath_EmitSingletonXml();
                if (action.PropertyName == "OptionsFilterPath") OptionsFilterPath_EmitSingletonXml();
                if (action.PropertyName == "OptionsFilterValue") OptionsFilterValue_EmitSingletonXml();
                if (action.PropertyName == "OptionsFilterSetting") OptionsFilterSetting_EmitSingletonXml();
            }        
        }
        #endregion
        #region EmitXmlForProperty
        /// <summary>
        /// Same dispatch as EmitXmlForAction, keyed by a plain property name. The index is only
        /// passed on to the base, since every property here is a singleton.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) {
            if (XmlMapping.IsMappingComplete) {
                base.EmitXmlForProperty(propertyName, index);
        
                if (propertyName == "OptionsSupplierTypeName") OptionsSupplierTypeName_EmitSingletonXml();
                if (propertyName == "OptionsSupplierScopedName") OptionsSupplierScopedName_EmitSingletonXml();
                if (propertyName == "OptionsPropertyPath") OptionsPropertyPath_EmitSingletonXml();
                if (propertyName == "OptionsFilterPath") OptionsFilterPath_EmitSingletonXml();
                if (propertyName == "OptionsFilterValue") OptionsFilterValue_EmitSingletonXml();
                if (propertyName == "OptionsFilterSetting") OptionsFilterSetting_EmitSingletonXml();
            }        
        }
        #endregion
        
        #region EmitSingletonXml methods

        /// <summary>
        /// Keeps one attribute on the mapped element in step with the property. Null removes the
        /// attribute; a non-null value is written only if the explicit flag is set. Example: after
        /// the setter changes the value to "X", the element gets OptionsSupplierTypeName="X"; after
        /// a later null, the attribute is removed.
        /// </summary>
        private void OptionsSupplierTypeName_EmitSingletonXml() {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null) {
                if (OptionsSupplierTypeName == null) {
                    XAttribute attribute = element.Attribute(XName.Get("OptionsSupplierTypeName"));
                    if (attribute != null) attribute.Remove();
                } else {  
                    XName name = XName.Get("OptionsSupplierTypeName");
                    if (_isOptionsSupplierTypeNameExplicitlySet) element.SetAttributeValue(name, (OptionsSupplierTypeName == null) ? String.Empty : OptionsSupplierTypeName.ToString());
                }
            }
        }
        /// <summary>
        /// Same attribute sync for OptionsSupplierScopedName; a value that a setter never changed
        /// leaves an existing attribute untouched.
        /// </summary>
        private void OptionsSupplierScopedName_EmitSingletonXml() {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null) {
                if (OptionsSupplierScopedName == null) {
                    XAttribute attribute = element.Attribute(XName.Get("OptionsSupplierScopedName"));
                    if (attribute != null) attribute.Remove();
                } else {  
                    XName name = XName.Get("OptionsSupplierScopedName");
                    if (_isOptionsSupplierScopedNameExplicitlySet) element.SetAttributeValue(name, (OptionsSupplierScopedName == null) ? String.Empty : OptionsSupplierScopedName.ToString());
                }
            }
        }
        /// <summary>
        /// Same attribute sync for OptionsPropertyPath, keyed by the attribute name of the same
        /// text.
        /// </summary>
        private void OptionsPropertyPath_EmitSingletonXml() {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null) {
                if (OptionsPropertyPath == null) {
                    XAttribute attribute = element.Attribute(XName.Get("OptionsPropertyPath"));
                    if (attribute != null) attribute.Remove();
                } else {  
                    XName name = XName.Get("OptionsPropertyPath");
                    if (_isOptionsPropertyPathExplicitlySet) element.SetAttributeValue(name, (OptionsPropertyPath == null) ? String.Empty : OptionsPropertyPath.ToString());
                }
            }
        }
        /// <summary>
        /// Same attribute sync for OptionsFilterPath, using its own explicit flag.
        /// </summary>
        private void OptionsFilterPath_EmitSingletonXml() {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null) {
                if (OptionsFilterPath == null) {
                    XAttribute attribute = element.Attribute(XName.Get("OptionsFilterPath"));
                    if (attribute != null) attribute.Remove();
                } else {  
                    XName name = XName.Get("OptionsFilterPath");
                    if (_isOptionsFilterPathExplicitlySet) element.SetAttributeValue(name, (OptionsFilterPath == null) ? String.Empty : OptionsFilterPath.ToString());
                }
            }
        }
        /// <summary>
        /// Same attribute sync for OptionsFilterValue, using its own explicit flag.
        /// </summary>
        private void OptionsFilterValue_EmitSingletonXml() {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null) {
                if (OptionsFilterValue == null) {
                    XAttribute attribute = element.Attribute(XName.Get("OptionsFilterValue"));
                    if (attribute != null) attribute.Remove();
                } else {  
                    XName name = XName.Get("OptionsFilterValue");
                    if (_isOptionsFilterValueExplicitlySet) element.SetAttributeValue(name, (OptionsFilterValue == null) ? String.Empty : OptionsFilterValue.ToString());
                }
            }
        }
        /// <summary>
        /// The reference emitter writes the target's ScopedName under OptionsFilterSettingName and
        /// has no explicit-flag check, so any non-null target is written.
        /// </summary>
        private void OptionsFilterSetting_EmitSingletonXml() {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null) {
                if (OptionsFilterSetting == null) {
                    XAttribute attribute = element.Attribute(XName.Get("OptionsFilterSettingName"));
                    if (attribute != null) attribute.Remove();
                } else {
                    XName name = XName.Get("OptionsFilterSettingName");
                    element.SetAttributeValue(name, (OptionsFilterSetting == null) ? String.Empty : OptionsFilterSetting.ScopedName);
                }
            }
        }
        #endregion

        #endregion

        #region Initialize Deep Tree

        /// <summary>
        /// Empty: this type has no nested nodes to build at construction.
        /// </summary>
        private void InitializeAstNode() {
        }
        #endregion
        #region GetBimlNodeName
        /// <summary>
        /// Returns the XName for this item, or null if the item does not have an XML representation. If the definition has more
        /// than one eligible XML element name, the preferred element name is returned.
        /// </summary>
        /// <returns>The XML schema local name for this element, or default (String.Empty) if the element does not have a unique element name</returns>
        public override string GetSchemaLocalName() {
            // Under a parent property named DataBoundOptions the element is called
            // DataBoundOptions; otherwise the base picks the name. GetBimlFragment uses this value
            // for both the opening and the closing tag.
            if (XmlMapping.PropertyName == "DataBoundOptions") {
                return "DataBoundOptions";
            }
            
            return base.GetSchemaLocalName();
        }
        #endregion

        #region Initialize Dependent Deep Trees
        #endregion

        #region GetTransientReferenceableElements
        /// <summary>
        /// Returns the binding scope boundaries for this node.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
            // Returns only this node's own scope boundary and does not include any from the base.
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }
        #endregion
        #region Duplicate Methods
        
        /// <summary>
        /// The overloads fill in the current ParentItem and a fresh mapping as needed, and each
        /// ends in the four-argument Duplicate.
        /// </summary>
        public override IFrameworkItem Duplicate() {
            return Duplicate(this.ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            return Duplicate(this.ParentItem, duplicateMapping);
        }
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The next lines index duplicateMapping[this], so this call must leave an entry for
            // this item; if it does not, the indexer throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
             
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            base.DuplicateInto(targetItem, duplicateMapping);
            // IsAssignableFrom accepts this type and its subclasses as targets. A null target or
            // any other type throws ArgumentException, and that check runs after the base copy has
            // been called.
            if (targetItem == null || !(typeof(BundleSelectSettingDataBoundOptions).IsAssignableFrom(targetItem.GetType()))) {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            BundleSelectSettingDataBoundOptions typedTargetItem = (BundleSelectSettingDataBoundOptions)targetItem;
            
            // String properties go through the target's setters, so a read-only target keeps its
            // values and its explicit flags change only where the text differs.
            typedTargetItem.OptionsSupplierTypeName = this.OptionsSupplierTypeName;
            typedTargetItem.OptionsSupplierScopedName = this.OptionsSupplierScopedName;
            typedTargetItem.OptionsPropertyPath = this.OptionsPropertyPath;
            typedTargetItem.OptionsFilterPath = this.OptionsFilterPath;
            typedTargetItem.OptionsFilterValue = this.OptionsFilterValue;
            
            // Remaps the reference. Null stays null, a target duplicated in the same operation is
            // replaced by its copy, and a target outside the copied set stays shared. Example:
            // duplicating a parent holding both this item and setting S gives the copy S's
            // duplicate; duplicating this item alone keeps S.
            if (this.OptionsFilterSetting == null) {
                typedTargetItem.OptionsFilterSetting = null; //Not XObject bound 
            } else if (duplicateMapping.ContainsKey(this.OptionsFilterSetting)) {
                typedTargetItem.OptionsFilterSetting = (BundleSettingBase)duplicateMapping[this.OptionsFilterSetting]; //Was duplicated 
            } else { 
                typedTargetItem.OptionsFilterSetting = this.OptionsFilterSetting; //Not contained in collection being copied 
            } 
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // The husk is a bare instance under the given parent that carries only the mapping's
            // property and element names, so GetSchemaLocalName on it picks the same element name
            // as the source.
            return new BundleSelectSettingDataBoundOptions(parentItem) { XmlMapping = {PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName }};
        }
        #endregion
        #region Miscellaneous Methods
        #region GetJson
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections) {
            // The base writes its members first and updates includeLeadingComma by reference,
            // which tells this method whether its first pair needs a leading comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);

            // A string pair is written when the value is non-null, or as a literal null when
            // includeNullValues is true; values pass through JsonEscape and are quoted. Example:
            // with includeLeadingComma and camelCaseNames true, OptionsFilterPath "Id" appends
            // ,"optionsFilterPath": "Id".
            if (OptionsSupplierTypeName != null || includeNullValues) {
                builder.AppendFormat("{0}\"{1}\": {2}",includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsSupplierTypeName" : "OptionsSupplierTypeName", OptionsSupplierTypeName == null ? "null" : "\"" + (OptionsSupplierTypeName).ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            if (OptionsSupplierScopedName != null || includeNullValues) {
                builder.AppendFormat("{0}\"{1}\": {2}",includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsSupplierScopedName" : "OptionsSupplierScopedName", OptionsSupplierScopedName == null ? "null" : "\"" + (OptionsSupplierScopedName).ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            if (OptionsPropertyPath != null || includeNullValues) {
                builder.AppendFormat("{0}\"{1}\": {2}",includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsPropertyPath" : "OptionsPropertyPath", OptionsPropertyPath == null ? "null" : "\"" + (OptionsPropertyPath).ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            if (OptionsFilterPath != null || includeNullValues) {
                builder.AppendFormat("{0}\"{1}\": {2}",includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsFilterPath" : "OptionsFilterPath", OptionsFilterPath == null ? "null" : "\"" + (OptionsFilterPath).ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            if (OptionsFilterValue != null || includeNullValues) {
                builder.AppendFormat("{0}\"{1}\": {2}",includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsFilterValue" : "OptionsFilterValue", OptionsFilterValue == null ? "null" : "\"" + (OptionsFilterValue).ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            // A null reference is written only when null values are requested, and then the comma
            // flag is set like any other pair.
            if (OptionsFilterSetting == null) {
                if (includeNullValues) {
                    builder.AppendFormat("{0}\"{1}\": null", includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsFilterSetting" : "OptionsFilterSetting");
                    includeLeadingComma = true;
                }
            } else {
                // JSON identifies the target by its Guid, while the XML and Biml output use its
                // ScopedName, so the two formats identify the same setting differently.
                builder.AppendFormat("{0}\"{1}\": \"{2}\"",includeLeadingComma ? "," : String.Empty, camelCaseNames ? "optionsFilterSetting" : "OptionsFilterSetting", OptionsFilterSetting.Guid);
                includeLeadingComma = true;
            }
        }
        #endregion
        #region GetReflectionInfoFromXmlParsePath
        /// <summary>
        /// Returns a ICustomAttributeProvider that contains metadata about the specified path in relation to this element.
        /// </summary>
        /// <param name="input">Path to be matched. Use "/" as an element separater.</param>
        /// <returns>ICustomAttributeProvider containing metadata about the specified path in relation to this element</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Only paths without a slash are matched here. The XML attribute name
            // OptionsFilterSettingName maps to the OptionsFilterSetting property. Nested paths and
            // unknown names fall through to BundleItem.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0) {
                if (input == "OptionsSupplierTypeName") {
                    return typeof(BundleSelectSettingDataBoundOptions).GetProperty("OptionsSupplierTypeName");
                }
                if (input == "OptionsSupplierScopedName") {
                    return typeof(BundleSelectSettingDataBoundOptions).GetProperty("OptionsSupplierScopedName");
                }
                if (input == "OptionsPropertyPath") {
                    return typeof(BundleSelectSettingDataBoundOptions).GetProperty("OptionsPropertyPath");
                }
                if (input == "OptionsFilterPath") {
                    return typeof(BundleSelectSettingDataBoundOptions).GetProperty("OptionsFilterPath");
                }
                if (input == "OptionsFilterValue") {
                    return typeof(BundleSelectSettingDataBoundOptions).GetProperty("OptionsFilterValue");
                }
                if (input == "OptionsFilterSettingName") {
                    return typeof(BundleSelectSettingDataBoundOptions).GetProperty("OptionsFilterSetting");
                }
            }

            return BundleItem.GetReflectionInfoFromXmlParsePath(input);
        }
        #endregion
        #region GetPotentialParentProperties
        /// <summary>
        /// Returns a set of PropertyInfo objects that identifies all elements that could be parents of this node.
        /// </summary>
        /// <returns>Set of PropertyInfo objects that identifies all elements that could be parents of this node.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties() {
            // Always returns an empty list, so this type reports no parent properties.
            List<PropertyInfo> result = new List<PropertyInfo>();
            return result;
        }
        #endregion
        #region StructureEquals method
        public override bool StructureEquals(object value) {
            // Null or any object of another type compares unequal. Matching objects go on to the
            // typed overload, which checks the base part first.
            BundleSelectSettingDataBoundOptions Convert = value as BundleSelectSettingDataBoundOptions;
            if (Convert == null) return false;
            return StructureEquals(Convert);
        }

        private bool StructureEquals(BundleSelectSettingDataBoundOptions value) {
            if (!base.StructureEquals(value)) return false;
            if(OptionsSupplierTypeName != value.OptionsSupplierTypeName) return false;
            if(OptionsSupplierScopedName != value.OptionsSupplierScopedName) return false;
            if(OptionsPropertyPath != value.OptionsPropertyPath) return false;
            if(OptionsFilterPath != value.OptionsFilterPath) return false;
            if(OptionsFilterValue != value.OptionsFilterValue) return false;
            // Strings compare by value. The reference compares by identity after the null checks:
            // both null is equal, one null is unequal, and two non-null targets must be the same
            // object.
            if((OptionsFilterSetting != null && value.OptionsFilterSetting == null) || (OptionsFilterSetting == null && value.OptionsFilterSetting != null)) return false;
            if(OptionsFilterSetting != null && value.OptionsFilterSetting != null && OptionsFilterSetting != value.OptionsFilterSetting) return false;
            return true;
        }
        #endregion

        #region FriendlyTypeName

        /// <summary>
        /// Hides the BundleItem static of the same name. The instance FriendlyTypeName returns it,
        /// and ParseAttribute passes it into each BindingItem it creates.
        /// </summary>
        public new static string FriendlyTypeNameStatic {
            get {
                return "BundleSelectSettingDataBoundOptions";
            }
        }

        /// <summary>
        /// Returns the friendly name of the type. This is used by the grammar when resolving XML member names to this item type.
        /// </summary> 
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get { 
                return FriendlyTypeNameStatic; 
            }
        }
        #endregion
        #region GetAllItemsReferencedByDefinedSuccessors
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> result = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            // The base's tuples come first. This item adds a single (this, "OptionsFilterSetting",
            // target) tuple, and only when a target is set.
            result.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            if (OptionsFilterSetting != null) result.Add(new Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>(this, "OptionsFilterSetting", OptionsFilterSetting));

            return result;
        }
        #endregion
        #region ParseAttribute
        protected override void ParseAttribute(XAttribute attribute, ParserContext context) {
            // Matches the full XName text, so a namespaced attribute falls to the base. String
            // attributes are assigned through their setters and annotated with this item and the
            // property name; the reference attribute is not assigned here.
            switch (attribute.Name.ToString()) {
                case "OptionsFilterPath": {
                    OptionsFilterPath = (string)attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("OptionsFilterPath");
                    break;
                }
                case "OptionsFilterSettingName": {
                    // The reference is deferred rather than resolved: a BindingItem for property
                    // OptionsFilterSetting, holding the attribute, this item and the Biml file, is
                    // queued in context.UnboundReferences. BindReference handles that same
                    // property name.
                    BindingItem bindingItem = new BindingItem("OptionsFilterSetting", FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0);
                    
                    context.UnboundReferences.Add(bindingItem);
                    break;
                }
                case "OptionsFilterValue": {
                    OptionsFilterValue = (string)attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("OptionsFilterValue");
                    break;
                }
                case "OptionsPropertyPath": {
                    OptionsPropertyPath = (string)attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("OptionsPropertyPath");
                    break;
                }
                case "OptionsSupplierScopedName": {
                    OptionsSupplierScopedName = (string)attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("OptionsSupplierScopedName");
                    break;
                }
                case "OptionsSupplierTypeName": {
                    OptionsSupplierTypeName = (string)attribute.Value;
                    attribute.AddAnnotation(this);
                    attribute.AddAnnotation("OptionsSupplierTypeName");
                    break;
                }
                default: {
                    base.ParseAttribute(attribute, context);
                    break;
                }
            }
        }
        #endregion
        #region BindReference
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding) {
            switch (propertyName) {
                case "OptionsFilterSetting": {
                    // Searches by scoped name from this item for a BundleSettingBase. A hit sets
                    // the property and returns true. A miss breaks out and asks the base with the
                    // same arguments, whose answer becomes the result.
                    BundleSettingBase item = symbolTable.ScopedSearch(value, this, typeof(BundleSettingBase), false) as BundleSettingBase;
                    if (item != null) {
                        OptionsFilterSetting = item;
                        return true;
                    }
                    break;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }
        #endregion
        #region ForceNull
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex) {
            switch (propertyName) {
                case "OptionsFilterSetting": {
                    // Clearing goes through the setter, so the old target is unreferenced. The
                    // base call then runs for every property name, this one included.
                    OptionsFilterSetting = null;
                    break;
                }
            }

            base.ForceNull(propertyName, collectionIndex);
        }
        #endregion
        #region Default Values
        #region OptionsSupplierTypeName DefaultValue
        /// <summary>
        /// All five string defaults are null, matching a new instance. OptionsFilterSetting has no
        /// default of its own here, so GetDefaultValue sends it to BundleItem.
        /// </summary>
        public static string OptionsSupplierTypeNameDefaultValue {
            get { return null; }
        }

        #endregion
        #region OptionsSupplierScopedName DefaultValue
        public static string OptionsSupplierScopedNameDefaultValue {
            get { return null; }
        }

        #endregion
        #region OptionsPropertyPath DefaultValue
        public static string OptionsPropertyPathDefaultValue {
            get { return null; }
        }

        #endregion
        #region OptionsFilterPath DefaultValue
        public static string OptionsFilterPathDefaultValue {
            get { return null; }
        }

        #endregion
        #region OptionsFilterValue DefaultValue
        public static string OptionsFilterValueDefaultValue {
            get { return null; }
        }

        #endregion
        #region GetDefaultValue
        /// <summary>
        /// Lookup by property name for the five strings; any other name, including
        /// OptionsFilterSetting, is answered by BundleItem.GetDefaultValue.
        /// </summary>
        public static object GetDefaultValue(string propertyName) {
            switch (propertyName) {
                case "OptionsSupplierTypeName": {
                    return OptionsSupplierTypeNameDefaultValue;
                }
                case "OptionsSupplierScopedName": {
                    return OptionsSupplierScopedNameDefaultValue;
                }
                case "OptionsPropertyPath": {
                    return OptionsPropertyPathDefaultValue;
                }
                case "OptionsFilterPath": {
                    return OptionsFilterPathDefaultValue;
                }
                case "OptionsFilterValue": {
                    return OptionsFilterValueDefaultValue;
                }
                default: {
                    return BundleItem.GetDefaultValue(propertyName);
                }
            }
        }

        public new static T GetDefaultValue<T>(string propertyName) {
            // Plain cast of the object default. For the string properties, T as string returns
            // null; a non-nullable value type T with a null default throws on the cast.
            return (T)GetDefaultValue(propertyName);
        }
        #endregion

        #endregion
        #region GetBimlFragment
        /// <summary>
        /// Appends the Biml fragment for this node to the builder.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace) {
            // Writes the opening tag and its attributes, then the default namespace if requested.
            // The tag either self-closes or wraps children indented one level deeper. Example:
            // with no child nodes, the whole element is one line ending in " />".
            string xmlName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", xmlName);
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace) builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");

            if (!HasAnyBimlChildNodes()) {
                builder.AppendLine(" />");
            } else {
                builder.AppendLine(">");
                GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", xmlName);
            }
        }
    
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            base.GetBimlAttributeFragment(builder);
            // Null properties are omitted and values are escaped as XML attributes. The reference
            // is written as OptionsFilterSettingName with the target's ScopedName, the same
            // attribute ParseAttribute reads back.
            if (OptionsSupplierTypeName != null) builder.Append(" OptionsSupplierTypeName=\"{0}\"", (OptionsSupplierTypeName == null) ? String.Empty : UnencodedXml.EscapeXmlAttribute(OptionsSupplierTypeName.ToString()));
            if (OptionsSupplierScopedName != null) builder.Append(" OptionsSupplierScopedName=\"{0}\"", (OptionsSupplierScopedName == null) ? String.Empty : UnencodedXml.EscapeXmlAttribute(OptionsSupplierScopedName.ToString()));
            if (OptionsPropertyPath != null) builder.Append(" OptionsPropertyPath=\"{0}\"", (OptionsPropertyPath == null) ? String.Empty : UnencodedXml.EscapeXmlAttribute(OptionsPropertyPath.ToString()));
            if (OptionsFilterPath != null) builder.Append(" OptionsFilterPath=\"{0}\"", (OptionsFilterPath == null) ? String.Empty : UnencodedXml.EscapeXmlAttribute(OptionsFilterPath.ToString()));
            if (OptionsFilterValue != null) builder.Append(" OptionsFilterValue=\"{0}\"", (OptionsFilterValue == null) ? String.Empty : UnencodedXml.EscapeXmlAttribute(OptionsFilterValue.ToString()));
            if (OptionsFilterSetting != null) builder.Append(" OptionsFilterSettingName=\"{0}\"", (OptionsFilterSetting == null) ? String.Empty : UnencodedXml.EscapeXmlAttribute(OptionsFilterSetting.ScopedName));
        }
    
        #endregion
        #endregion

        #endregion




    }
}
