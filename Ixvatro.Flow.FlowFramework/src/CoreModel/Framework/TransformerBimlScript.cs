/*
 * Represents one transformer-script entry of the framework settings as an item of the framework
 * tree, with five attribute-backed properties: four strings and one bool. Each setter follows the
 * same pattern of a read-only gate, a write counter, an explicitly-set flag and change
 * notifications. Parsing fills the properties from XML attributes, and duplication, JSON output,
 * structural equality and Biml attribute output read them back after the base class has handled
 * inherited data. Copying, merging and incremental XML emission throw, so Duplicate and
 * DuplicateInto are the supported way to make a copy of an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Framework {
    /// <summary>
    /// A BimlScript transformer named in the framework settings. Its text comes from
    /// TransformerBimlScriptResourcePath (in TransformerBimlScriptResourceAssembly when one is
    /// given) or else from TransformerBimlScriptFilePath, and it is applied to every item of the
    /// type TargetTypeName names, or of a derived type unless RequiresExactTypeMatch is set.
    /// </summary>
    public class TransformerBimlScript : NamedCoreFrameworkItem
    {
        /// <summary>
        /// Each property keeps three fields: the value, a flag that is set once a write actually
        /// changes the value, and a count of accepted writes whether or not they changed anything.
        /// </summary>
        private string _targetTypeName;
        private bool _isTargetTypeNameExplicitlySet;
        private int _countSetTargetTypeName;
        private string _transformerBimlScriptFilePath;
        private bool _isTransformerBimlScriptFilePathExplicitlySet;
        private int _countSetTransformerBimlScriptFilePath;
        private string _transformerBimlScriptResourceAssembly;
        private bool _isTransformerBimlScriptResourceAssemblyExplicitlySet;
        private int _countSetTransformerBimlScriptResourceAssembly;
        private string _transformerBimlScriptResourcePath;
        private bool _isTransformerBimlScriptResourcePathExplicitlySet;
        private int _countSetTransformerBimlScriptResourcePath;
        /// <summary>
        /// The bool starts as false, which is the same value RequiresExactTypeMatchDefaultValue
        /// reports.
        /// </summary>
        private bool _requiresExactTypeMatch;
        private bool _isRequiresExactTypeMatchExplicitlySet;
        private int _countSetRequiresExactTypeMatch;
        
        public TransformerBimlScript(IFrameworkItem parentItem) : base(parentItem)
        {
            // InitializeAstNode has an empty body, so every property starts at its field default:
            // four nulls and false.
            InitializeAstNode();
        }
        [AstXNameBinding("TargetTypeName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TargetTypeName
        {
            get
            {
                return _targetTypeName;
            }
            set
            {
                // A write is accepted only when the item is not read-only or the global override
                // flag is on. A rejected write changes nothing and raises nothing.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // The counter is raised before the change check, so assigning the current
                    // value still increments it.
                    _countSetTargetTypeName++;
                    // In this mode the value is stored without any event, and the explicitly-set
                    // flag flips only when the value differs.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_targetTypeName != value)
                        {
                            _isTargetTypeNameExplicitlySet = true;
                        }
                        _targetTypeName = value;
                    }
                    else if (_targetTypeName != value)
                    {
                        // With notifications on, an equal string (ordinal comparison) is a no-op
                        // apart from the count. A different string is stored and flagged, and then
                        // the local event fires, followed by the target notification when a target
                        // is attached.
                        var oldValue = _targetTypeName;
                        _targetTypeName = value;
                        _isTargetTypeNameExplicitlySet = true;
                        // The field is already updated at this point, so a handler that reads
                        // TargetTypeName sees the new value, and the old value is passed alongside
                        // it.
                        VulcanOnPropertyChanged("TargetTypeName", oldValue, _targetTypeName);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TargetTypeName"));
                        }
                    }
                }
            }
        }
        [AstXNameBinding("TransformerBimlScriptFilePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TransformerBimlScriptFilePath
        {
            get
            {
                return _transformerBimlScriptFilePath;
            }
            set
            {
                // This follows the same gate, counter, explicitly-set flag and notification order
                // as TargetTypeName.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetTransformerBimlScriptFilePath++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_transformerBimlScriptFilePath != value)
                        {
                            _isTransformerBimlScriptFilePathExplicitlySet = true;
                        }
                        _transformerBimlScriptFilePath = value;
                    }
                    else if (_transformerBimlScriptFilePath != value)
                    {
                        var oldValue = _transformerBimlScriptFilePath;
                        _transformerBimlScriptFilePath = value;
                        _isTransformerBimlScriptFilePathExplicitlySet = true;
                        VulcanOnPropertyChanged("TransformerBimlScriptFilePath", oldValue, _transformerBimlScriptFilePath);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TransformerBimlScriptFilePath"));
                        }
                    }
                }
            }
        }
        [AstXNameBinding("TransformerBimlScriptResourceAssembly", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TransformerBimlScriptResourceAssembly
        {
            get
            {
                return _transformerBimlScriptResourceAssembly;
            }
            set
            {
                // This follows the same gate, counter, explicitly-set flag and notification order
                // as TargetTypeName.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetTransformerBimlScriptResourceAssembly++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_transformerBimlScriptResourceAssembly != value)
                        {
                            _isTransformerBimlScriptResourceAssemblyExplicitlySet = true;
                        }
                        _transformerBimlScriptResourceAssembly = value;
                    }
                    else if (_transformerBimlScriptResourceAssembly != value)
                    {
                        var oldValue = _transformerBimlScriptResourceAssembly;
                        _transformerBimlScriptResourceAssembly = value;
                        _isTransformerBimlScriptResourceAssemblyExplicitlySet = true;
                        VulcanOnPropertyChanged("TransformerBimlScriptResourceAssembly", oldValue, _transformerBimlScriptResourceAssembly);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TransformerBimlScriptResourceAssembly"));
                        }
                    }
                }
            }
        }
        [AstXNameBinding("TransformerBimlScriptResourcePath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TransformerBimlScriptResourcePath
        {
            get
            {
                return _transformerBimlScriptResourcePath;
            }
            set
            {
                // This follows the same gate, counter, explicitly-set flag and notification order
                // as TargetTypeName.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetTransformerBimlScriptResourcePath++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_transformerBimlScriptResourcePath != value)
                        {
                            _isTransformerBimlScriptResourcePathExplicitlySet = true;
                        }
                        _transformerBimlScriptResourcePath = value;
                    }
                    else if (_transformerBimlScriptResourcePath != value)
                    {
                        var oldValue = _transformerBimlScriptResourcePath;
                        _transformerBimlScriptResourcePath = value;
                        _isTransformerBimlScriptResourcePathExplicitlySet = true;
                        VulcanOnPropertyChanged("TransformerBimlScriptResourcePath", oldValue, _transformerBimlScriptResourcePath);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TransformerBimlScriptResourcePath"));
                        }
                    }
                }
            }
        }
        [AstXNameBinding("RequiresExactTypeMatch", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RequiresExactTypeMatch
        {
            get
            {
                return _requiresExactTypeMatch;
            }
            set
            {
                // For the bool, a write of the same value only raises the counter. Example:
                // assigning false to a fresh item leaves the explicitly-set flag clear, while
                // assigning true sets it and fires the events.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetRequiresExactTypeMatch++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_requiresExactTypeMatch != value)
                        {
                            _isRequiresExactTypeMatchExplicitlySet = true;
                        }
                        _requiresExactTypeMatch = value;
                    }
                    else if (_requiresExactTypeMatch != value)
                    {
                        var oldValue = _requiresExactTypeMatch;
                        _requiresExactTypeMatch = value;
                        _isRequiresExactTypeMatchExplicitlySet = true;
                        VulcanOnPropertyChanged("RequiresExactTypeMatch", oldValue, _requiresExactTypeMatch);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("RequiresExactTypeMatch"));
                        }
                    }
                }
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names are matched exactly and case-sensitively. RequiresExactTypeMatch comes back as
            // a boxed bool, and any other name goes to the base class.
            if (propertyName == "TargetTypeName")
            {
                return TargetTypeName;
            }
            else if (propertyName == "TransformerBimlScriptFilePath")
            {
                return TransformerBimlScriptFilePath;
            }
            else if (propertyName == "TransformerBimlScriptResourceAssembly")
            {
                return TransformerBimlScriptResourceAssembly;
            }
            else if (propertyName == "TransformerBimlScriptResourcePath")
            {
                return TransformerBimlScriptResourcePath;
            }
            else if (propertyName == "RequiresExactTypeMatch")
            {
                return RequiresExactTypeMatch;
            }
            return base.GetPropertyValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying, merging and the two incremental XML emission methods below always throw
            // NotImplementedException, so callers that reach these paths for this type fail at run
            // time.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // This method throws in the same way as CopyFrom and MergeFrom above.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        private void InitializeAstNode()
        {
        }
        public override string GetSchemaLocalName()
        {
            // An item held in the settings' TransformerBimlScripts collection is written as
            // "TransformerBimlScript"; any other placement uses the base naming.
            if (XmlMapping.PropertyName == "TransformerBimlScripts")
            {
                return "TransformerBimlScript";
            }
            return base.GetSchemaLocalName();
        }
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // This returns a new list holding only this item's own ScopeBoundary, and the base
            // class's boundaries are not consulted.
            return new List<IScopeBoundary> {
                ScopeBoundary};
        }
        public override IFrameworkItem Duplicate()
        {
            // Every shorter overload leads to the two-argument Duplicate. Missing arguments are
            // filled with the current parent or with a new, empty mapping.
            return Duplicate(ParentItem);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A new mapping means the copy shares no duplicates with any earlier duplication.
            return Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The symbol table call must leave an entry for this item in the mapping, because
            // otherwise the dictionary indexer on the next line throws KeyNotFoundException. The
            // mapped duplicate itself is returned after its data has been copied.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base data is copied first, and the type check runs only after that copy.
            base.DuplicateInto(targetItem, duplicateMapping);
            // A null target, or one whose type does not derive from this type, is rejected with
            // ArgumentException.
            if (targetItem == null || !(typeof(TransformerBimlScript).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            TransformerBimlScript frameworkItem = ((TransformerBimlScript)(targetItem));
            // Values go through the target's setters, so a read-only target keeps its old values
            // unless the override flag is on, and each changed value raises the target's events.
            // This type holds no child items, so the mapping is not consulted here.
            frameworkItem.TargetTypeName = TargetTypeName;
            frameworkItem.TransformerBimlScriptFilePath = TransformerBimlScriptFilePath;
            frameworkItem.TransformerBimlScriptResourceAssembly = TransformerBimlScriptResourceAssembly;
            frameworkItem.TransformerBimlScriptResourcePath = TransformerBimlScriptResourcePath;
            frameworkItem.RequiresExactTypeMatch = RequiresExactTypeMatch;
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // This builds an empty item under the given parent that carries only the XML
            // placement. Its five properties stay at their defaults until DuplicateInto copies
            // them in.
            return new TransformerBimlScript(parentItem) {
                        XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName} };
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Pairs are appended after the base pairs. Strings are written only when non-null
            // unless includeNullValues is set, and the bool only when true unless
            // includeDefaultValues is set, because false is its default.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            if (!(TargetTypeName == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "targetTypeName" : "TargetTypeName", TargetTypeName == null ? "null" : "\"" + TargetTypeName.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            if (!(TransformerBimlScriptFilePath == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "transformerBimlScriptFilePath" : "TransformerBimlScriptFilePath", TransformerBimlScriptFilePath == null ? "null" : "\"" + TransformerBimlScriptFilePath.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            if (!(TransformerBimlScriptResourceAssembly == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "transformerBimlScriptResourceAssembly" : "TransformerBimlScriptResourceAssembly", TransformerBimlScriptResourceAssembly == null ? "null" : "\"" + TransformerBimlScriptResourceAssembly.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            if (!(TransformerBimlScriptResourcePath == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "transformerBimlScriptResourcePath" : "TransformerBimlScriptResourcePath", TransformerBimlScriptResourcePath == null ? "null" : "\"" + TransformerBimlScriptResourcePath.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            if (RequiresExactTypeMatch || includeDefaultValues)
            {
                // bool.ToString gives "True" or "False", and lower-casing turns that into a JSON
                // literal. Example: with true and camelCaseNames on after another pair, the output
                // is ,"requiresExactTypeMatch": true.
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "requiresExactTypeMatch" : "RequiresExactTypeMatch", RequiresExactTypeMatch.ToString().ToLowerInvariant());
                includeLeadingComma = true;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Only single-segment paths are matched here, and a null input throws at IndexOf. Any
            // path that contains a slash, and any unmatched name, is passed whole to the base
            // lookup.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "TargetTypeName")
                {
                    return typeof(TransformerBimlScript).GetProperty("TargetTypeName");
                }
                else if (input == "TransformerBimlScriptFilePath")
                {
                    return typeof(TransformerBimlScript).GetProperty("TransformerBimlScriptFilePath");
                }
                else if (input == "TransformerBimlScriptResourceAssembly")
                {
                    return typeof(TransformerBimlScript).GetProperty("TransformerBimlScriptResourceAssembly");
                }
                else if (input == "TransformerBimlScriptResourcePath")
                {
                    return typeof(TransformerBimlScript).GetProperty("TransformerBimlScriptResourcePath");
                }
                else if (input == "RequiresExactTypeMatch")
                {
                    return typeof(TransformerBimlScript).GetProperty("RequiresExactTypeMatch");
                }
            }
            return NamedCoreFrameworkItem.GetReflectionInfoFromXmlParsePath(input);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // The settings' TransformerBimlScripts property is the only parent property listed,
            // which is the same placement GetSchemaLocalName checks for.
            return new List<PropertyInfo> {
                typeof(FrameworkSettings).GetProperty("TransformerBimlScripts")};
        }
        public override bool StructureEquals(object value)
        {
            TransformerBimlScript frameworkItem = value as TransformerBimlScript;
            // A null value or a value of another type compares unequal. Otherwise the typed
            // overload below decides.
            return frameworkItem != null && StructureEquals(frameworkItem);
        }
        private bool StructureEquals(TransformerBimlScript value)
        {
            // Inherited structure must match first. Then each property is compared in turn,
            // strings by ordinal value with null equal only to null, and the first mismatch
            // returns false.
            if (!(base.StructureEquals(value)))
            {
                return false;
            }
            if (!(TargetTypeName == value.TargetTypeName))
            {
                return false;
            }
            if (!(TransformerBimlScriptFilePath == value.TransformerBimlScriptFilePath))
            {
                return false;
            }
            if (!(TransformerBimlScriptResourceAssembly == value.TransformerBimlScriptResourceAssembly))
            {
                return false;
            }
            if (!(TransformerBimlScriptResourcePath == value.TransformerBimlScriptResourcePath))
            {
                return false;
            }
            if (!(RequiresExactTypeMatch == value.RequiresExactTypeMatch))
            {
                return false;
            }
            return true;
        }
        public static new string FriendlyTypeNameStatic
        {
            get
            {
                return "TransformerBimlScript";
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get
            {
                // The static name hides the base static of the same name. This virtual property
                // returns it, so a call through a base reference still yields this type's name.
                return FriendlyTypeNameStatic;
            }
        }
        /// <summary>
        /// Names the script by where its text comes from; the framework settings engine labels
        /// its error reports with this.
        /// </summary>
        public override string ToString()
        {
            // The resource path is preferred, then the file path, then Name. Because an empty
            // string is not null, an empty resource path still wins. Example: with no resource
            // path and a file path of "t.biml", the result is "t.biml".
            return TransformerBimlScriptResourcePath ?? TransformerBimlScriptFilePath ?? Name;
        }
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // A recognised attribute is stored through its setter and annotated with this item and
            // the property name. Names are matched without a namespace, and any other attribute
            // goes to the base parser.
            if (attribute.Name == "TargetTypeName")
            {
                TargetTypeName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TargetTypeName");
            }
            else if (attribute.Name == "TransformerBimlScriptFilePath")
            {
                TransformerBimlScriptFilePath = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TransformerBimlScriptFilePath");
            }
            else if (attribute.Name == "TransformerBimlScriptResourceAssembly")
            {
                TransformerBimlScriptResourceAssembly = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TransformerBimlScriptResourceAssembly");
            }
            else if (attribute.Name == "TransformerBimlScriptResourcePath")
            {
                TransformerBimlScriptResourcePath = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TransformerBimlScriptResourcePath");
            }
            else if (attribute.Name == "RequiresExactTypeMatch")
            {
                bool parsedValue;
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Text such as "1" fails, which leaves the property unchanged, yet the
                // attribute is still annotated below.
                if (bool.TryParse(attribute.Value, out parsedValue))
                {
                    RequiresExactTypeMatch = parsedValue;
                }
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("RequiresExactTypeMatch");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }
        public static string TargetTypeNameDefaultValue
        {
            get
            {
                // Each default matches the initial value of its field: null for the four strings
                // and false for the bool.
                return null;
            }
        }
        public static string TransformerBimlScriptFilePathDefaultValue
        {
            get
            {
                return null;
            }
        }
        public static string TransformerBimlScriptResourceAssemblyDefaultValue
        {
            get
            {
                return null;
            }
        }
        public static string TransformerBimlScriptResourcePathDefaultValue
        {
            get
            {
                return null;
            }
        }
        public static bool RequiresExactTypeMatchDefaultValue
        {
            get
            {
                return false;
            }
        }
        public static new object GetDefaultValue(string propertyName)
        {
            // This returns the defaults of this type's five properties and hands any other name,
            // inherited ones included, to the base type's lookup.
            if (propertyName == "TargetTypeName")
            {
                return TargetTypeNameDefaultValue;
            }
            else if (propertyName == "TransformerBimlScriptFilePath")
            {
                return TransformerBimlScriptFilePathDefaultValue;
            }
            else if (propertyName == "TransformerBimlScriptResourceAssembly")
            {
                return TransformerBimlScriptResourceAssemblyDefaultValue;
            }
            else if (propertyName == "TransformerBimlScriptResourcePath")
            {
                return TransformerBimlScriptResourcePathDefaultValue;
            }
            else if (propertyName == "RequiresExactTypeMatch")
            {
                return RequiresExactTypeMatchDefaultValue;
            }
            return NamedCoreFrameworkItem.GetDefaultValue(propertyName);
        }
        public static new T GetDefaultValue<T>(string propertyName)
        {
            // The boxed default is cast to T, and a mismatched T throws InvalidCastException.
            // Example: GetDefaultValue<bool>("RequiresExactTypeMatch") returns false, while a
            // value-type T for a string property throws because that default is null.
            return (T)GetDefaultValue(propertyName);
        }
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Attributes are appended after the base ones. Null strings and a false flag are
            // omitted, which are the same values the defaults give, and string values are escaped
            // for XML attributes.
            base.GetBimlAttributeFragment(builder);
            if (TargetTypeName != null)
            {
                builder.Append(" TargetTypeName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(TargetTypeName));
            }
            if (TransformerBimlScriptFilePath != null)
            {
                builder.Append(" TransformerBimlScriptFilePath=\"{0}\"", UnencodedXml.EscapeXmlAttribute(TransformerBimlScriptFilePath));
            }
            if (TransformerBimlScriptResourceAssembly != null)
            {
                builder.Append(" TransformerBimlScriptResourceAssembly=\"{0}\"", UnencodedXml.EscapeXmlAttribute(TransformerBimlScriptResourceAssembly));
            }
            if (TransformerBimlScriptResourcePath != null)
            {
                builder.Append(" TransformerBimlScriptResourcePath=\"{0}\"", UnencodedXml.EscapeXmlAttribute(TransformerBimlScriptResourcePath));
            }
            if (RequiresExactTypeMatch)
            {
                // The flag is written as lower-case true, a form that bool.TryParse in
                // ParseAttribute accepts when the output is read back.
                builder.Append(" RequiresExactTypeMatch=\"{0}\"", RequiresExactTypeMatch.ToString().ToLowerInvariant());
            }
        }
    }
}
