using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Languages.Biml
{
    /// <summary>
    /// Base of every Biml node. The framework node beneath it supplies the parent chain, scope
    /// boundaries, validation counts and the parse/emit entry points; this level adds the Biml
    /// namespace, the annotations every Biml element may carry and the shared helpers the
    /// generated node types use to parse, bind and emit their properties.
    /// </summary>
    [AstDoNotEmitXmlSchemaType]
    public abstract class AstNode : Ixvatro.Flow.FlowFramework.Settings.AstNode
    {
        /// <summary>
        /// The default XML namespace of Biml documents.
        /// </summary>
        public const string BimlXmlNamespace = "http://schemas.ixvatro.com/biml.xsd";

        private VulcanCollection<AstAnnotationNode> _annotations;

        protected AstNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Annotations look up by tag, so node.Annotations["Tag"] finds the tagged annotation.
            _annotations = new VulcanCollection<AstAnnotationNode> { ParentItem = this, PropertyName = "Annotations", IndexerPropertyName = "Tag" };
        }

        [AstXNameBinding("Annotation", PropertyRole.Definition, SchemaType.Child, true)]
        public VulcanCollection<AstAnnotationNode> Annotations
        {
            get { return _annotations; }
        }

        /// <summary>
        /// Joins the text of every annotation of the given type, one per line, in document order.
        /// Returns an empty string when there is none.
        /// </summary>
        public string CombineAnnotations(AnnotationType annotationType)
        {
            return String.Join(Environment.NewLine, Annotations.Where(a => a.AnnotationType == annotationType).Select(a => a.Text));
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstNode"; }
        }

        /// <summary>
        /// Creates a node of the given Biml node type under the parent, or null for a type without
        /// the parent constructor every node type has.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new AstNode Instantiate(Type type, IFrameworkItem parentItem)
        {
            var constructorInfo = type == null ? null : type.GetConstructor(new[] { typeof(IFrameworkItem) });
            return constructorInfo == null ? null : constructorInfo.Invoke(new object[] { parentItem }) as AstNode;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return GetType().Name; }
        }

        public new XName GetXObjectName()
        {
            return XName.Get(this.GetSchemaLocalName(), BimlXmlNamespace);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string elementName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", elementName);

            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"" + BimlXmlNamespace + "\"");
            }

            // A node whose own text is its value keeps the text inline, as in
            // <Variable Name="A">1</Variable>, so the text reads back unchanged.
            string text = GetBimlText();
            if (text != null)
            {
                builder.Append(">" + UnencodedXml.EscapeXml(text));
                var childBuilder = new CulturedStringBuilder();
                if (GetBimlChildFragment(childBuilder, indentCount + 1))
                {
                    builder.AppendLine();
                    builder.Append(childBuilder.ToString());
                    builder.Append(indentCount, String.Empty);
                }

                builder.AppendLine("</{0}>", elementName);
                return;
            }

            // A node without child content closes itself.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");

                GetBimlChildFragment(builder, indentCount + 1);

                builder.AppendLine(indentCount, "</{0}>", elementName);
            }
        }

        /// <summary>
        /// The whole subtree as a Biml element that declares the Biml namespace.
        /// </summary>
        public string GetBiml()
        {
            var builder = new CulturedStringBuilder();
            GetBimlFragment(builder, 0, true);
            return builder.ToString().TrimEnd();
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            return EmitCollection(builder, indentCount, "Annotations", Annotations) || hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            return Annotations.Count > 0 || base.HasAnyBimlChildNodes();
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Annotations", context))
            {
                ParseCollection(child, Annotations, context, elementName => elementName == "Annotation" ? new AstAnnotationNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// The node's mapping takes its element's line and position, so what is reported on the
        /// node names the line of its element.
        /// </summary>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            XmlMapping = new XmlMapping(selfElement, XmlMapping.PropertyName, XmlMapping.FlowFile) { MappingProvider = this, Index = XmlMapping.Index, XmlElementName = XmlMapping.XmlElementName };
            base.ParseSelf(selfElement, context);
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            var list = base.DefinedAstNodes();

            // The framework base reaches here from its constructor, before the annotations exist.
            if (_annotations != null)
            {
                foreach (AstAnnotationNode item in _annotations)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstNode;
            return node != null && node.GetType() == GetType() && base.StructureEquals(value) && CollectionStructureEquals(Annotations, node.Annotations);
        }

        /// <summary>
        /// Every collection of a Biml node raises its changes here. Definitions that enter a
        /// collection take its property name and are entered into the symbol table; definitions
        /// that leave it are taken out again.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IReferenceableItem removedItem in e.OldItems.OfType<IReferenceableItem>())
                {
                    removedItem.Undefine();
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem newItem in e.NewItems.OfType<IFrameworkItem>())
                {
                    newItem.XmlMapping.PropertyName = propertyName;
                    newItem.ParentItem = this;

                    var referenceableItem = newItem as IReferenceableItem;
                    if (referenceableItem != null)
                    {
                        referenceableItem.DefineSymbol();
                    }
                }
            }

            VulcanOnCollectionPropertyChanged(propertyName, e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, propertyName, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        #region Helpers for the generated node types

        /// <summary>
        /// The node's own text content, for node types whose value is the element text; null for
        /// all others.
        /// </summary>
        protected virtual string GetBimlText()
        {
            return null;
        }

        /// <summary>
        /// The element's direct text, CDATA included. Child elements do not contribute; when
        /// there are any, the whitespace that lays them out is trimmed from the text.
        /// </summary>
        protected static string GetElementText(XElement element)
        {
            string text = String.Concat(element.Nodes().OfType<XText>().Select(t => t.Value));
            return element.HasElements ? text.Trim() : text;
        }

        /// <summary>
        /// Reads a list of plain values, one per child element's text; a text that does not
        /// convert to the item type is skipped.
        /// </summary>
        protected static void ParseValueList<T>(XElement listElement, IList<T> list)
        {
            foreach (XElement element in listElement.Elements())
            {
                object value;
                if (TryParseValue(typeof(T), GetElementText(element), out value))
                {
                    list.Add((T)value);
                }
            }
        }

        protected static bool EmitValueList<T>(CulturedStringBuilder builder, int indentCount, string wrapperName, string itemName, IList<T> list)
        {
            if (list.Count == 0)
            {
                return false;
            }

            builder.AppendLine(indentCount, "<" + wrapperName + ">");
            foreach (T item in list)
            {
                builder.AppendLine(indentCount + 1, "<" + itemName + ">" + UnencodedXml.EscapeXml(FormatValue(item)) + "</" + itemName + ">");
            }

            builder.AppendLine(indentCount, "</" + wrapperName + ">");
            return true;
        }

        protected static bool EmitTextElement(CulturedStringBuilder builder, int indentCount, string elementName, string text)
        {
            if (text == null)
            {
                return false;
            }

            builder.AppendLine(indentCount, "<" + elementName + ">" + UnencodedXml.EscapeXml(text) + "</" + elementName + ">");
            return true;
        }

        protected VulcanCollection<T> CreateCollection<T>(string propertyName)
        {
            return new VulcanCollection<T> { ParentItem = this, PropertyName = propertyName, IndexerPropertyName = typeof(INamedItem).IsAssignableFrom(typeof(T)) ? "Name" : null };
        }

        /// <summary>
        /// Stores a value property. Writes to a read-only node are dropped unless the global
        /// override is set; a real change raises the property change and tells the notification
        /// target. Every permitted write counts as supplied for the required-property check.
        /// </summary>
        protected void SetValue<T>(ref T field, T value, string propertyName, ref int setCount)
        {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
            {
                return;
            }

            setCount++;

            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                field = value;
                return;
            }

            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                T oldValue = field;
                field = value;
                VulcanOnPropertyChanged(propertyName, oldValue, field);
                OnNotificationTargetPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Stores a reference property, moving the reference record from the old target to the
        /// new one.
        /// </summary>
        protected void SetReference<T>(ref T field, T value, string propertyName, ref int setCount) where T : class, IReferenceableItem
        {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
            {
                return;
            }

            setCount++;

            if (field == value)
            {
                return;
            }

            T oldValue = field;
            if (oldValue != null)
            {
                oldValue.Unreference(this, propertyName);
            }

            field = value;

            if (field != null)
            {
                field.Reference(this, propertyName);
            }

            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                VulcanOnPropertyChanged(propertyName, oldValue, field);
                OnNotificationTargetPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Stores a child definition: the child is parented here, and a named child is entered
        /// into the symbol table in place of the old one.
        /// </summary>
        protected void SetChild<T>(ref T field, T value, string propertyName, ref int setCount) where T : AstNode
        {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
            {
                return;
            }

            setCount++;

            if (field == value)
            {
                return;
            }

            T oldValue = field;
            var oldReferenceable = oldValue as IReferenceableItem;
            if (oldReferenceable != null)
            {
                oldReferenceable.Undefine();
            }

            field = value;

            if (field != null)
            {
                field.ParentItem = this;
                field.XmlMapping.PropertyName = propertyName;
                var referenceable = field as IReferenceableItem;
                if (referenceable != null)
                {
                    referenceable.DefineSymbol();
                }
            }

            if (!VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                VulcanOnPropertyChanged(propertyName, oldValue, field);
                OnNotificationTargetPropertyChanged(propertyName);
            }
        }

        protected static bool IsElement(XElement element, string localName, ParserContext context)
        {
            return element.Name == XName.Get(localName, context.LanguageSettings.DefaultXmlNamespace);
        }

        /// <summary>
        /// Parses the items of a collection wrapper element. The factory gives the node for an
        /// element name, or null for an element this collection does not hold; those are
        /// skipped and take no index.
        /// </summary>
        protected void ParseCollection<T>(XElement listElement, VulcanCollection<T> collection, ParserContext context, Func<string, T> factory) where T : AstNode
        {
            int index = 0;

            foreach (XElement element in listElement.Elements())
            {
                if (element.Name.NamespaceName != context.LanguageSettings.DefaultXmlNamespace)
                {
                    continue;
                }

                T item = factory(element.Name.LocalName);
                if (item == null)
                {
                    continue;
                }

                item.BimlFile = context.BimlFile;
                item.XmlMapping.Index = index++;
                item.XmlMapping.PropertyName = collection.PropertyName;
                item.XmlMapping.FlowFile = context.BimlFile;
                item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                item.ParseInto(context.CreateSubContext(element, item));
                collection.Add(item);
            }
        }

        /// <summary>
        /// Parses a single child element into a new node, or returns null when the factory knows
        /// no node for the element.
        /// </summary>
        protected T ParseSingleton<T>(XElement element, string propertyName, ParserContext context, Func<string, T> factory) where T : AstNode
        {
            T item = factory(element.Name.LocalName);
            if (item == null)
            {
                return null;
            }

            item.BimlFile = context.BimlFile;
            item.XmlMapping.PropertyName = propertyName;
            item.XmlMapping.FlowFile = context.BimlFile;
            item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
            item.ParseInto(context.CreateSubContext(element, item));
            return item;
        }

        /// <summary>
        /// Queues a reference for the binder: the name in the attribute is resolved after the
        /// whole document is parsed, through BindReference.
        /// </summary>
        protected void AddUnboundReference(string propertyName, XAttribute attribute, ParserContext context)
        {
            var bindingItem = new BindingItem(propertyName, FriendlyTypeName, context.LanguageSettings.AddToHeadOfCollectionByDefault, context.DisableXObjectRebinding, attribute, this, context.BimlFile, 0, -1);
            context.UnboundReferences.Add(bindingItem);
            attribute.AddAnnotation(this);
            attribute.AddAnnotation(propertyName);
        }

        protected T LookupReference<T>(SymbolTable symbolTable, string value) where T : class
        {
            return symbolTable.ScopedSearch(value, this, typeof(T), false) as T;
        }

        /// <summary>
        /// Sets a property from its attribute and ties the attribute to the node and property. A
        /// text that does not convert leaves the property unset.
        /// </summary>
        protected void ParseAttributeValue<T>(XAttribute attribute, string propertyName, Action<T> setter)
        {
            T value;
            if (TryParseValue(attribute, out value))
            {
                setter(value);
            }

            attribute.AddAnnotation(this);
            attribute.AddAnnotation(propertyName);
        }

        /// <summary>
        /// Reads an attribute into a value of the property's type. Enumerations accept any of
        /// their member names; a text that does not convert leaves the property unset.
        /// </summary>
        protected static bool TryParseValue<T>(XAttribute attribute, out T value)
        {
            object parsed;
            if (TryParseValue(typeof(T), attribute.Value, out parsed))
            {
                value = (T)parsed;
                return true;
            }

            value = default(T);
            return false;
        }

        private static bool TryParseValue(Type type, string text, out object value)
        {
            value = null;
            Type underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
            {
                if (String.IsNullOrEmpty(text))
                {
                    return true;
                }

                type = underlyingType;
            }

            try
            {
                if (type == typeof(string))
                {
                    value = text;
                }
                else if (type.IsEnum)
                {
                    value = Enum.Parse(type, text.Replace(' ', ','), true);
                }
                else if (type == typeof(Guid))
                {
                    value = new Guid(text);
                }
                else if (type == typeof(TimeSpan))
                {
                    value = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                }
                else
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes an attribute unless the value is null or equals the property's default.
        /// </summary>
        protected static void EmitAttribute<T>(CulturedStringBuilder builder, string attributeName, T value, T defaultValue)
        {
            if (value == null || EqualityComparer<T>.Default.Equals(value, defaultValue))
            {
                return;
            }

            builder.Append(" " + attributeName + "=\"" + UnencodedXml.EscapeXmlAttribute(FormatValue(value)) + "\"");
        }

        protected static void EmitReferenceAttribute(CulturedStringBuilder builder, string attributeName, IReferenceableItem value)
        {
            if (value != null)
            {
                builder.Append(" " + attributeName + "=\"" + UnencodedXml.EscapeXmlAttribute(value.ScopedName ?? String.Empty) + "\"");
            }
        }

        private static string FormatValue(object value)
        {
            if (value is bool)
            {
                return ((bool)value) ? "true" : "false";
            }

            if (value is Enum)
            {
                // Flag combinations are written space-separated, as the parser reads them.
                return value.ToString().Replace(", ", " ");
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected static bool EmitChild(CulturedStringBuilder builder, int indentCount, AstNode child)
        {
            if (child == null)
            {
                return false;
            }

            child.GetBimlFragment(builder, indentCount, false);
            return true;
        }

        /// <summary>
        /// Writes a child inside a wrapper element named after its property, the form the parser
        /// reads for children that share their element names with other properties.
        /// </summary>
        protected static bool EmitWrappedChild(CulturedStringBuilder builder, int indentCount, string wrapperName, AstNode child)
        {
            if (child == null)
            {
                return false;
            }

            builder.AppendLine(indentCount, "<" + wrapperName + ">");
            EmitChild(builder, indentCount + 1, child);
            builder.AppendLine(indentCount, "</" + wrapperName + ">");
            return true;
        }

        /// <summary>
        /// Writes a non-empty collection inside its wrapper element.
        /// </summary>
        protected static bool EmitCollection<T>(CulturedStringBuilder builder, int indentCount, string wrapperName, VulcanCollection<T> collection) where T : AstNode
        {
            if (collection.Count == 0)
            {
                return false;
            }

            builder.AppendLine(indentCount, "<" + wrapperName + ">");
            foreach (T item in collection)
            {
                item.GetBimlFragment(builder, indentCount + 1, false);
            }

            builder.AppendLine(indentCount, "</" + wrapperName + ">");
            return true;
        }

        /// <summary>
        /// Writes one name-value pair of the node's JSON. A value equal to the property's default
        /// is written only when defaults are asked for, and a null only when nulls are.
        /// </summary>
        protected static void AppendJsonValue(StringBuilder builder, ref bool includeLeadingComma, bool camelCaseNames, bool includeDefaultValues, bool includeNullValues, string propertyName, object value, object defaultValue)
        {
            if (value == null ? !includeNullValues : (!includeDefaultValues && value.Equals(defaultValue)))
            {
                return;
            }

            string json;
            if (value == null)
            {
                json = "null";
            }
            else if (value is bool)
            {
                json = ((bool)value) ? "true" : "false";
            }
            else if (value is string || value is Enum || value is Guid || value is DateTime || value is TimeSpan)
            {
                json = "\"" + FormatValue(value).JsonEscape() + "\"";
            }
            else
            {
                json = Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, JsonName(propertyName, camelCaseNames), json);
            includeLeadingComma = true;
        }

        /// <summary>
        /// Writes a reference as the scoped name of the node it points to.
        /// </summary>
        protected static void AppendJsonReference(StringBuilder builder, ref bool includeLeadingComma, bool camelCaseNames, bool includeNullValues, string propertyName, IReferenceableItem value)
        {
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, true, includeNullValues, propertyName, value == null ? null : value.ScopedName, null);
        }

        protected static void AppendJsonChild(StringBuilder builder, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections, string propertyName, AstNode value)
        {
            if (value == null)
            {
                AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, true, includeNullValues, propertyName, null, null);
                return;
            }

            builder.AppendFormat("{0}\"{1}\": {{", includeLeadingComma ? "," : string.Empty, JsonName(propertyName, camelCaseNames));
            bool childLeadingComma = false;
            value.GetJson(builder, null, ref childLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            builder.Append("}");
            includeLeadingComma = true;
        }

        protected static void AppendJsonCollection(StringBuilder builder, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections, string propertyName, System.Collections.IEnumerable items)
        {
            var list = items.Cast<object>().ToList();
            if (list.Count == 0 && !includeEmptyCollections)
            {
                return;
            }

            builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, JsonName(propertyName, camelCaseNames));
            builder.AppendLine();
            if (list.OfType<IGetJsonProvider>().Count() == list.Count)
            {
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, list.Cast<IGetJsonProvider>());
            }
            else
            {
                // Plain values: one JSON string each.
                builder.Append(string.Join(",", list.Select(item => "\"" + FormatValue(item).JsonEscape() + "\"")));
            }

            builder.AppendLine("]");
            includeLeadingComma = true;
        }

        private static string JsonName(string propertyName, bool camelCaseNames)
        {
            return camelCaseNames ? char.ToLowerInvariant(propertyName[0]) + propertyName.Substring(1) : propertyName;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            return propertyName == "Annotations" ? Annotations : base.GetPropertyValue(propertyName);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Annotations", Annotations);
        }

        /// <summary>
        /// The copy of a reference: a referenced node that is copied along is replaced by its
        /// copy, any other keeps pointing at the original.
        /// </summary>
        protected static T DuplicateReference<T>(T value, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) where T : class
        {
            IFrameworkItem duplicate;
            var item = value as IFrameworkItem;
            return item != null && duplicateMapping.TryGetValue(item, out duplicate) ? (T)duplicate : value;
        }

        protected static T DuplicateChild<T>(T value, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) where T : AstNode
        {
            if (value == null)
            {
                return null;
            }

            var duplicate = (T)duplicateMapping[value];
            value.DuplicateInto(duplicate, duplicateMapping);
            return duplicate;
        }

        /// <summary>
        /// Each copy is added to the target collection before its own contents are copied into
        /// it.
        /// </summary>
        protected static void DuplicateCollection<T>(VulcanCollection<T> source, VulcanCollection<T> target, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) where T : AstNode
        {
            foreach (T item in source)
            {
                var duplicate = (T)duplicateMapping[item];
                target.Add(duplicate);
                item.DuplicateInto(duplicate, duplicateMapping);
            }
        }

        public override IFrameworkItem Duplicate()
        {
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Copies the node and everything it defines under the new parent. References between
        /// copied nodes point at the copies.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            DuplicateCollection(Annotations, ((AstNode)targetItem).Annotations, duplicateMapping);
        }

        /// <summary>
        /// Takes over the state of a node of the same type parsed elsewhere: the project engine's
        /// parse of one file, or the output of a RootMerge template. Each node type merges its own
        /// properties and collections in its MergeFrom; this level re-points the source's
        /// attributes at this node and merges the annotations. References still unbound on the
        /// source move to this node (the framework base), so the binder sets them here. A node type
        /// whose Validate asks whether a property was supplied takes the source's count with it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var element = XmlMapping.GetXObject() as XElement;
            if (element != null)
            {
                foreach (XAttribute attribute in element.Attributes().Where(a => a.Annotation<IFrameworkItem>() == frameworkItem))
                {
                    attribute.RemoveAnnotations<IFrameworkItem>();
                    attribute.AddAnnotation(this);
                }
            }

            var node = (AstNode)frameworkItem;
            if (this is IRootItem)
            {
                MergeCollection(Annotations, node.Annotations, node.BimlFile, false, unboundReferences, mergeBoundXObjects);
            }
            else
            {
                MergeCollection(Annotations, node.Annotations, unboundReferences, mergeBoundXObjects);
            }
        }

        /// <summary>
        /// The node that takes a source child's state: the current child when it has the source's
        /// type, otherwise a new node of that type under this node. Null when the source has none.
        /// </summary>
        protected T MergeChild<T>(T target, T source, UnboundReferences unboundReferences, bool mergeBoundXObjects) where T : AstNode
        {
            if (source == null)
            {
                return null;
            }

            if (target == null || target.GetType() != source.GetType())
            {
                target = (T)InstantiateForMerge(source.GetType(), this, source.BimlFile, ForceDisableIncrementalChangeTracking);
            }

            target.MergeFrom(source, unboundReferences, mergeBoundXObjects);
            return target;
        }

        protected void MergeCollection<T>(VulcanCollection<T> target, VulcanCollection<T> source, UnboundReferences unboundReferences, bool mergeBoundXObjects) where T : AstNode
        {
            // A node that merges another file's node of its name (as a RootMerge template's output
            // does) keeps its own items and takes only that file's.
            var sourceNode = source.ParentItem as AstNode;
            bool isOtherFile = sourceNode != null && sourceNode.BimlFile != null && BimlFile != null && sourceNode.BimlFile != BimlFile;
            MergeCollection(target, source, isOtherFile ? sourceNode.BimlFile : null, isOtherFile, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Brings a collection in line with the source's, in order: each source item merges into
        /// the item of its name (unnamed items in their order), which moves into its place; a name
        /// the collection does not have is inserted there, and the items no source item names are
        /// removed, their references from other files left to bind again by name. With a file,
        /// only that file's items take part and the others keep their places: a root collection
        /// holds the items of every file. With pairOtherFiles, a source item whose name that file
        /// does not have merges into another file's item of its scoped name (unnamed items into
        /// that file's unnamed ones in their order).
        /// </summary>
        protected void MergeCollection<T>(VulcanCollection<T> target, VulcanCollection<T> source, Ixvatro.Flow.FlowFramework.Files.BimlFile bimlFile, bool pairOtherFiles, UnboundReferences unboundReferences, bool mergeBoundXObjects) where T : AstNode
        {
            Func<int, bool> isFileItem = index => bimlFile == null || target[index].BimlFile == bimlFile;
            Func<int, int> skipOtherFiles = index =>
            {
                while (index < target.Count && !isFileItem(index))
                {
                    index++;
                }

                return index;
            };

            int targetIndex = skipOtherFiles(0);
            var paired = new HashSet<T>();
            foreach (T sourceItem in source)
            {
                string name = NameOf(sourceItem);
                int match = targetIndex;
                while (match < target.Count && !(isFileItem(match) && String.Equals(NameOf(target[match]), name, StringComparison.Ordinal)))
                {
                    match++;
                }

                T otherFileItem = match == target.Count && pairOtherFiles ? target.FirstOrDefault(item => item.BimlFile != bimlFile && !paired.Contains(item) && IsSameScopedName(item, sourceItem, unboundReferences)) : null;
                if (otherFileItem != null)
                {
                    T merged = MergeChild(otherFileItem, sourceItem, unboundReferences, mergeBoundXObjects);
                    if (merged != otherFileItem)
                    {
                        target[target.IndexOf(otherFileItem)] = merged;
                    }

                    paired.Add(merged);
                    continue;
                }

                if (match == target.Count)
                {
                    target.Insert(targetIndex, MergeChild(null, sourceItem, unboundReferences, mergeBoundXObjects));
                }
                else
                {
                    if (match != targetIndex)
                    {
                        target.Move(match, targetIndex);
                    }

                    T item = MergeChild(target[targetIndex], sourceItem, unboundReferences, mergeBoundXObjects);
                    if (item != target[targetIndex])
                    {
                        target[targetIndex] = item;
                    }
                }

                targetIndex = skipOtherFiles(targetIndex + 1);
            }

            while (targetIndex < target.Count)
            {
                foreach (BindingItem bindingItem in Transformer.RebindIncomingReferences(target[targetIndex]).Where(item => item.ParentItem.BimlFile != target[targetIndex].BimlFile && IsInTree(item.ParentItem)))
                {
                    bindingItem.BimlFile = bindingItem.ParentItem.BimlFile;
                    unboundReferences.Add(bindingItem);
                }

                target.RemoveAt(targetIndex);
                targetIndex = skipOtherFiles(targetIndex);
            }
        }

        /// <summary>
        /// Whether each node from the item up holds its place in its parent, up to a root: a node
        /// a merge removed still refers to what it referred to.
        /// </summary>
        private static bool IsInTree(IFrameworkItem item)
        {
            for (; item.ParentItem != null; item = item.ParentItem)
            {
                object value = item.ParentItem.GetPropertyValue(item.XmlMapping.PropertyName);
                var list = value as System.Collections.IList;
                if (list == null ? value != item : !list.Contains(item))
                {
                    return false;
                }
            }

            return item is IRootItem;
        }

        /// <summary>
        /// Whether a reference to the source item would find the item: both unnamed, or the same
        /// name under the same prefix (a table's schema, a schema's database), which the source
        /// takes from the text of its reference while that is still unbound.
        /// </summary>
        private static bool IsSameScopedName(AstNode item, AstNode sourceItem, UnboundReferences unboundReferences)
        {
            var namedItem = item as AstNamedNode;
            var namedSource = sourceItem as AstNamedNode;
            if (namedItem == null || namedSource == null || !String.Equals(namedItem.Name, namedSource.Name, StringComparison.Ordinal))
            {
                return namedItem == null && namedSource == null;
            }

            string prefix = namedSource.ScopedNamePrefix ?? unboundReferences[sourceItem]
                .Where(bindingItem => item.GetPropertyValue(bindingItem.PropertyName) is IReferenceableItem reference && reference.ScopedName == namedItem.ScopedNamePrefix)
                .Select(bindingItem => bindingItem.XValue).FirstOrDefault();
            return String.Equals(prefix, namedItem.ScopedNamePrefix, StringComparison.Ordinal);
        }

        private static string NameOf(AstNode node)
        {
            var namedItem = node as INamedItem;
            return namedItem == null ? null : namedItem.Name;
        }

        /// <summary>
        /// Writes a change back into the element the node was parsed from: a property through the
        /// node type's EmitXmlForProperty, a collection change here for every collection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action)
        {
            base.EmitXmlForAction(action);
            var collectionAction = action as Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction;
            if (collectionAction == null)
            {
                EmitXmlForProperty(action.PropertyName, -1);
                return;
            }

            XElement element = GetMappedElement();
            var collection = GetPropertyValue(action.PropertyName) as System.Collections.IList;
            if (element == null || !(collection is IEnumerable<AstNode>))
            {
                return;
            }

            XElement listElement = element.Element(XName.Get(action.PropertyName, BimlXmlNamespace));
            switch (collectionAction.ActionType)
            {
                case Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionAdd:
                    listElement = XmlEmitter.GetListElement(XmlMapping, BimlFile, action.PropertyName, BimlXmlNamespace, collection.Count, collectionAction.NewItems.Count);
                    for (int i = 0; i < collectionAction.NewItems.Count; i++)
                    {
                        AddItemXml(listElement, collectionAction.NewStartingIndex + i, (AstNode)collection[collectionAction.NewStartingIndex + i], action.PropertyName);
                    }

                    break;
                case Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionRemove:
                    for (int i = 0; i < collectionAction.OldItems.Count; i++)
                    {
                        RemoveXml(XmlEmitter.GetTargetCollectionXElement(listElement, collectionAction.OldStartingIndex, true));
                    }

                    if (collection.Count == 0)
                    {
                        RemoveXml(listElement);
                    }

                    break;
                case Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionClear:
                    RemoveXml(listElement);
                    break;
                case Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionMove:
                    RemoveXml(XmlEmitter.GetTargetCollectionXElement(listElement, collectionAction.OldStartingIndex, true));
                    AddItemXml(listElement, collectionAction.NewStartingIndex, (AstNode)collection[collectionAction.NewStartingIndex], action.PropertyName);
                    break;
                case Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.CollectionReplace:
                    EmitXmlForProperty(action.PropertyName, collectionAction.NewStartingIndex);
                    break;
            }
        }

        /// <summary>
        /// The item of a collection at the index is written again in its place; the node types
        /// write their other properties after this.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            XElement element = GetMappedElement();
            var collection = GetPropertyValue(propertyName) as System.Collections.IList;
            if (element != null && collection is IEnumerable<AstNode> && index >= 0 && index < collection.Count)
            {
                XElement listElement = element.Element(XName.Get(propertyName, BimlXmlNamespace));
                RemoveXml(XmlEmitter.GetTargetCollectionXElement(listElement, index, true));
                AddItemXml(listElement, index, (AstNode)collection[index], propertyName);
            }
        }

        /// <summary>
        /// The element the node was parsed from, once its mapping is complete; null before that
        /// or for a node without markup.
        /// </summary>
        private XElement GetMappedElement()
        {
            return XmlMapping.IsMappingComplete ? XmlMapping.GetXObject() as XElement : null;
        }

        /// <summary>
        /// The node's Biml as an element of the Biml namespace, indented for its place.
        /// </summary>
        private static XElement RenderXml(AstNode node, int indentCount)
        {
            var builder = new CulturedStringBuilder();
            node.GetBimlFragment(builder, indentCount, true);
            XElement element = XElement.Parse(builder.ToString().Trim(), LoadOptions.PreserveWhitespace);
            element.Attribute("xmlns")?.Remove();
            return element;
        }

        private void AddItemXml(XElement listElement, int index, AstNode item, string propertyName)
        {
            if (listElement == null)
            {
                return;
            }

            XElement targetElement = XmlEmitter.GetTargetCollectionXElement(listElement, index, false);
            int indentCount = targetElement != null ? XmlEmitter.GetLeftIndexCount(targetElement) : XmlEmitter.GetLeftIndexCount(listElement) + 1;
            XElement newElement = RenderXml(item, indentCount);
            if (targetElement == null)
            {
                listElement.Add(new XText(CulturedStringBuilder.GetIndent(indentCount, listElement.Value)), newElement, new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount - 1)));
            }
            else if (index == 0)
            {
                targetElement.AddBeforeSelf(newElement, new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)));
            }
            else
            {
                targetElement.AddAfterSelf(new XText(Environment.NewLine + CulturedStringBuilder.GetIndent(indentCount)), newElement);
            }

            item.XmlMapping = new XmlMapping(newElement, propertyName, BimlFile);
        }

        /// <summary>
        /// Removes an element with the whitespace that leads to it.
        /// </summary>
        private static void RemoveXml(XElement element)
        {
            if (element == null)
            {
                return;
            }

            var whitespace = element.PreviousNode as XText;
            while (whitespace != null && String.IsNullOrWhiteSpace(whitespace.Value))
            {
                var previous = whitespace.PreviousNode as XText;
                whitespace.Remove();
                whitespace = previous;
            }

            element.Remove();
        }

        /// <summary>
        /// Puts a property's element in place of the old one (removing it when there is no new
        /// one), or after the last child when there was none.
        /// </summary>
        private static void ReplaceXml(XElement element, XElement oldElement, XElement newElement)
        {
            if (oldElement != null && newElement != null)
            {
                oldElement.ReplaceWith(newElement);
            }
            else if (oldElement != null)
            {
                RemoveXml(oldElement);
            }
            else if (newElement != null)
            {
                bool usesTabSpacing = XmlEmitter.UsesTabSpacing(element);
                XElement lastElement = element.Elements().LastOrDefault();
                if (lastElement != null)
                {
                    lastElement.AddAfterSelf(XmlEmitter.GetLeftPadding(lastElement, 0, true, usesTabSpacing), newElement);
                }
                else
                {
                    element.Add(XmlEmitter.GetLeftPadding(element, 1, true, usesTabSpacing), newElement, XmlEmitter.GetLeftPadding(element, 0, true, usesTabSpacing));
                }
            }
        }

        /// <summary>
        /// The helpers below write one property of a node type back into its element when the
        /// property named is the changed one. An attribute or element is removed for a null value.
        /// </summary>
        protected void EmitAttributeXml(string changedPropertyName, string propertyName, object value)
        {
            EmitAttributeXml(changedPropertyName, propertyName, propertyName, value);
        }

        protected void EmitAttributeXml(string changedPropertyName, string propertyName, string attributeName, object value)
        {
            XElement element = changedPropertyName == propertyName ? GetMappedElement() : null;
            if (element != null)
            {
                element.SetAttributeValue(attributeName, value == null ? null : FormatValue(value));
            }
        }

        protected void EmitReferenceXml(string changedPropertyName, string propertyName, string attributeName, IReferenceableItem value)
        {
            EmitAttributeXml(changedPropertyName, propertyName, attributeName, value == null ? null : value.ScopedName);
        }

        /// <summary>
        /// A child is found among the elements by the element names its property binds.
        /// </summary>
        protected void EmitChildXml(string changedPropertyName, string propertyName, AstNode child)
        {
            XElement element = changedPropertyName == propertyName ? GetMappedElement() : null;
            if (element != null)
            {
                var names = GetType().GetProperties().Where(p => p.Name == propertyName).SelectMany(p => p.GetCustomAttributes(typeof(AstXNameBindingAttribute), true).Cast<AstXNameBindingAttribute>()).Select(b => XName.Get(b.Name, BimlXmlNamespace)).ToList();
                ReplaceXml(element, element.Elements().FirstOrDefault(e => names.Contains(e.Name)), child == null ? null : RenderXml(child, XmlEmitter.GetLeftIndexCount(element) + 1));
            }
        }

        protected void EmitWrappedChildXml(string changedPropertyName, string propertyName, AstNode child)
        {
            XElement element = changedPropertyName == propertyName ? GetMappedElement() : null;
            if (element != null)
            {
                XName wrapperName = XName.Get(propertyName, BimlXmlNamespace);
                ReplaceXml(element, element.Element(wrapperName), child == null ? null : new XElement(wrapperName, RenderXml(child, XmlEmitter.GetLeftIndexCount(element) + 1)));
            }
        }

        protected void EmitTextElementXml(string changedPropertyName, string propertyName, string text)
        {
            XElement element = changedPropertyName == propertyName ? GetMappedElement() : null;
            if (element != null)
            {
                XName name = XName.Get(propertyName, BimlXmlNamespace);
                ReplaceXml(element, element.Element(name), text == null ? null : new XElement(name, text));
            }
        }

        protected void EmitValueListXml<T>(string changedPropertyName, string propertyName, string itemName, IList<T> list)
        {
            XElement element = changedPropertyName == propertyName ? GetMappedElement() : null;
            if (element != null)
            {
                XName name = XName.Get(propertyName, BimlXmlNamespace);
                ReplaceXml(element, element.Element(name), list.Count == 0 ? null : new XElement(name, list.Select(item => new XElement(XName.Get(itemName, BimlXmlNamespace), FormatValue(item)))));
            }
        }

        /// <summary>
        /// The node's own text, for node types whose value is the element text.
        /// </summary>
        protected void EmitTextXml(string changedPropertyName, string propertyName, string text)
        {
            XElement element = changedPropertyName == propertyName ? GetMappedElement() : null;
            if (element != null)
            {
                XmlEmitter.ReplaceDirectChildText(element, text ?? String.Empty);
            }
        }

        protected void ReportRequired(ValidationReporter validationReporter, string propertyName)
        {
            validationReporter.Report(
                this,
                propertyName,
                Severity.Error,
                ValidationCode.ErrorRequiredPropertyNotSpecified,
                "Required property '" + propertyName + "' was not supplied for '" + this.ItemLabel + "'.",
                "Supply a value for '" + propertyName + "'.");
        }

        protected static bool ReferenceStructureEquals(IReferenceableItem left, IReferenceableItem right)
        {
            if (left == null || right == null)
            {
                return left == right;
            }

            return left.ScopedName == right.ScopedName;
        }

        protected static bool ChildStructureEquals(AstNode left, AstNode right)
        {
            if (left == null || right == null)
            {
                return left == right;
            }

            return left.StructureEquals(right);
        }

        protected static bool CollectionStructureEquals<T>(IList<T> left, IList<T> right) where T : AstNode
        {
            if (left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                if (!ChildStructureEquals(left[i], right[i]))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
