using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model
{
    /// <summary>
    /// Base of the pipeline (dataflow) nodes: an id, a name and a description, written as the id,
    /// name and description attributes. The numeric id is written only for the formats before 2012,
    /// which identify pipeline objects by number; later formats use ref ids instead. Pipeline objects
    /// are referenceable: the pipeline's symbol table holds them by scoped name.
    /// </summary>
    public abstract class NamedItem : AstNode, IReferenceableItem
    {
        private readonly Dictionary<string, string> _defaultValues = new Dictionary<string, string>();
        private readonly HashSet<FrameworkItemReference> _references = new HashSet<FrameworkItemReference>();

        /// <summary>
        /// The target version decides the id rule; from 2012 on an empty description is a default
        /// and is not written.
        /// </summary>
        protected NamedItem(IFrameworkItem parentItem, Context context) : base(parentItem)
        {
            TargetSsisVersion = context?.SsisVersion;
            if (!EmitsNumericId)
            {
                DefaultValues["Description"] = string.Empty;
            }
        }

        /// <summary>
        /// Without a context (parsing, duplication) the 2012 rules apply.
        /// </summary>
        protected NamedItem(IFrameworkItem parentItem) : this(parentItem, null)
        {
        }

        #region Properties

        /// <summary>
        /// The SSIS version the node is written for, or null when it was made without a context.
        /// </summary>
        protected SsisVersion? TargetSsisVersion { get; }

        /// <summary>
        /// True for the formats before 2012, which carry numeric ids and lineage ids.
        /// </summary>
        protected bool EmitsNumericId => TargetSsisVersion.HasValue && TargetSsisVersion.Value < ModelIteration.Denali;

        /// <summary>
        /// The numeric id of the pipeline object (formats before 2012).
        /// </summary>
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Attribute values (keyed by property name) that are left out when the property holds them.
        /// </summary>
        public Dictionary<string, string> DefaultValues => _defaultValues;

        #endregion

        #region Symbols and references

        /// <summary>
        /// The name prefixed with the scoped name of the enclosing scope boundary, if any.
        /// </summary>
        public string ScopedName
        {
            get
            {
                IScopeBoundary scopeBoundary = ScopeBoundary;
                return scopeBoundary == null ? Name : string.Format(CultureInfo.InvariantCulture, "{0}.{1}", scopeBoundary.ScopedName, Name);
            }
        }

        public string ScopedNamePrefix => ScopeBoundary?.ScopedName;

        public HashSet<FrameworkItemReference> References => _references;

        public int ReferenceCount => _references.Count;

        public event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

        public event EventHandler<VulcanPropertyChangedEventArgs> ItemLabelChanged;

        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

        public event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;

        public bool Reference(IFrameworkItem frameworkItem, string propertyName)
        {
            _references.Add(new FrameworkItemReference(frameworkItem, propertyName, this));
            return true;
        }

        public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
        {
            return _references.RemoveWhere(item => item.ReferencingItem == frameworkItem && item.PropertyName == propertyName) > 0;
        }

        public bool Unreference(IFrameworkItem frameworkItem)
        {
            return _references.RemoveWhere(item => item.ReferencingItem == frameworkItem) > 0;
        }

        /// <summary>
        /// The enclosing scope boundary was renamed: this item's scoped name changes with it.
        /// </summary>
        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            string suffix = "." + Name;
            ScopedNameChanged?.Invoke(this, new VulcanPropertyChangedEventArgs("ScopedName", oldScopedName + suffix, newScopedName + suffix));
        }

        public void NotifyScopeBoundaryItemLabelChanged(string oldItemLabel, string newItemLabel)
        {
            ItemLabelChanged?.Invoke(this, new VulcanPropertyChangedEventArgs("ItemLabel", oldItemLabel, newItemLabel));
        }

        /// <summary>
        /// Enters the item in the symbol table of the nearest symbol table provider (the pipeline).
        /// False when there is none.
        /// </summary>
        public bool DefineSymbol()
        {
            if (SymbolTableProvider?.SymbolTable == null)
            {
                return false;
            }

            SymbolTableProvider.SymbolTable.Add(this);
            return true;
        }

        /// <summary>
        /// Removes the item from the symbol table it was entered in. False when there is none.
        /// </summary>
        public bool Undefine()
        {
            return SymbolTableProvider?.SymbolTable != null && SymbolTableProvider.SymbolTable.Remove(this);
        }

        #endregion

        #region Type information

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            switch (input)
            {
                case "id":
                    return typeof(NamedItem).GetProperty("ID");
                case "name":
                    return typeof(NamedItem).GetProperty("Name");
                case "description":
                    return typeof(NamedItem).GetProperty("Description");
                default:
                    return AstNode.GetReflectionInfoFromXmlParsePath(input);
            }
        }

        public static new object GetDefaultValue(string propertyName)
        {
            return AstNode.GetDefaultValue(propertyName);
        }

        public static new T GetDefaultValue<T>(string propertyName)
        {
            return (T)GetDefaultValue(propertyName);
        }

        public override bool StructureEquals(object value)
        {
            return value is NamedItem other && other.GetType() == GetType() && other.ID == ID && other.Name == Name && other.Description == Description;
        }

        #endregion

        #region Parsing

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == XName.Get("id"))
            {
                ID = int.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            else if (attribute.Name == XName.Get("name"))
            {
                Name = attribute.Value;
            }
            else if (attribute.Name == XName.Get("description"))
            {
                Description = attribute.Value;
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }

        #endregion

        #region Biml Serialization

        /// <summary>
        /// Writes the DTSX element with its attributes and children, in the same shape as the other
        /// pipeline nodes.
        /// </summary>
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string localName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", localName);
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
            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            if (EmitsNumericId)
            {
                builder.Append(" id=\"{0}\"", ID.ToString(CultureInfo.InvariantCulture));
            }

            if (Name != null && !IsDefault("Name", Name))
            {
                builder.Append(" name=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Name));
            }

            if (Description != null && !IsDefault("Description", Description))
            {
                builder.Append(" description=\"{0}\"", UnencodedXml.EscapeXmlAttribute(Description));
            }
        }

        /// <summary>
        /// True when a default is registered for the property and the value text equals it.
        /// </summary>
        protected bool IsDefault(string propertyName, string value)
        {
            return DefaultValues.TryGetValue(propertyName, out string defaultValue) && defaultValue == value;
        }

        #endregion
    }
}
