namespace Ixvatro.Flow.FlowFramework.Bundles
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using System.Xml.Linq;

    /// <summary>
    /// Handles multi-select settings (comma delimited values).
    /// </summary>
    /// <generated/>
    public class BundleSelectSetting : BundleSettingBase 
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <generated/>
        public BundleSelectSetting(IFrameworkItem parentItem) : base(parentItem) 
        {
            this.InitializeAstNode();
        }

        #region ISetting Methods

        /// <summary>
        /// The selected value, as last given to SetValue.
        /// </summary>
        private string _value;

        /// <summary>
        /// Sets the value of this setting. Null stays null; any other object is stored as its
        /// ToString text.
        /// </summary>
        public override void SetValue(object value)
        {
            base.SetValue(value);
            this._value = value == null ? null : value.ToString();
        }

        /// <summary>
        /// Gets the value of this setting. An unset or null value reads as an empty string.
        /// </summary>
        public override object GetValue()
        {
            return this._value ?? string.Empty;
        }

        public override string GetJsonValue()
        {
            // A quoted, escaped JSON string; an unset value gives "".
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(this.GetValue());
        }

        #endregion

        #region Properties

        private BundleSelectSettingDataBoundOptions _dataBoundOptions;
        /// <summary>
        /// Specifies the definitions that are used to construct the ui elements for a data bound selection. In these elements, use the names of data items instead of arrays.
        /// </summary>
        /// <generated/>
        [AstXNameBinding("DataBoundOptions", PropertyRole.Definition, SchemaType.Child, false)]
        public BundleSelectSettingDataBoundOptions DataBoundOptions
        {
            get
            {
                return this._dataBoundOptions;
            }

            set
            {
                // When the node is read-only and the override flag is off, the assignment is
                // dropped silently.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || this.IsAstNodeReadOnly == false)
                {
                    // Determines if all event raising and change tracking should be skipped for performance reasons
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                    {
                        // This fast path skips the property-name stamp on the child's XmlMapping
                        // as well as every change notification.
                        this._dataBoundOptions = value;
                        return;
                    }

                    // Reference comparison: assigning the same instance again does nothing and
                    // raises no events.
                    if (this._dataBoundOptions != value)
                    {
                        BundleSelectSettingDataBoundOptions oldValue = this._dataBoundOptions;

                        this._dataBoundOptions = value;

                        if (this._dataBoundOptions != null)
                        {
                            // Stamps the owning property name on the child's mapping so that XML
                            // emission and lookups can tell which property the child fills.
                            this._dataBoundOptions.XmlMapping.PropertyName = "DataBoundOptions";
                        }

                        this.VulcanOnPropertyChanged(
                            "DataBoundOptions",
                            oldValue,
                            this._dataBoundOptions);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget
                                .NotifySingletonPropertyChanged(
                                    this,
                                    new System.ComponentModel.PropertyChangedEventArgs(
                                        "DataBoundOptions"));
                        }
                    }
                }
            }
        }

        private bool _multipleSelection;
        /// <summary>
        /// Becomes true the first time a setter changes the value, and is never reset here.
        /// MultipleSelection_EmitSingletonXml reads it to decide whether the attribute belongs in
        /// the markup at all.
        /// </summary>
        private bool _isMultipleSelectionExplicitlySet;
        /// <summary>
        /// Incremented on every set that passes the read-only check, even when the new value equals
        /// the old one.
        /// </summary>
        private int _countSetMultipleSelection;

        /// <summary>
        /// Permits multiple options to be selected for the setting (via checkboxes) instead of just one (via a combobox).
        /// </summary>
        /// <generated/>
        [AstXNameBinding("MultipleSelection", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool MultipleSelection
        {
            get
            {
                return this._multipleSelection;
            }

            set
            {
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || this.IsAstNodeReadOnly == false)
                {
                    this._countSetMultipleSelection++;

                    // Determines if all event raising and change tracking should be skipped for performance reasons
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure == true)
                    {
                        // In the fast path the explicit flag still follows the same rule: it is
                        // raised only on a real change, while the assignment itself always
                        // happens.
                        if (this._multipleSelection != value)
                        {
                            this._isMultipleSelectionExplicitlySet = true;
                        }

                        this._multipleSelection = value;
                        return;
                    }

                    if (this._multipleSelection != value)
                    {
                        bool oldValue = this._multipleSelection;

                        this._multipleSelection = value;
                        this._isMultipleSelectionExplicitlySet = true;
                        this.VulcanOnPropertyChanged(
                            "MultipleSelection",
                            oldValue,
                            this._multipleSelection);
                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget
                                .NotifySingletonPropertyChanged(
                                    this,
                                    new System.ComponentModel.PropertyChangedEventArgs(
                                        "MultipleSelection"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value of the property specified by the property name.
        /// </summary>
        /// <remarks>
        /// This is used for dynamic property access.
        /// </remarks>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "DataBoundOptions")
            {
                return this.DataBoundOptions;
            }
            if (propertyName == "MultipleSelection")
            {
                return this.MultipleSelection;
            }
            // Names not handled here are passed on to the base class.
            return base.GetPropertyValue(propertyName);
        }
        #endregion // Properties

        /// <summary>
        /// Copies the specified frameworkitem into this.
        /// </summary>
        /// <remarks>
        /// This is used to do things like implement the copy command.
        /// </remarks>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) 
        {
            base.CopyFrom(frameworkItem, unboundReferences);

            var item = frameworkItem as BundleSelectSetting;
            if (item != null)
            {
                this.DataBoundOptions = item.DataBoundOptions;
                if (item.DataBoundOptions != null)
                {
                    // The instance is shared, not copied. After this line the source still holds
                    // the same object, but that object's ParentItem points here.
                    item.DataBoundOptions.ParentItem = this;
                }
                this.MultipleSelection = item.MultipleSelection;
            }
        }

        /// <summary>
        /// Merges the specified AST node into this.
        /// </summary>
        /// <remarks>
        /// Does not copy simple fields that are explicitly disabled from merging.
        /// </remarks>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) 
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            var item = frameworkItem as BundleSelectSetting;
            if (item != null)
            {
                {
                    // There are three cases. A null source clears the child. A source child of a
                    // different runtime type gets a fresh instance of that type, which is then
                    // merged into. A source child of the same type is merged into the existing
                    // instance, which keeps its identity.
                    if (item.DataBoundOptions == null)
                    {
                        this.DataBoundOptions = null;
                    }
                    else if (this.DataBoundOptions == null || this.DataBoundOptions.GetType() != item.DataBoundOptions.GetType())
                    {
                        this.DataBoundOptions =
                            (BundleSelectSettingDataBoundOptions)BundleItem.InstantiateForMerge(
                                    item.DataBoundOptions.GetType(),
                                    this,
                                    this.BimlFile,
                                    this.ForceDisableIncrementalChangeTracking);
                        this.DataBoundOptions.MergeFrom(
                            item.DataBoundOptions,
                            unboundReferences,
                            mergeBoundXObjects);
                    }
                    else
                    {
                        this.DataBoundOptions.MergeFrom(
                            item.DataBoundOptions,
                            unboundReferences,
                            mergeBoundXObjects);
                    }
                }

                {
                    // Re-points the existing MultipleSelection attribute at this item. Other
                    // IFrameworkItem annotations are removed first, so the attribute maps to
                    // exactly one owner, matching what ParseAttribute attaches. This happens
                    // before the value is assigned.
                    var parentXObject = this.XmlMapping.GetXObject() as XElement;
                    var propertyName = XName.Get("MultipleSelection");

                    if (parentXObject != null)
                    {
                        var propertyXObject = parentXObject.Attribute(propertyName);
                        if (propertyXObject != null)
                        {
                            propertyXObject.RemoveAnnotations<IFrameworkItem>();
                            propertyXObject.AddAnnotation(this);
                        }
                    }
                }

                // This goes through the setter, so the explicit flag is raised only if the merged
                // value differs from the current one.
                this.MultipleSelection = item.MultipleSelection;
            }
        }

        /// <summary>
        /// Emits XML for the specified action.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action) 
        {
            // Nothing is emitted until the XML mapping is complete; edits made before that are
            // left out of the markup here.
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);

                if (action.PropertyName == "DataBoundOptions")
                {
                    this.DataBoundOptions_EmitSingletonXml();
                }
                if (action.PropertyName == "MultipleSelection")
                {
                    this.MultipleSelection_EmitSingletonXml();
                }
            }
        }

        /// <summary>
        /// Initiates emitting XML for the specified property.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) 
        {
            if (this.XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);

                if (propertyName == "DataBoundOptions")
                {
                    this.DataBoundOptions_EmitSingletonXml();
                }
                if (propertyName == "MultipleSelection")
                {
                    this.MultipleSelection_EmitSingletonXml();
                }
            }
        }

        private void DataBoundOptions_EmitSingletonXml()
        {
            var parentXObject = this.XmlMapping.GetXObject() as XElement;

            if (parentXObject != null)
            {
                if (this.DataBoundOptions == null)
                {
                    var propertyXObject = parentXObject.Element(XName.Get("DataBoundOptions", "http://schemas.ixvatro.com/Settings.xsd"));
                    if (propertyXObject != null)
                    {
                        // Walks backwards over consecutive text nodes, which are the indentation
                        // before the element, and removes them. Otherwise removing the element
                        // would leave a blank, indented line behind.
                        var previousText = propertyXObject.PreviousNode as XText;
                        while (previousText != null)
                        {
                            var nextPreviousText = previousText.PreviousNode as XText;
                            previousText.Remove();
                            previousText = nextPreviousText;
                        }

                        propertyXObject.Remove();

                        // If only whitespace remains after the removal, clearing all nodes lets
                        // the parent collapse back to an empty element.
                        if (!parentXObject.HasElements && string.IsNullOrWhiteSpace(parentXObject.Value))
                        {
                            parentXObject.RemoveNodes();
                        }
                    }
                }
                else
                {
                    var propertyXName = XName.Get("DataBoundOptions", "http://schemas.ixvatro.com/Settings.xsd");
                    // The child is re-parented before its XObject is fetched, so the mapping
                    // resolves against this item.
                    this.DataBoundOptions.ParentItem = this;
                    var propertyXObject = this.DataBoundOptions.XmlMapping.GetXObject();
                    if (propertyXObject != null)
                    {
                        // The renamed object is taken from the return value and used from here on,
                        // rather than the object that was passed in.
                        propertyXObject = XmlEmitter.ChangeXObjectName(propertyXObject, propertyXName);
                    }
                    else
                    {
                        propertyXObject = new XElement(propertyXName);
                    }
                    var existingSingletonXObject = parentXObject.Element(XName.Get("DataBoundOptions", "http://schemas.ixvatro.com/Settings.xsd"));
                    if (existingSingletonXObject != null)
                    {
                        // Replacing in place keeps the element at its existing position among its
                        // siblings.
                        existingSingletonXObject.ReplaceWith(propertyXObject);
                    }
                    else
                    {
                        var tabbed = XmlEmitter.UsesTabSpacing(parentXObject);

                        // Append indentation so xml looks formatted
                        var indentation1 = parentXObject.Nodes().Count() > 0 ? new XText("\t") : XmlEmitter.GetLeftPadding(parentXObject, 1, true, tabbed);
                        var indentation2 = XmlEmitter.GetLeftPadding(parentXObject, 0, true, tabbed);
                        // Padding is added only when both pieces could be computed; otherwise the
                        // element is appended bare.
                        if (indentation1 != null && indentation2 != null)
                        {
                            parentXObject.Add(indentation1, propertyXObject, indentation2);
                        }
                        else
                        {
                            parentXObject.Add(propertyXObject);
                        }

                        // The mapping names are refreshed only on this append path, not when an
                        // existing element was replaced.
                        this.DataBoundOptions.XmlMapping.PropertyName = "DataBoundOptions";
                        this.DataBoundOptions.XmlMapping.XmlElementName = propertyXName.LocalName;
                    }
                }
            }
        }
        private void MultipleSelection_EmitSingletonXml()
        {
            var parentXObject = this.XmlMapping.GetXObject() as XElement;

            if (parentXObject != null)
            {
                var propertyName = XName.Get("MultipleSelection");
                // The attribute is written only after a setter has actually changed the value, so
                // a value that was never set leaves the markup untouched. Once it has been
                // changed, even back to false, "false" is written. Lowercase "true"/"false" is
                // used because that is the XML boolean form.
                if (this._isMultipleSelectionExplicitlySet)
                {
                    parentXObject.SetAttributeValue(propertyName, this.MultipleSelection.ToString().ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Initializes the node with defaults.
        /// </summary>
        /// <generated/>
        private void InitializeAstNode() 
        {
        }

        /// <summary>
        /// Get list of child nodes for this framework item
        /// </summary>
        /// <remarks>
        /// This is used to obtain nodes to traverse by both logical and runtime tree traversal
        /// </remarks>
        /// <generated/>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            var definedSubordinates = new VulcanCollection<IFrameworkItem>();

            definedSubordinates.AddRange(base.DefinedAstNodes());
            // Reads the field directly, so no getter logic runs during tree traversal.
            if (this._dataBoundOptions != null)
            {
                definedSubordinates.Add(this._dataBoundOptions);
            }

            return definedSubordinates;
        }

        /// <summary>
        /// Returns child nodes (defined or referenced) that count as their own scope boundary in the binding process.
        /// </summary>
        /// <generated/>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Only this item's own scope boundary is listed; DataBoundOptions is not returned as a
            // separate boundary.
            return
                new List<IScopeBoundary>
                {
                    this.ScopeBoundary,
                };
        }

        #region Cloning

        /// <summary>
        /// Make a deep duplicate copy of the current object.
        /// </summary>
        /// <returns>A duplicate of the current node.</returns>
        /// <generated/>
        public override IFrameworkItem Duplicate()
        {
            return this.Duplicate(this.ParentItem);
        }

        /// <summary>
        /// Make a deep duplicate copy of the current object.
        /// </summary>
        /// <returns>A duplicate of the current node.</returns>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Make a deep duplicate copy of the current object.
        /// </summary>
        /// <param name="parentItem">Parent item for new framework item</param>
        /// <returns>A duplicate of the current node.</returns>
        /// <generated/>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Make a deep duplicate copy of the current object.
        /// </summary>
        /// <param name="parentItem">Parent node.</param>
        /// <returns>A duplicate of the current node.</returns>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Create symbol mapping table between references and their definitions for current object and all sub-ordinates
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // Relies on the mapping call above having added an entry for this item. Without one,
            // the dictionary indexer throws KeyNotFoundException.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Make a deep duplicate copy of the current object.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Subclasses of BundleSelectSetting are accepted as targets. The check runs after
            // base.DuplicateInto, so the base part has already been written into the target when
            // it throws.
            if (targetItem == null || !typeof(BundleSelectSetting).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            var assertedTarget = (BundleSelectSetting)targetItem;

            if (this.DataBoundOptions == null)
            {
                assertedTarget.DataBoundOptions = null;
            }
            else if (duplicateMapping.ContainsKey(this.DataBoundOptions))
            {
                assertedTarget.DataBoundOptions = (BundleSelectSettingDataBoundOptions)duplicateMapping[this.DataBoundOptions];
                this.DataBoundOptions.DuplicateInto(duplicateMapping[this.DataBoundOptions], duplicateMapping);
            }
            else
            {
                assertedTarget.DataBoundOptions = this.DataBoundOptions;
            }

            // Assigned through the target's setter, so the explicit flag is set on the target only
            // when the value differs from the target's current value.
            assertedTarget.MultipleSelection = this.MultipleSelection;
        }

        /// <summary>
        /// Make a copy of the current object that only includes the XML mapping and ParentItem context, but not contents.
        /// </summary>
        /// <param name="parentItem">Parent node.</param>
        /// <returns>A duplicate husk of the current node.</returns>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk carries only the XML mapping names and the parent; DataBoundOptions and
            // MultipleSelection keep their defaults.
            return new BundleSelectSetting(parentItem) {
                XmlMapping = {
                    PropertyName = this.XmlMapping.PropertyName,
                    XmlElementName = this.XmlMapping.XmlElementName,
                },
            };
        }

        #endregion // Cloning

        #region Json

        /// <summary>
        /// Creates a Json fragment for this node.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);

                {
                    if (this.DataBoundOptions == null)
                    {
                        if (includeNullValues)
                        {
                            builder.AppendFormat(
                                "{0}\"{1}\": null",
                                includeLeadingComma ? "," : string.Empty,
                                camelCaseNames ? "dataBoundOptions" : "DataBoundOptions");
                            // The caller's flag is updated through ref, so the next field written
                            // after this one is prefixed with a comma.
                            includeLeadingComma = true;
                        }
                    }
                    else
                    {
                        builder.AppendFormat(
                            "{0}\"{1}\": {{ ",
                            includeLeadingComma ? "," : string.Empty,
                            camelCaseNames ? "dataBoundOptions" : "DataBoundOptions");
                        // The nested object starts its own comma sequence, so its first member has
                        // no leading comma. For example, with a field already written the output
                        // looks like ,"DataBoundOptions": { "Name": ... } followed by a newline.
                        var subordinateIncludeLeadingComma = false;
                        this.DataBoundOptions.GetJson(builder, overrideProperties, ref subordinateIncludeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
                        builder.AppendLine(" } ");
                        includeLeadingComma = true;
                    }
                }
            // False is the default and is omitted unless includeDefaultValues is set. True comes
            // out as ,"multipleSelection": true when camel case is used and an earlier field
            // exists.
            if (this.MultipleSelection || includeDefaultValues)
            {
                builder.AppendFormat(
                    "{0}\"{1}\": {2}",
                    includeLeadingComma ? "," : string.Empty,
                    camelCaseNames ? "multipleSelection" : "MultipleSelection",
                    this.MultipleSelection.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }        
        }

        #endregion // Json

        #region Reflection

        /// <summary>
        /// Resolves an XmlParsePath to an appropriate property/type.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only the first slash splits the path. For example, "DataBoundOptions/Name" is
            // resolved by the child type with "Name". Any name not matched here is passed whole to
            // the base class.
            var slash = input.IndexOf("/", StringComparison.Ordinal);

            if (slash < 0)
            {
                if (input == "DataBoundOptions")
                {
                    return typeof(BundleSelectSetting).GetProperty("DataBoundOptions");
                }
                if (input == "MultipleSelection")
                {
                    return typeof(BundleSelectSetting).GetProperty("MultipleSelection");
                }
            }
            else 
            {
                var xmlElementName = input.Substring(0, slash);
                var xmlParsePath = input.Substring(slash + 1);

                if (xmlElementName == "DataBoundOptions")
                {
                    return BundleSelectSettingDataBoundOptions.GetReflectionInfoFromXmlParsePath(xmlParsePath);
                }
            }

            return BundleSettingBase.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns the list of properties that elements of this type could potentially show up under.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // Elements of this type are expected only under BundleSettingCategory.Settings.
            return new List<System.Reflection.PropertyInfo>{
                typeof(BundleSettingCategory).GetProperty("Settings"),
            };
        }

        #endregion // Reflection

        #region Structure

        /// <summary>
        /// Determines whether this instance is structurally equal to another object, disregarding whitespace and ordering differences where possible.
        /// </summary>
        /// <generated/>
        public override bool StructureEquals(object value)
        {
            var assertedValue = value as BundleSelectSetting;
            return assertedValue != null && this.StructureEquals(assertedValue);
        }

        private bool StructureEquals(BundleSelectSetting value)
        {
            // Compare base class
            if (!base.StructureEquals(value))
            {
                return false;
            }
            {
                // Reference equality, including both being null, counts as equal. If only this
                // side is null the objects differ; otherwise the child decides.
                if (this.DataBoundOptions != value.DataBoundOptions)
                {
                    if (this.DataBoundOptions == null || !this.DataBoundOptions.StructureEquals(value.DataBoundOptions))
                    {
                        return false;
                    }
                }
            }
            if (this.MultipleSelection != value.MultipleSelection)
            {
                return false;
            }

            return true;
        }

        #endregion // Structure

        /// <summary>
        /// Gets the friendly type name for the type.
        /// </summary>
        /// <generated/>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "BundleSelectSetting";
            }
        }

        /// <summary>
        /// Gets the friendly type name for the type.
        /// </summary>
        /// <remarks>
        /// This is used to support the a node in the Properties window, property grids, data viewers, and other
        /// areas where the user needs more detailed identification of a type.
        /// </remarks>
        /// <generated/>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return BundleSelectSetting.FriendlyTypeNameStatic;
            }
        }

        /// <summary>
        /// Gets all the items referenced by this framework item.
        /// </summary>
        /// <remarks>
        /// Used to verify whether items cut or copied intentionally include items they intend to reference
        /// (like dimensions and data sources) or whether the context of where to insert this fragment determines
        /// what those references should be.
        /// </remarks>
        /// <generated/>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            var items = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            // Get all the items referenced by the base class.
            items.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            if (this.DataBoundOptions != null)
            {
                items.AddRange(this.DataBoundOptions.GetAllItemsReferencedByDefinedSuccessors());
            }

            return items;
        }

        #region XmlParsing

        /// <summary>
        /// Parse the specified Xml attribute.
        /// </summary>
        /// <param name="attribute">Attribute to be parsed.</param>
        /// <param name="context">Context.</param>
        /// <generated/>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "MultipleSelection")
            {
                bool parsedValue;
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Any other text leaves the property unchanged, but the attribute is
                // still annotated below.
                if (bool.TryParse(attribute.Value, out parsedValue))
                {
                    this.MultipleSelection = parsedValue;
                }

                // These annotations link the attribute back to this item and to the property it
                // feeds, so later edits can find it.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MultipleSelection");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        /// <summary>
        /// Parse the specified child.
        /// </summary>
        /// <param name="child">Child XML node to be parsed.</param>
        /// <param name="context">Context.</param>
        /// <generated/>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (child.Name == XName.Get("DataBoundOptions", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The child is fully configured and parsed before it is assigned. The setter
                // therefore fires once, with a completely parsed item.
                var subItem = new BundleSelectSettingDataBoundOptions(this);
                subItem.BimlFile = context.BimlFile;
                subItem.XmlMapping.PropertyName = "DataBoundOptions";
                subItem.XmlMapping.FlowFile = context.BimlFile;
                subItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                var subContext = context.CreateSubContext(child, subItem);
                subItem.ParseInto(subContext);

                this.DataBoundOptions = subItem;
            }
            else 
            {
                base.ParseChild(child, context);
            }
        }

        /// <summary>
        /// Default value for the MultipleSelection property.
        /// </summary>
        /// <generated/>
        public static bool MultipleSelectionDefaultValue
        {
            get
            {
                return default(bool);
            }
        }

        /// <summary>
        /// Gets the default value specified by the propertyname.
        /// </summary>
        /// <generated/>
        public static object GetDefaultValue(string propertyName)
        {
            if (propertyName == "MultipleSelection")
            {
                return BundleSelectSetting.MultipleSelectionDefaultValue;
            }
            return BundleSettingBase.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Gets the default value specified by the propertyname.
        /// </summary>
        /// <generated/>
        public static T GetDefaultValue<T>(string propertyName)
        {
            // Throws InvalidCastException when T does not match the stored value's type; for
            // example, bool is needed for "MultipleSelection".
            return (T)GetDefaultValue(propertyName);
        }

        #endregion

        /// <summary>
        /// Build the Biml Fragment for this object.
        /// </summary>
        /// <generated/>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var elementName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }
            // With no child nodes the element is written self-closing, for example
            // <BundleSelectSetting />.
            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
                this.GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", elementName);
            }
        }

        /// <summary>
        /// Appends the Biml fragment for the attributes.
        /// </summary>
        /// <generated/>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Get base properties.
            base.GetBimlAttributeFragment(builder);
            // Written only when true, because false is the default. This rule differs from the
            // explicit-set rule used for live XML edits.
            if (this.MultipleSelection != default(bool))
            {
                builder.Append(" MultipleSelection=\"{0}\"", this.MultipleSelection.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Appends the Biml fragment for the child elements.
        /// </summary>
        /// <generated/>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            var wroteChildren = base.GetBimlChildFragment(builder, indentCount);

            if (this.DataBoundOptions != null)
            {
                wroteChildren = true;
                // The indentation is already one level deeper from the caller. The namespace is
                // left off because the child inherits it from this element.
                this.DataBoundOptions.GetBimlFragment(builder, indentCount, false);
            }

            return wroteChildren;
        }

        /// <summary>
        /// Returns true if there are child nodes to output.
        /// </summary>
        /// <generated/>
        protected override bool HasAnyBimlChildNodes()
        {
            return
                this.DataBoundOptions != null ||
                base.HasAnyBimlChildNodes();
        }
    }
}
