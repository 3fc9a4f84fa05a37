/*
 * Models a workflow node that owns two ordered child lists, Phase items and IRFlowVector items,
 * and moves them between XML markup, the in-memory tree, JSON text and duplicate trees. ParseChild
 * builds the children from XML and the GetBimlFragment methods write them back in the same Phases
 * and IRFlowVectors wrapper layout. Collection change events keep each child's XML mapping name
 * current, define or undefine Phase symbols, and pass the change on to
 * PropertyChangeNotificationTarget. Duplication is two-pass: a symbol-table call first fills a
 * source-to-copy mapping, then DuplicateInto walks the tree and adds the mapped copies into the
 * new parent's collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow
{
    public class PhaseWorkflow : NamedCoreFrameworkItem, IScopeBoundary, IReferenceableItem, IFrameworkItem, INotifyPropertyChanged, IXObjectMappingProvider, IValidationInfo, IDataErrorInfo, INamedItem, IScopedNameIndexable
    {
        /// <summary>
        /// Created once by InitializeAstNode and never reassigned, so the Phases getter returns the
        /// same collection instance for the object's lifetime.
        /// </summary>
        private VulcanCollection<Phase> _phases;
        private VulcanCollection<IRFlowVector> _iRFlowVectors;
        /// <summary>
        /// Backing value for IsInBrokenLiveBimlScript; it is only stored and reported, and nothing
        /// else in this type reads it.
        /// </summary>
        private bool _isInBrokenLiveBimlScript;

		public PhaseWorkflow(IFrameworkItem parentItem)
			: base(parentItem)
		{
			// Runs after the base constructor, so any base code that reaches _phases or
			// _iRFlowVectors before this point sees null.
			InitializeAstNode();
		}

		[AstXNameBinding("Phase", PropertyRole.Definition, SchemaType.Child, true)]
		public VulcanCollection<Phase> Phases
		{
			get { return _phases; }
		}

		[AstXNameBinding("IRFlowVector", PropertyRole.Definition, SchemaType.Child, true)]
		public VulcanCollection<IRFlowVector> IRFlowVectors
		{
			get { return _iRFlowVectors; }
		}

		#region ProjectBaseItem Overrides

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName)
		{
			// Property names are matched exactly and case-sensitively; any other name, including a
			// differently cased one, falls through to the base lookup.
			if (propertyName == "Phases")
			{
				return Phases;
			}
			if (propertyName == "IRFlowVectors")
			{
				return IRFlowVectors;
			}
			return base.GetPropertyValue(propertyName);
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// The two checks are independent ifs, and the base notification runs after whichever
			// handler matched, so a collection change is handled here before the base sees it.
			if (propertyName == "Phases")
			{
				_phases_CollectionChanged(sender, e);
			}
			if (propertyName == "IRFlowVectors")
			{
				_iRFlowVectors_CollectionChanged(sender, e);
			}
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}

		private void _phases_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// A Replace event runs both blocks: the old items are undefined before the new ones
			// are defined. Reset and Move events skip both blocks and are only forwarded.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove ||
				e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				// Each removed element must implement IReferenceableItem, or the foreach cast
				// throws InvalidCastException.
				foreach (IReferenceableItem removedItem in e.OldItems)
				{
					removedItem.Undefine();
				}
			}
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
				e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (IReferenceableItem newItem in e.NewItems)
				{
					((IXObjectMappingProvider)newItem).XmlMapping.PropertyName = "Phases";
					newItem.DefineSymbol();
				}
			}
			VulcanOnCollectionPropertyChanged("Phases", e);


			if ( PropertyChangeNotificationTarget != null )
			{
				// Forwards the change upward with this object as sender, so a listening parent
				// sees the Phases change come from this workflow.
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged( this, "Phases", e );
			}

		}

		private void _iRFlowVectors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// IRFlowVectors only have their mapping name set; unlike Phases, no symbol is defined
			// or undefined when they are added or removed.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
				e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (IFrameworkItem newItem in e.NewItems)
				{
					newItem.XmlMapping.PropertyName = "IRFlowVectors";
				}
			}
			VulcanOnCollectionPropertyChanged("IRFlowVectors", e);


			if ( PropertyChangeNotificationTarget != null )
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged( this, "IRFlowVectors", e );
			}

		}

		#endregion ProjectBaseItem Overrides

		#region XFrameworkItem Item Overrides

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			// Copying in place is not offered; this method always throws, and the Duplicate
			// overloads are the type's way to produce a copy.
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}

		#endregion XFrameworkItem Item Overrides

		private void InitializeAstNode()
		{
			// ImportedScopeChildren starts empty here and has a private setter, so only this type
			// can replace the collection.
			ImportedScopeChildren = new VulcanCollection<IReferenceableItem>();
			// Setting ParentItem and PropertyName ties each collection to this workflow under the
			// names used by the change handlers and the XML mapping.
			_phases = new VulcanCollection<Phase>
			              {
			                  ParentItem = this,
			                  PropertyName = "Phases"
			              };
			_iRFlowVectors = new VulcanCollection<IRFlowVector>
			              {
			                  ParentItem = this,
			                  PropertyName = "IRFlowVectors"
			              };

		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
		public override bool IsInBrokenLiveBimlScript
		{
			get { return _isInBrokenLiveBimlScript; }
			set
			{
				// Equal assignments are ignored, so no change event is raised when the value does
				// not change.
				if (_isInBrokenLiveBimlScript != value)
				{
					bool originalValue = _isInBrokenLiveBimlScript;
					_isInBrokenLiveBimlScript = value;
					VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", originalValue, _isInBrokenLiveBimlScript);
					if (PropertyChangeNotificationTarget != null)
					{
						// A change to this flag is also reported as a TemplateIcon16 change, so
						// listeners that show that property refresh it.
						PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateIcon16"));
					}
				}
			}
		}

        /// <summary>
        /// Returns a new list each call: the base nodes first, then every Phase in order, then
        /// every IRFlowVector in order.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            // The null checks cover calls made before InitializeAstNode has created the
            // collections.
            if (_phases != null)
            {
                foreach (IFrameworkItem node in _phases)
                {
                    nodes.Add(node);
                }
            }
            if (_iRFlowVectors != null)
            {
                foreach (IFrameworkItem node in _iRFlowVectors)
                {
                    nodes.Add(node);
                }
            }
            return nodes;
        }

        public override string GetSchemaLocalName()
        {
			// An element under the PhaseWorkflows property, or one with no mapped property name,
			// is written as PhaseWorkflow; any other mapping lets the base choose the name.
			if (XmlMapping.PropertyName == "PhaseWorkflows" || XmlMapping.PropertyName == null)
			{
				return "PhaseWorkflow";
			}
            return base.GetSchemaLocalName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
			// Binding for this item is limited to a single boundary, the inherited ScopeBoundary.
			return new List<IScopeBoundary> { ScopeBoundary };		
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

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with a target for this item and its defined descendants; the
            // lookups below rely on those entries existing, and a missing key throws
            // KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base members are copied before the type check, so a target of the wrong type still
            // receives the base copy before the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(PhaseWorkflow).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            PhaseWorkflow duplicatedObject = (PhaseWorkflow) targetItem;

            foreach (Phase set in Phases)
            {
                // Each child copy is taken from the prepared mapping, added to the target
                // collection, and only then filled recursively, so the copy already has its place
                // when its own children are copied.
                IFrameworkItem duplicatedItem = duplicateMapping[set];					
                duplicatedObject.Phases.Add((Phase) duplicatedItem);
                set.DuplicateInto(duplicatedItem, duplicateMapping);
            }				
            foreach (IRFlowVector set in IRFlowVectors)
            {
                IFrameworkItem duplicatedItem = duplicateMapping[set];					
                duplicatedObject.IRFlowVectors.Add((IRFlowVector) duplicatedItem);
                set.DuplicateInto(duplicatedItem, duplicateMapping);
            }				


        }

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			// Creates an empty shell with the same XML property and element names and no children;
			// DuplicateInto later fills its collections from the mapping.
			return new PhaseWorkflow ( parentItem ) { XmlMapping = 
			{
				 PropertyName = XmlMapping.PropertyName,
				 XmlElementName = XmlMapping.XmlElementName 
			} };
		}


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Base properties are written first; includeLeadingComma is passed by ref so each
            // writer knows whether a comma must come before its own property.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // An empty Phases list is skipped unless includeEmptyCollections is set. For example,
            // with no phases and includeEmptyCollections false, nothing is written and
            // includeLeadingComma keeps the value the base left.
            if (includeEmptyCollections || (Phases.Count > 0))
            {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "phases" : "Phases");
                builder.AppendLine();
                // Set before the items are written so that the IRFlowVectors property, if written
                // next, is prefixed with a comma.
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, Phases);
                builder.AppendLine("]");
            }
            if (includeEmptyCollections || (IRFlowVectors.Count > 0))
            {
                builder.AppendFormat("{0}\"{1}\": [", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "iRFlowVectors" : "IRFlowVectors");
                builder.AppendLine();
                includeLeadingComma = true;
                JsonEmitter.ProcessJsonPropertyList(builder, false, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, IRFlowVectors);
                builder.AppendLine("]");
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Splits at the first slash. For example, "Phases/Phase/Name" gives scopingProperty
            // "Phases" and parsePath "Phase/Name", which splits again into "Phase" and "Name" and
            // is passed on to Phase.GetReflectionInfoFromXmlParsePath.
            int lastIndexOfTarget = input.IndexOf("/", StringComparison.Ordinal);
            if (lastIndexOfTarget < 0)
            {
                // A path without a slash resolves only to one of this type's two collection
                // properties; "Phases" returns the Phases PropertyInfo.
                if (input == "Phases")
                {
                    return typeof(PhaseWorkflow).GetProperty("Phases");
                }
                if (input == "IRFlowVectors")
                {
                    return typeof(PhaseWorkflow).GetProperty("IRFlowVectors");
                }
            }
            else
            {
                string scopingProperty = input.Substring(0, lastIndexOfTarget);
                string parsePath = input.Substring(lastIndexOfTarget + 1);
                if (scopingProperty == "Phases")
                {
                    int lastIndex = parsePath.IndexOf("/", StringComparison.Ordinal);
                    if (lastIndex < 0)
                    {
                        // "Phases/Phase" with nothing after it names the element type itself, so
                        // the Phase type is returned as the attribute provider.
                        if (parsePath == "Phase")
                        {
                            return typeof (Phase);
                        }
                    }
                    else
                    {
                        scopingProperty = parsePath.Substring(0, lastIndex);
                        parsePath = parsePath.Substring(lastIndex + 1);
                        if (scopingProperty == "Phase")
                        {
                            return Phase.GetReflectionInfoFromXmlParsePath(parsePath);
                        }
                    }
                    
                }
                if (scopingProperty == "IRFlowVectors")
                {
                    int lastIndex = parsePath.IndexOf("/", StringComparison.Ordinal);
                    if (lastIndex < 0)
                    {
                        if (parsePath == "IRFlowVector")
                        {
                            return typeof (IRFlowVector);
                        }
                    }
                    else
                    {
                        scopingProperty = parsePath.Substring(0, lastIndex);
                        parsePath = parsePath.Substring(lastIndex + 1);
                        if (scopingProperty == "IRFlowVector")
                        {
                            return IRFlowVector.GetReflectionInfoFromXmlParsePath(parsePath);
                        }
                    }
                    
                }
            }

            // Any path not matched above, including unknown prefixes, is resolved by the base type
            // using the full original input.
            return NamedCoreFrameworkItem.GetReflectionInfoFromXmlParsePath(input);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // The only parent property this type declares is
            // PhaseWorkflowConfiguration.PhaseWorkflows.
            return new List<PropertyInfo> {typeof (PhaseWorkflowConfiguration).GetProperty("PhaseWorkflows")};
        }

        /// <summary>
        /// Determines if this instance and the specified object are structurually equivalent. 
        /// </summary>
        /// <param name="value">The object to compare with this instance.</param>
        /// <returns><c>true</c> if the instances are structurually equivalent; otherwise, <c>false</c>.</returns>
        public override bool StructureEquals(object value)
        {
            PhaseWorkflow castValue = value as PhaseWorkflow;
            // Returns false for null or for a value that is not a PhaseWorkflow, before any member
            // is compared.
            return castValue != null && StructureEquals(castValue);
        }

        private bool StructureEquals(PhaseWorkflow value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }
            // Lists of different lengths are unequal at once; equal lengths are then compared
            // position by position, so the same children in a different order do not match.
            if (Phases.Count != value.Phases.Count)
            {
                return false;
            }
            for (int i = 0; i < Phases.Count; i++)
            {
                // Entries for which != is false are accepted without a deep check; otherwise a
                // null left entry fails, and a non-null one must match structurally.
                if (Phases[i] != value.Phases[i])
                {
                    if (Phases[i] == null || !Phases[i].StructureEquals(value.Phases[i]))
                    {
                        return false;
                    }
                }
            }
            if (IRFlowVectors.Count != value.IRFlowVectors.Count)
            {
                return false;
            }
            for (int i = 0; i < IRFlowVectors.Count; i++)
            {
                if (IRFlowVectors[i] != value.IRFlowVectors[i])
                {
                    if (IRFlowVectors[i] == null || !IRFlowVectors[i].StructureEquals(value.IRFlowVectors[i]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static string FriendlyTypeNameStatic { get { return "PhaseWorkflow"; } }
			    
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> returnItems = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            returnItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
				// Base references come first, followed by every Phase's and then every
				// IRFlowVector's references, each gathered recursively.
				foreach (Phase set in Phases)
				{
					returnItems.AddRange(set.GetAllItemsReferencedByDefinedSuccessors());
				}			
				foreach (IRFlowVector set in IRFlowVectors)
				{
					returnItems.AddRange(set.GetAllItemsReferencedByDefinedSuccessors());
				}			

            return returnItems;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren { get; private set; }

        #region BIML Parser

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Only elements in the language's default namespace are recognised; a wrapper or item
            // in any other namespace is not matched here.
            if (child.Name == XName.Get("IRFlowVectors", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The index counts matching items only, so
                // <IRFlowVectors><IRFlowVector/><Other/><IRFlowVector/></IRFlowVectors> gives
                // indexes 0 and 1 and skips the Other element.
                int index = 0;
                foreach (XElement item in child.Elements())
                {
                    if (item.Name == XName.Get("IRFlowVector", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        IRFlowVector nextObject = new IRFlowVector(this) { BimlFile = context.BimlFile };
                        nextObject.XmlMapping.Index = index++;
                        nextObject.XmlMapping.PropertyName = "IRFlowVectors";
                        nextObject.XmlMapping.FlowFile = context.BimlFile;
                        nextObject.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        // Each child parses in its own sub-context built from its element and
                        // itself, and is added to the collection only after ParseInto returns.
                        ParserContext localContext = context.CreateSubContext(item, nextObject);
                        nextObject.ParseInto(localContext);
                        IRFlowVectors.Add(nextObject);
                    }
                }
            }
            else if (child.Name == XName.Get("Phases", context.LanguageSettings.DefaultXmlNamespace))
            {
                int index = 0;
                foreach (XElement item in child.Elements())
                {
                    if (item.Name == XName.Get("Phase", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        Phase nextObject = new Phase(this) { BimlFile = context.BimlFile };
                        nextObject.XmlMapping.Index = index++;
                        nextObject.XmlMapping.PropertyName = "Phases";
                        nextObject.XmlMapping.FlowFile = context.BimlFile;
                        nextObject.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext localContext = context.CreateSubContext(item, nextObject);
                        nextObject.ParseInto(localContext);
                        Phases.Add(nextObject);
                    }
                }
            }
            else
            {
                // Anything that is neither wrapper element is left to the base parser.
                base.ParseChild(child, context);
            }
        }

        #endregion

        #region Property default values

        public new static object GetDefaultValue(string propertyName)
		{
            // This type adds no defaults of its own; every property name is resolved by the base
            // type.
            return NamedCoreFrameworkItem.GetDefaultValue(propertyName);
		}

		public static new T GetDefaultValue<T>(string propertyName)
		{
			// The cast throws InvalidCastException when the stored default is of another type, and
			// unboxing a null default to a non-nullable value type throws NullReferenceException.
			return (T)GetDefaultValue(propertyName);
		}

		#endregion

        #region BimlSerialization

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {			
			string schemaLocalName = GetSchemaLocalName();
			builder.Append(indentCount, "<{0}", schemaLocalName);
			GetBimlAttributeFragment(builder);
            // Only the outer call may add the namespace attribute; children are always written
            // with includeDefaultNamespace false.
            if (includeDefaultNamespace)
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"");
			// With no children from this type or the base, the element is closed in place, for
			// example <PhaseWorkflow ... />, and no closing tag is written.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}
			builder.AppendLine(">");
			GetBimlChildFragment(builder, indentCount + 1);
			builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
        }

		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			// Base children are written first, then Phases, then IRFlowVectors, and the result is
			// true if any of the three wrote something.
			bool wroteChildren = base.GetBimlChildFragment(builder, indentCount);
			// An empty collection writes no wrapper element, so an empty Phases list leaves no
			// <Phases> tag in the output.
			if (Phases.Count > 0 )
			{
					wroteChildren = true;
                    builder.AppendLine(indentCount, "<Phases>");
                    foreach (Phase childNode in Phases)
					{
						childNode.GetBimlFragment(builder, indentCount + 1, false);
					}
                    builder.AppendLine(indentCount, "</Phases>");
				}			
			if (IRFlowVectors.Count > 0 )
			{
					wroteChildren = true;
                    builder.AppendLine(indentCount, "<IRFlowVectors>");
                    foreach (IRFlowVector childNode in IRFlowVectors)
					{
						childNode.GetBimlFragment(builder, indentCount + 1, false);
					}
                    builder.AppendLine(indentCount, "</IRFlowVectors>");
				}			

			return wroteChildren;
		}

		protected override bool HasAnyBimlChildNodes()
		{
			// Must agree with GetBimlChildFragment: if this returned true while no children were
			// written, GetBimlFragment would emit an open and close tag with nothing between them.
			return (
                    Phases.Count > 0 ||
                    IRFlowVectors.Count > 0 ||
				base.HasAnyBimlChildNodes());
		}

        #endregion

        #region IFrameworkItem Members

        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // The explicit interface member forwards to the base implementation, so calls made
            // through IFrameworkItem act the same as calls on the base type.
            base.ForceNotifyPropertyChanged(propertyName);
        }
        #endregion

    }
}
