/*
 * Models the SSIS 2012 logging options of a control-flow item as two child collections: name/value
 * DtsProperty entries and SelectedLogProvider nodes. The constructor creates both collections,
 * loads the 2012 defaults and marks EventFilter and ColumnFilter as overridden. Parsing fills
 * Properties from XML attributes through ParseNameValueMapping and fills SelectedLogProviders from
 * a SelectedLogProviders element through ParseChild. Emitting writes ordinary properties as DTS
 * attributes, leaving out values equal to their defaults, and writes the overridden properties and
 * the providers as child elements. Duplication first builds a source-to-copy mapping, then
 * DuplicateInto fills the copy's collections, and collection changes are stamped on new items and
 * forwarded to the notification target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Collections.Specialized;
using System.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Utility;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Exceptions;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Common.Collections;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    #region LoggingOptions2012
    public class LoggingOptions2012 : LoggingOptions
    {
        /// <summary>
        /// Name/value properties of these options. Entries whose names are in PropertiesToOverride
        /// are emitted as child elements, and all other entries are emitted as DTS attributes.
        /// </summary>
        private VulcanCollection<DtsProperty> _properties;
        /// <summary>
        /// Log providers chosen for these options, in parse order. They are emitted inside a
        /// DTS:SelectedLogProviders wrapper element.
        /// </summary>
        private VulcanCollection<SelectedLogProvider> _selectedLogProviders;

        /// <summary>
        /// The collections are created first, so Properties and SelectedLogProviders are non-null
        /// from here on. Defaults for Ssis2012 are loaded next, and then the override list is
        /// filled.
        /// </summary>
        public LoggingOptions2012(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();

            LoggingOptions.PopulateDefaultValues(this, SsisVersion.Ssis2012);
            PopulateOverrideProperties();
        }

        private void PopulateOverrideProperties()
        {
            // Names placed in this list are skipped by GetBimlAttributeFragment and written
            // instead as child fragments by GetBimlChildFragment.
            PropertiesToOverride.Add("EventFilter");
            PropertiesToOverride.Add("ColumnFilter");
        }

        /// <summary>
        /// Properties is bound under two DTS-namespace names: the bare namespace as an attribute,
        /// and Property as either attribute or element.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}", PropertyRole.None, SchemaType.Attribute, true)]
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.None, SchemaType.AttributeOrElement, true)]
        public override VulcanCollection<DtsProperty> Properties
        {
            get
            {
                return _properties;
            }
        }

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}SelectedLogProvider", PropertyRole.None, SchemaType.Element, true)]
        public override VulcanCollection<SelectedLogProvider> SelectedLogProviders
        {
            get
            {
                return _selectedLogProviders;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // String-keyed lookup: only the two collection names are answered here, and every
            // other name goes to the base class.
            if (propertyName == "Properties")
            {
                return Properties;
            }

            if (propertyName == "SelectedLogProviders")
            {
                return SelectedLogProviders;
            }

            return base.GetPropertyValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(Object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // The two name checks are independent, and the base call runs afterwards in every
            // case, so the base class also sees changes to these collections.
            if (propertyName == "Properties")
            {
                _properties_CollectionChanged(sender, e);
            }

            if (propertyName == "SelectedLogProviders")
            {
                _selectedLogProviders_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On Add or Replace, each new item is stamped with the owning collection's name so its
            // XML mapping reports where it lives. Remove, Move and Reset leave items untouched.
            // Every new item must implement IXObjectMappingProvider, or the cast throws
            // InvalidCastException.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Properties";
                }
            }

            // The change is raised on this node first and then passed to the notification target,
            // if one is set.
            VulcanOnCollectionPropertyChanged("Properties", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }

        private void _selectedLogProviders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same steps as the Properties handler, but new items are stamped with
            // SelectedLogProviders.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "SelectedLogProviders";
                }
            }

            VulcanOnCollectionPropertyChanged("SelectedLogProviders", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "SelectedLogProviders", e);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying is not supported, and every call throws. Copies of this node are made
            // through Duplicate instead.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Merging is not supported, and every call throws NotImplementedException.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        private void InitializeAstNode()
        {
            // Each collection is given this node as its parent and the property name it is stored
            // under.
            _properties = new VulcanCollection<DtsProperty> { ParentItem = this, PropertyName = "Properties" };
            _selectedLogProviders = new VulcanCollection<SelectedLogProvider> { ParentItem = this, PropertyName = "SelectedLogProviders" };
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // A new collection is built on each call, so callers can change it without touching
            // this node. The order is base nodes, then properties, then providers.
            VulcanCollection<IFrameworkItem> definedItems = new VulcanCollection<IFrameworkItem>();

            definedItems.AddRange(base.DefinedAstNodes());

            if (_properties != null)
            {
                foreach (IFrameworkItem rootObject in _properties)
                {
                    definedItems.Add(rootObject);
                }
            }

            if (_selectedLogProviders != null)
            {
                foreach (IFrameworkItem rootObject in _selectedLogProviders)
                {
                    definedItems.Add(rootObject);
                }
            }

            return definedItems;
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // A single-element list is returned, holding only this node's ScopeBoundary.
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        public override IFrameworkItem Duplicate()
        {
            // Uses the current ParentItem, so the copy is placed under the same parent as the
            // source.
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Starts an empty mapping, so nothing from an earlier duplication is reused.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The symbol table is expected to add an entry for this node and its descendants to
            // duplicateMapping. The next lines index the mapping with this node, so a missing
            // entry throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base state is copied before the type check. A target of the wrong type therefore
            // already holds the base state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);

            // Subclasses of LoggingOptions2012 are accepted, because IsAssignableFrom is used
            // rather than an exact type match.
            if (targetItem == null || !typeof(LoggingOptions2012).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            LoggingOptions2012 duplicate = (LoggingOptions2012)targetItem;

            foreach (DtsProperty astChild in Properties)
            {
                // Every child must already have a copy in duplicateMapping. The copy is attached
                // to the target's collection before its own contents are filled in by
                // DuplicateInto.
                var duplicateChild = duplicateMapping[astChild];

                duplicate.Properties.Add((DtsProperty)duplicateChild);
                astChild.DuplicateInto(duplicateChild, duplicateMapping);
            }

            foreach (SelectedLogProvider astChild in SelectedLogProviders)
            {
                var duplicateChild = duplicateMapping[astChild];

                duplicate.SelectedLogProviders.Add((SelectedLogProvider)duplicateChild);
                astChild.DuplicateInto(duplicateChild, duplicateMapping);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty shell through the normal constructor, so defaults and the override
            // list are set up again. Only the XML property and element names are carried over, and
            // the child collections are left for DuplicateInto to fill.
            return new LoggingOptions2012(parentItem)
            {
                XmlMapping =
                {
                    PropertyName = XmlMapping.PropertyName,
                    XmlElementName = XmlMapping.XmlElementName
                }
            };
        }

        /// <summary>
        /// Resolves a slash-separated parse path to reflection info. The input is split at the
        /// first '/'. A single segment is matched against the two collection names, so "Properties"
        /// returns the Properties PropertyInfo. For a SelectedLogProviders prefix, the remainder is
        /// split again and compared with the qualified SelectedLogProvider name. Any path left
        /// unmatched, such as "Properties/x", falls back to the LoggingOptions lookup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Check for this type.
            int index = input.IndexOf("/", StringComparison.Ordinal);

            if (index < 0)
            {
                if (input == "Properties")
                {
                    return typeof(LoggingOptions2012).GetProperty("Properties");
                }

                if (input == "SelectedLogProviders")
                {
                    return typeof(LoggingOptions2012).GetProperty("SelectedLogProviders");
                }
            }
            else
            {
                string parentPropertyName = input.Substring(0, index);
                string remainingPath = input.Substring(index + 1);

                if (parentPropertyName == "SelectedLogProviders")
                {
                    var newIndex = remainingPath.IndexOf("/", StringComparison.Ordinal);

                    if (newIndex < 0)
                    {
                        if (remainingPath == "{www.microsoft.com/SqlServer/Dts}SelectedLogProvider")
                        {
                            return typeof(SelectedLogProvider);
                        }
                    }
                    else
                    {
                        parentPropertyName = remainingPath.Substring(0, newIndex);
                        remainingPath = remainingPath.Substring(newIndex + 1);

                        if (parentPropertyName == "{www.microsoft.com/SqlServer/Dts}SelectedLogProvider")
                        {
                            return SelectedLogProvider.GetReflectionInfoFromXmlParsePath(remainingPath);
                        }
                    }
                }
            }

            return LoggingOptions.GetReflectionInfoFromXmlParsePath(input);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // A new empty list is returned on each call, so this type reports no parent
            // properties.
            var propertyInfoList = new List<PropertyInfo>();
            return propertyInfoList;
        }

        public override bool StructureEquals(object value)
        {
            // A null argument, or an object that is not a LoggingOptions2012, gives false without
            // any further checks.
            LoggingOptions2012 otherNode = value as LoggingOptions2012;

            return otherNode != null && StructureEquals(otherNode);
        }

        private bool StructureEquals(LoggingOptions2012 value)
        {
            // The base fields are compared first, and any mismatch there ends the check before the
            // collections are examined.
            if (!base.StructureEquals(value))
            {
                return false;
            }

            #region CollectionProperty

            // Elements are compared by position, so order matters: [A, B] and [B, A] differ unless
            // A and B are structurally equal to each other. Identical references count as equal,
            // and a null element on this side fails.
            if (Properties.Count != value.Properties.Count)
            {
                return false;
            }

            for (int index = 0; index < Properties.Count; index++)
            {
                if (!ReferenceEquals(Properties[index], value.Properties[index]))
                {
                    if (Properties[index] == null || !Properties[index].StructureEquals(value.Properties[index]))
                    {
                        return false;
                    }
                }
             }
            #endregion

            #region CollectionProperty

            // Same positional comparison for providers: the counts must match, then each pair must
            // be either the same reference or structurally equal.
            if (SelectedLogProviders.Count != value.SelectedLogProviders.Count)
            {
                return false;
            }

            for (int index = 0; index < SelectedLogProviders.Count; index++)
            {
                if (!ReferenceEquals(SelectedLogProviders[index], value.SelectedLogProviders[index]))
                {
                    if (SelectedLogProviders[index] == null || !SelectedLogProviders[index].StructureEquals(value.SelectedLogProviders[index]))
                    {
                        return false;
                    }
                }
             }
            #endregion

            return true;
        }

        public static string FriendlyTypeNameStatic
        {
            // Fixed name, shared by the static and instance accessors.
            get { return "LoggingOptions2012"; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // References are gathered as the base results followed by each property's and each
            // provider's results. Duplicate references are kept, not removed.
            var references = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            references.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            #region CollectionProperty
            foreach (DtsProperty astChild in Properties)
            {
                references.AddRange(astChild.GetAllItemsReferencedByDefinedSuccessors());
            }
            #endregion

            #region CollectionProperty
            foreach (SelectedLogProvider astChild in SelectedLogProviders)
            {
                references.AddRange(astChild.GetAllItemsReferencedByDefinedSuccessors());
            }
            #endregion

            return references;
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only a SelectedLogProviders element in the language's default namespace is handled
            // here. Every other child goes to the base parser.
            if (child.Name == XName.Get("SelectedLogProviders", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The index counts only matching elements, so skipped siblings leave no gaps. For
                // children [Provider, Other, Provider], the two providers get indices 0 and 1.
                int index = 0;

                foreach (XElement element in child.Elements())
                {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}SelectedLogProvider"))
                    {
                        SelectedLogProvider astChild = new SelectedLogProvider(this);
            
                        // File, mapping and change-tracking settings are assigned before
                        // ParseInto, so they are in place while the child parses. The child is
                        // added to the collection only after it has been parsed.
                        astChild.BimlFile = context.BimlFile;
                        astChild.XmlMapping.Index = index++;
                        astChild.XmlMapping.PropertyName = "SelectedLogProviders";
                        astChild.XmlMapping.FlowFile = context.BimlFile;
                        astChild.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext childContext = context.CreateSubContext(element, astChild);

                        astChild.ParseInto(childContext);
                        SelectedLogProviders.Add(astChild);
                    }
                }
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        protected override void ParseNameValueMapping(XElement element)
        {
            // Each attribute becomes one DtsProperty named by its local name, so the namespace is
            // dropped. Two attributes with the same local name in different namespaces produce two
            // entries with the same name.
            foreach (XAttribute attribute in element.Attributes())
            {
                var property = new DtsProperty(this)
                {
                    Name = attribute.Name.LocalName,
                    Value = attribute.Value.ToString()
                };
                Properties.Add(property);
            }
        }
        
        public new static object GetDefaultValue(string propertyName)
        {
            // This type adds no defaults of its own, so the lookup goes straight to
            // LoggingOptions.
            return LoggingOptions.GetDefaultValue(propertyName);
        }

        public new static T GetDefaultValue<T>(string propertyName)
        {
            // The cast unboxes the stored value. A type mismatch throws InvalidCastException, and
            // a null default cast to a value type throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Writes the opening tag and its attributes. The element is self-closed when
            // HasAnyBimlChildNodes is false, otherwise child content is written one indent deeper
            // before the closing tag.
            string schemaName = GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", schemaName);
            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", schemaName);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // After the base attributes, each non-null property that is not overridden is written
            // as DTS:Name="value", with the value XML-escaped.
            base.GetBimlAttributeFragment(builder);

            #region CollectionProperty
            foreach (DtsProperty astChild in Properties)
            {
                if (astChild != null && !PropertiesToOverride.Contains(astChild.Name))
                {
                    string defaultValue;
                    // A property is left out only when its default is known and equal to its
                    // value. For example, if DefaultValues maps A to "0", A with value "0" is
                    // omitted and A with value "1" is written. When DefaultValues is null or
                    // empty, every property is written.
                    if (DefaultValues == null || DefaultValues.Count == 0 || !DefaultValues.TryGetValue(astChild.Name, out defaultValue) || defaultValue != astChild.Value.ToString())
                    {
                        builder.Append(" DTS:{0}=\"{1}\"", astChild.Name, UnencodedXml.EscapeXmlAttribute(astChild.Value));
                    }
                }
            }
            #endregion
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children come first, then the overridden properties as their own fragments at
            // the same indent, then the provider wrapper.
            var result = base.GetBimlChildFragment(builder, indentCount);

            #region CollectionProperty
            foreach (DtsProperty astChild in Properties)
            {
                if (PropertiesToOverride.Contains(astChild.Name))
                {
                    astChild.GetBimlFragment(builder, indentCount, false);
                }
            }
            #endregion
#region CollectionProperty
            // The copy is used only for its count, and the loop below enumerates the collection
            // itself.
            var filteredProperties = SelectedLogProviders.ToList();

            if (filteredProperties.Count > 0)
            {
                // The return value becomes true through the base result or when providers exist.
                // Writing overridden properties above does not set it.
                result = true;
                builder.AppendLine(indentCount, "<DTS:SelectedLogProviders>");
                foreach (SelectedLogProvider astChild in SelectedLogProviders)
                {
                    astChild.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, "</DTS:SelectedLogProviders>");
            }
#endregion
            return result;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Only selected providers and the base check count as child nodes here, and overridden
            // Properties entries are not considered. GetBimlFragment uses this result to choose
            // between a self-closed tag and an open tag with children.
            var result = false;
#region CollectionProperty
            var filteredProperties = SelectedLogProviders.ToList();

            if (filteredProperties.Count > 0)
            {
                result = true;
            }
#endregion
            return result || base.HasAnyBimlChildNodes();
        }
    }
    #endregion
}
