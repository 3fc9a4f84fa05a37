/*
 * Models a group of external metadata columns as an AST node: a string IsUsed property and an
 * owned, ordered collection of ExternalMetadataColumn children. Parsing fills these from Biml XML:
 * the isUsed attribute goes through the IsUsed setter, and each externalMetadataColumn element
 * becomes a child that is parsed first and then added to Columns. Adding a column or removing one
 * defines or undefines its symbol and raises change notifications. GetBimlFragment writes the node
 * back out as Biml and leaves out isUsed when it matches the per-version default held in
 * DefaultValues. Duplication maps source to copy through the symbol table and then fills the
 * copies, while copy, merge and incremental emission always throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;


namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    public partial class ExternalMetadataColumns : AstNode
    {
        /// <summary>
        /// Backing value of IsUsed. Null means unset, which is also the value IsUsedDefaultValue
        /// reports.
        /// </summary>
        private string _isUsed;
        /// <summary>
        /// Becomes true only when a setter call actually changes the stored value. It is never
        /// reset to false.
        /// </summary>
        private bool _isIsUsedExplicitlySet;
        /// <summary>
        /// Counts every setter call that passes the read-only check, including calls that assign
        /// the value already stored.
        /// </summary>
        private int _countSetIsUsed;
        /// <summary>
        /// Created by InitializeAstNode, which both constructors call, so it is non-null once
        /// construction finishes.
        /// </summary>
        private VulcanCollection<ExternalMetadataColumn> _columns;
        /// <summary>
        /// Maps a property name to the string form whose value is not written to Biml. It stays
        /// empty if neither constructor populates it.
        /// </summary>
        private readonly Dictionary<string, string> _defaultValues = new Dictionary<string, string>();
        
        /// <summary>
        /// Defaults are registered only for SSIS 2012 or later. Under an older version the
        /// dictionary stays empty, so GetBimlAttributeFragment always writes isUsed.
        /// </summary>
        public ExternalMetadataColumns(IFrameworkItem parentItem, IR.Context context) : base(parentItem)
        {
            InitializeAstNode();
            if(context.SsisVersion >= SsisVersion.Ssis2012)
            {
                PopulateDefaultValues(SsisVersion.Ssis2012);
            }
        }
        
        /// <summary>
        /// Always registers the SSIS 2012 defaults. DuplicateHusk uses this constructor, so
        /// duplicates get those defaults whatever version the source was built for.
        /// </summary>
        public ExternalMetadataColumns(IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
            PopulateDefaultValues(SsisVersion.Ssis2012);
        }
        
        /// <summary>
        /// Dictionary.Add throws if "IsUsed" is already present, so this must run at most once per
        /// instance. Each constructor calls it at most once.
        /// </summary>
        private void PopulateDefaultValues(SsisVersion ssisVersion)
        {
            DefaultValues.Add("IsUsed", Utility.ConvertValue(false, ssisVersion));
        }
        
        
        
        
        /// <summary>
        /// Dictionary containing values that will not be emited into BimL for a certain SsisVersion.
        /// </summary>
        public Dictionary<string, string> DefaultValues
        {
            get
            {
                return _defaultValues;
            }
        }
        

        /// <summary>
        /// "IsUsed" AST Class Property
        /// </summary>
        [AstXNameBinding("isUsed", PropertyRole.Default, SchemaType.String, false)]

        public string IsUsed
        {
            get
            {
                return this._isUsed;
            }
            set
            {
                // On a read-only node the assignment is silently dropped unless the global
                // override is set, and the set counter is left unchanged.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly) return;
                this._countSetIsUsed++;
                // With change infrastructure disabled, the value is stored and the explicit flag
                // is set on a real change, but no events are raised.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                  if (this._isUsed != value)
                  {
                      this._isIsUsedExplicitlySet = true;
                  }
                  this._isUsed = value;
                  return;
                }
                // Ordinal string equality: assigning the current value raises nothing and leaves
                // the explicit flag alone.
                if (this._isUsed == value) return;
                string oldValue = this._isUsed;
                this._isUsed = value;
                this._isIsUsedExplicitlySet = true;

                // The node's own change event is raised first. The optional notification target is
                // told afterwards.
                VulcanOnPropertyChanged("IsUsed", oldValue, this._isUsed);    
                if (this.PropertyChangeNotificationTarget != null)
                {
                    this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsUsed"));
                }  
            }
        }

        /// <summary>
        /// "ExternalMetadataColumns" AST Class Collection Property
        /// </summary>
        [AstXNameBinding("externalMetadataColumn", PropertyRole.Default, SchemaType.Collection, true)]
        public VulcanCollection<ExternalMetadataColumn> Columns
        {
            get
            {
                return this._columns;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(String propertyName)
        {
            // Looks up a property by its CLR name. Any other name, including the schema spelling
            // "isUsed", is passed to the base class.
            switch (propertyName)
            {
                case "IsUsed":
                    return this.IsUsed;
                case "Columns":
                    return this.Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, String propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Column changes are handled here before the base class sees the notification, so
            // symbols are already updated when base processing runs.
            switch (propertyName)
            {
                case "Columns":
                    this._columns_CollectionChanged(sender, e);
                    break;
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        private void _columns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Remove and Replace undefine the outgoing items. For Replace this happens before the
            // incoming items are defined. Other actions such as Move or Reset touch no symbols.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
            foreach (ExternalMetadataColumn oldItem in e.OldItems)
                {
                oldItem.Undefine();
                }
            }
            
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
            // Each added item is tagged as belonging to the Columns property before its symbol is
            // defined.
            foreach (ExternalMetadataColumn newItem in e.NewItems)
                {
                newItem.XmlMapping.PropertyName = "Columns";
                newItem.DefineSymbol();
                }
            }
            
            // Notifications go out after symbol maintenance, so listeners see the collection with
            // its symbols already updated.
            this.VulcanOnCollectionPropertyChanged("Columns", e);
            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this,"Columns", e);
            }
        }

        /// <summary>
        /// Copies all relevant Package State from the provided IFrameworkItem to this object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying, merging and both incremental-emission methods below always throw, so
            // callers must use Duplicate instead.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        
        /// <summary>
        /// Merges all relevant, set Package State from the provided IFrameworkItem to this object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Emits the XML associated with the provided action and its descendant actions.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Emits the XML associated with the indicated property to the FlowFile
        /// which created it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(String propertyName, Int32 index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        private void InitializeAstNode()
        {
            // The collection records this node as its parent and "Columns" as its property name.
            this._columns = new VulcanCollection<ExternalMetadataColumn>()
            {
                 ParentItem = this, PropertyName = "Columns"
             };
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Returns a new list holding the base class's nodes followed by the columns in
            // collection order. The columns themselves are not descended into.
            VulcanCollection<IFrameworkItem> astNodes = new VulcanCollection<IFrameworkItem>();
            astNodes.AddRange(base.DefinedAstNodes());
            
            if (this._columns != null)
            {
                foreach (var item in this._columns)
                {
                    astNodes.Add(item);
                }
            }
            
            return astNodes;
        }
        
        public override System.String GetSchemaLocalName()
        {
            // The element name "externalMetadataColumns" is used only when the node is mapped
            // under a property of that name. Otherwise the base class picks the name.
            if (XmlMapping.PropertyName == @"ExternalMetadataColumns")
            {
                return @"externalMetadataColumns";
            }
            return base.GetSchemaLocalName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Exposes exactly one binding scope, this node's own ScopeBoundary.
            return new List<IScopeBoundary>{ScopeBoundary};
        }
        
        /// <summary>
        /// Each shorter overload funnels into the four-argument Duplicate, supplying the current
        /// parent or a new, empty mapping.
        /// </summary>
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

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with source-to-copy pairs. The lookups below require an entry
            // for this node and for each column, or they throw KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base state is copied before the target's type is checked, so a wrong target can
            // be partly written before the ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            
            if ((targetItem == null) || (!(typeof(ExternalMetadataColumns).IsAssignableFrom(targetItem.GetType()))))
            {
                throw new ArgumentException(@"Provided target node is not of the correct type.");
            }
            
            ExternalMetadataColumns item = (ExternalMetadataColumns) targetItem;
            
            // Goes through the target's setter, so a read-only target ignores it and a changed
            // value raises change events on the target.
            item.IsUsed = this.IsUsed;
            

            // Each column copy is taken from the mapping, added to the target's collection, and
            // only then filled in, so it sits in the collection while DuplicateInto runs.
            foreach (ExternalMetadataColumn columnsItem in this.Columns)
            {
                IFrameworkItem duplicatedColumnsItem = duplicateMapping[columnsItem];
                item.Columns.Add((ExternalMetadataColumn) duplicatedColumnsItem);
                columnsItem.DuplicateInto(duplicatedColumnsItem, duplicateMapping);
            }
            
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk keeps only the XML mapping. IsUsed is null and Columns is empty until
            // DuplicateInto fills them.
            return new ExternalMetadataColumns(parentItem)
            {
                XmlMapping =
                {
                    PropertyName =  XmlMapping.PropertyName,
                    XmlElementName = XmlMapping.XmlElementName
                }
            };
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(String input)
        {
            // Only single-segment paths are matched here. "isUsed" uses the schema spelling and
            // "Columns" the property name, so "IsUsed" or "externalMetadataColumn" fall through to
            // AstNode.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {

            	if (input == @"isUsed")
            	{
            		return typeof(ExternalMetadataColumns).GetProperty(@"IsUsed");
            	}
            
            	if (input == @"Columns")
            	{
            		return typeof(ExternalMetadataColumns).GetProperty(@"Columns");
            	}
            
            }
            
            return AstNode.GetReflectionInfoFromXmlParsePath(input);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // No parent properties are listed for this type, so the result is always empty.
            return new List<PropertyInfo>() {
            };
        }

        public override bool StructureEquals(object value)
        {
            // A null value or any other type yields false without comparing anything.
            ExternalMetadataColumns structureCompare = value as ExternalMetadataColumns;
            return (structureCompare != null && this.StructureEquals(structureCompare));
        }

        private bool StructureEquals(ExternalMetadataColumns value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }
            
            
            // Ordinal string comparison, with two nulls counting as equal.
            if (this.IsUsed != value.IsUsed)
            {
                return false;
            }
            

            // Columns must match in count and in order. Identical references, including two nulls,
            // are skipped. A null on this side facing a non-null returns false, and otherwise the
            // column's own StructureEquals decides.
            if (this.Columns.Count != value.Columns.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Columns.Count; ++i)
            {
                if (this.Columns[i] == value.Columns[i])
                {
                    continue;
                }
                
                if ((this.Columns[i] == null) || (!(this.Columns[i].StructureEquals(value.Columns[i]))))
                {
                    return false;
                }
            }
            
            return true;
        }

        
        /// <summary>
        /// Type name that does not depend on an instance. FriendlyTypeName returns the same string.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return @"ExternalMetadataColumns";
            }
        }
        
        
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        
        
        
        
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // The base class's references come first, then each column's references in collection
            // order.
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> references = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            references.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
        
            foreach(ExternalMetadataColumn item in Columns)
            {
                references.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
            
            return references;
        }
        /// <summary>
        /// Parses a XAttribute that has been mapped to the closest property this AstNode.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Matches only an unqualified isUsed attribute. The value goes through the setter, so
            // read-only rules and change events apply. The attribute is annotated with this node
            // and the property name.
            if (attribute.Name == (XName)@"isUsed")
            {
                IsUsed = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation(@"IsUsed");
                return;
            }
            
            base.ParseAttribute(attribute, context);
        }
        
        /// <summary>
        /// Parses a XElement that has been mapped to the closest property this AstNode.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The element must be in the language's default XML namespace. The child gets its
            // file, mapping and tracking setting before parsing and is added only afterwards, so
            // its symbol is defined with its contents already parsed.
            if (child.Name == XName.Get(@"externalMetadataColumn", context.LanguageSettings.DefaultXmlNamespace))
            {
                var childNode = new ExternalMetadataColumn(this);
                childNode.BimlFile = context.BimlFile;
                childNode.XmlMapping.PropertyName = @"Columns";
                childNode.XmlMapping.FlowFile = context.BimlFile;
                childNode.ForceDisableIncrementalChangeTracking =
                    context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext childContext = context.CreateSubContext(child, childNode);
                childNode.ParseInto(childContext);
                Columns.Add(childNode);
                return;
            }
            
            
            
            base.ParseChild(child, context);
        }        
        /// <summary>
        /// The schema default for IsUsed is null. This is separate from the per-version string in
        /// DefaultValues, which only controls emission.
        /// </summary>
        public static string IsUsedDefaultValue
        {
            get
            {
                return null;
            }
        }
        
        /// <summary>
        /// Property names other than "IsUsed" go to AstNode's defaults.
        /// </summary>
        public static object GetDefaultValue(string propertyName)
        {
        	if (propertyName == @"IsUsed")
        	{
        		return IsUsedDefaultValue;
        	}
        
            return AstNode.GetDefaultValue(propertyName);
        }
        
        public static T GetDefaultValue<T>(string propertyName)
        {
            // Plain cast: for "IsUsed" the value is null, so T must be a reference or nullable
            // type, and a mismatched T throws.
            return (T) GetDefaultValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // The same name opens and closes the element. A node without child nodes is written as
            // a single self-closing tag.
            var schemaLocalName = GetSchemaLocalName();
            builder.Append(indentCount, @"<{0}", schemaLocalName);
            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                // The namespace declaration comes after the attributes, and only when the caller
                // asks for it. Children are always written without it.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(@" />");
                return;
            }
            
            builder.AppendLine(@">");
            
            GetBimlChildFragment(builder, indentCount + 1);
            
            builder.AppendLine(indentCount, @"</{0}>", schemaLocalName);
        }
        
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            
            string defaultValueAsString;

            // isUsed is written unless a default exists and IsUsed is null or equals that default.
            // For example, with default D, IsUsed "D" or null is omitted and "E" is written. With
            // no defaults, a null IsUsed writes isUsed="".
            if(DefaultValues == null || DefaultValues.Count == 0 || !DefaultValues.TryGetValue("IsUsed", out defaultValueAsString) || (IsUsed != null && defaultValueAsString != IsUsed.ToString()))
            {
                builder.Append(" isUsed=\"{0}\"", UnencodedXml.EscapeXmlAttribute(IsUsed == null ? String.Empty : IsUsed.ToString()));
            }
            
        }
        
        
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base class's children are written first, then each column at the same indent
            // without a namespace. The result is true whatever was written.
            base.GetBimlChildFragment(builder, indentCount);
            
            if(Columns.Count > 0)
            {
                foreach (ExternalMetadataColumn item in Columns)
                {
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }
            
            return true;
        }
        protected override bool HasAnyBimlChildNodes()
        {
            // Decides between a self-closing tag and an open/close pair in GetBimlFragment.
            return
            Columns.Count > 0  ||  base.HasAnyBimlChildNodes();
        }
    }    
}
