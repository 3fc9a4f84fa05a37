using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Common;
using System.Reflection;
using System.Collections.Specialized;
using Ixvatro.Utility.EventListener;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;

#pragma warning restore 0436
#pragma warning disable 0108
#pragma warning disable 1591
#pragma warning disable 1570

namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages
{
	#region Precompiled AST Items

	/// <summary>
	/// Abstract base for every item in the precompiled assembly package model. It owns the parent
	/// link, owning file, scope boundary and Guid, keeps per-property validation counts for data
	/// binding, and holds strong references to weak event listeners. Parsing, binding, JSON and
	/// Biml output are hooks that derived types override.
	/// </summary>
	[AstDoNotEmitXmlSchemaType]
	public abstract class BspcapItem
		: VulcanNotifyPropertyChanged
		, IBindableItem
		, IXObjectMappingProvider
		, IFrameworkItem
		, IPropertyChangeNotificationTarget
		, IVulcanCollectionParent
		, IGetJsonProvider
	{
		#region Private Fields

		private BimlFile _bimlFile;
		private IFrameworkItem _parentItem;
		private IScopeBoundary _scopeBoundary;
		private Dictionary<string, Dictionary<Severity, int>> _errorDictionary;

		private int _errorCount;

		private int _warningCount;

		private int _messageCount;

		private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parseableChangedListeners;
		private List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>> _scopeBoundaryChangedListeners;
		private List<WeakEventListener<IFlowFileChanged, EventArgs>> _parsePendingChangedListeners;
		private List<WeakEventListener<IFlowFileChanged, EventArgs>> _fromTemplateChangedListeners;

		#endregion

		#region Protected Fields

		protected bool IsScopeImported;

		#endregion

		/// <summary>
		/// AstNode constructor
		/// </summary>
		protected BspcapItem(IFrameworkItem parentItem)
			: base()
		{
			// Initialize
			InitializeAstNode();

			// Setup the GetBiml method for error reporting and BimlFile.
			XmlMapping = new XmlMapping(this, null, -1);

			// Set the parent leaf
			ParentItem = parentItem;

			// The owning file is copied from the parent only at construction. Later changes to
			// ParentItem leave BimlFile as it is.
			if (parentItem != null)
				BimlFile = parentItem.BimlFile;
		}

		/// <summary>
		/// This event is raised whenever the ScopeBoundary property value is changed.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected void OnScopeBoundaryChanged(IScopeBoundary oldValue, IScopeBoundary newValue)
		{
			// The handler is copied to a local so that an unsubscribe between the null test and
			// the call cannot leave a null delegate to invoke.
			EventHandler<VulcanPropertyChangedEventArgs> temp = ScopeBoundaryChanged;

			if (temp != null)
			{
				temp(this, new VulcanPropertyChangedEventArgs("ScopeBoundary", oldValue, newValue));
			}
		}

		/// <summary>
		/// Notifies the owner (specified by the PropertyChangeNotificationTarget property) that
		/// the specified property has changed.
		/// </summary>
		/// <param name="propertyName">The name of the property that has changed.</param>
		protected void OnNotificationTargetPropertyChanged(string propertyName)
		{
			// With no notification target set, this is a no-op.
			if (PropertyChangeNotificationTarget != null)
				PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Auto Generated

		public void PreviewRebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
		{
		}

		public void RebindReplacementToCollection(IEnumerable<IFrameworkItem> newItems)
		{
		}

		public void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths)
		{
		}

		public void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections, bool automaticallyCreatePaths)
		{
		}

		public void EnsureUserDefinedItemsArePopulatedForDuplication(IFrameworkItem currentDefinedNode)
		{
		}

		/// <summary>
		/// Generates the Biml fragment for this node, including the default namespace when this node is a root item.
		/// </summary>
		/// <returns>The Biml fragment with trailing whitespace removed.</returns>
		public string GetBiml()
		{
			var builder = new CulturedStringBuilder();

			// Only root items receive the default namespace declaration.
			GetBimlFragment(builder, 0, this is IRootItem);

			// TrimEnd removes the line break written by the final AppendLine. EmitAllXml keeps it
			// and never adds the namespace.
			return builder.ToString().TrimEnd();
		}

		/// <summary>
		/// The GUID is a unique identifier for each AstNode.  It is primarily used by the parsing
		/// infrastructure to uniquely identify each AstNode in the context of the XObject representation.
		/// XObjects are tokenized snippets of XML that are used to persist the live/model object graph
		/// (i.e. AstNodes in our terminology).
		/// </summary>
		public Guid Guid
		{
			get;
			private set;
		}

		/// <summary>
		/// This event is raised every time the ScopeBoundary property value is changed.  The new value
		/// can be accessed via the ScopeBoundary property and the old value is available via the old value
		/// parameter on the event arg.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public event EventHandler<VulcanPropertyChangedEventArgs> ScopeBoundaryChanged;

		/// <summary>
		/// This implements a low level notification mechanism that is used in various
		/// scenarios to notify an external component (typically one of the framework WPF
		/// controls) that a given property has changed.  Please note that this contract
		/// does not deal with 'nested' AstNode property changes.  Consequently,
		/// it is not expected to be a common replacement to tracking VulcanPropertyChanged
		/// events on an AstNode hierarchy.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates whether this node is read-only because its file is not parseable, has a pending parse
		/// or is generated from a template.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override bool IsAstNodeReadOnly
		{
			get
			{
				// A node without a file, or one whose file exists only in memory, is never
				// read-only. Otherwise it is read-only if the file is unparseable, has a pending
				// parse, or has a template.
				return BimlFile != null && !BimlFile.IsInMemoryOnly && (!BimlFile.IsParseable || BimlFile.IsParsePending || BimlFile.HasTemplate);
			}
		}

		/// <summary>
		/// Attempt to retrieve the current value of the named property.  This is useful for implementing
		/// low level functionality such as the Source.Properties infrastructure.
		/// </summary>
		/// <param name="propertyName">The (unqualified) name of the property to retrieve.</param>
		/// <returns>The current property value or null if the named property could not be found.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual object GetPropertyValue(string propertyName)
		{
			switch (propertyName)
			{

				default:
					return null;
			}
		}

		/// <summary>
		/// This method replicates a limited subset of the VulcanNotifyPropertyChanged event observing infrastructure
		/// useful for wrapper classes (primarily ValueWrapper&lt;T&gt;, EnumerationWrapper&lt;T&gt; and
		/// EnumerationWrapper variants).
		/// </summary>
		/// <param name="sender">The object on which the notification occurs - for efficiency, this is not compared with any expected sender, therefore, it should only be invoked with an object that is fixed for a given change notifier.</param>
		/// <param name="e">The event specifying the new value for the property that is changing.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{

				default:
					break;
			}
		}

		/// <summary>
		/// This method replicates a limited subset of the VulcanNotifyPropertyChanged event observing infrastructure
		/// useful for wrapper classes (primarily VulcanCollectionWrapper&lt;T&gt; and EnumerationCollectionWrapper&lt;T&gt;).
		/// </summary>
		/// <param name="sender">The object on which the notification occurs - for efficiency, this is not compared with any expected sender, therefore, it should only be invoked with an object that is fixed for a given change notifier.</param>
		/// <param name="propertyName">The notification parameters.</param>
		/// <param name="e">The event specifying the collection change that is occurring.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// This is a virtual method to allow code generation by nodes that derive from this type.
		/// </summary>
		/// <param name="frameworkItem">The object to copy to from this.</param>
		/// <param name="unboundReferences">The (optional) reference resolution collection.  This 
		/// can be set to null, in which case unbound references will not be collected and audited.</param>
		/// <exception cref="NotImplementedException">This specific class is not interactive,
		/// so copy semantics are not well defined.  Consequently, copying a non-interactive
		/// framework node is not supported.</exception>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}

		/// <summary>
		/// This is a virtual method to allow code generation by nodes that derive from this type.
		/// </summary>
		/// <param name="frameworkItem">The object to merge data from.</param>
		/// <param name="unboundReferences">The (optional) reference resolution collection.  This 
		/// can be set to null, in which case unbound references will not be collected and audited.</param>
		/// <param name="mergeBoundXObjects">When set to true, this will cause all XObjects corresponding to
		/// bound references to be merged as well (in addition to unbound references).</param>
		/// <exception cref="NotImplementedException">This specific class is not interactive,
		/// so merging is not well defined.  Consequently, merging a non-interactive
		/// framework node is not supported.</exception>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}

		/// <summary>
		/// This is a virtual method to allow code generation by nodes that derive from this type.
		/// </summary>
		/// <param name="action">The action to emit XML for.</param>
		/// <exception cref="NotImplementedException">Incremental XML emission is not supported
		/// in non-interactive languages.  In general, XML emission processes should support a
		/// language and fall back to a non-incremental model where the language does not support
		/// the incremental model.</exception>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void EmitXmlForAction(AstEnginePropertyAction action)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}

		/// <summary>
		/// This is a virtual method to allow code generation by nodes that derive from this type.
		/// </summary>
		/// <param name="propertyName">The name of the property to emit XML for.</param>
		/// <param name="index">The collection index if the property is a collection that should have a single element emitted.
		/// A value of -1 indicates that the entire property (including all collection elements) should be emitted.</param>
		/// <exception cref="NotImplementedException">Incremental XML emission is not supported
		/// in non-interactive languages.  In general, XML emission processes should support a
		/// language and fall back to a non-incremental model where the language does not support
		/// the incremental model.</exception>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void EmitXmlForProperty(string propertyName, int index)
		{
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}

		#region Instantiation Infrastructure

		private void InitializeAstNode()
		{
			UserDefinedItems = new List<IFrameworkItem>();

			// Set the unique ID of this Ast node.
			Guid = Guid.NewGuid();
		}

		/// <summary>Creates an instance of a given AstNode type.</summary>
		/// <param name="type">Type to instantiate.</param>
		/// <param name="parentItem">Root construction parameter.</param>
		/// <returns>The created instance.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static BspcapItem Instantiate(Type type, IFrameworkItem parentItem)
		{
			// Known types are constructed directly. Any other type needs a public constructor
			// taking a single IFrameworkItem, otherwise null is returned.
			if (type == typeof(BscapTemplateFileEntrySettings)) return new BscapTemplateFileEntrySettings(parentItem);
			if (type == typeof(NamedBspcapItem)) return new NamedBspcapItem(parentItem);
			if (type == typeof(BspcapAssembly)) return new BspcapAssembly(parentItem);
			if (type == typeof(BspcapTemplateFileEntry)) return new BspcapTemplateFileEntry(parentItem);
			if (type == typeof(BspcapCodeFileEntry)) return new BspcapCodeFileEntry(parentItem);
			if (type == typeof(BspcapDynamicObjectCodeFileEntry)) return new BspcapDynamicObjectCodeFileEntry(parentItem);
			if (type == typeof(BspcapRoot)) return new BspcapRoot(parentItem);

			ConstructorInfo objectConstructor = type.GetConstructor(new Type[] { typeof(IFrameworkItem) });

			if (objectConstructor != null)
			{
				object[] parameters = { parentItem };
				// The cast throws if the type is not a BspcapItem. Exceptions thrown inside the
				// constructor arrive wrapped in TargetInvocationException.
				return (BspcapItem)objectConstructor.Invoke(parameters);
			}

			return null;
		}

		/// <summary>Creates an instance of a given AstNode type.</summary>
		/// <param name="type">Type to instantiate.</param>
		/// <param name="parentItem">Root construction parameter.</param>
		/// <param name="bimlFile">Optional parameter used to nominate the owning file.</param>
		/// <param name="forceDisableIncrementalChangeTracking">Disables incremental change tracking for the resulting instance.
		/// In general, once an object tracks a given change, this cannot be disabled.  In cases, objects can be selectively
		/// ignored via session specific tracking mechanisms, but in all cases the object is instantiated, potentially
		/// loaded fully and may participate in the transformation and emission process meaning that it still incurs a
		/// significant performance penalty.  Because incremental change tracking is almost always more expensive than a full,
		/// non-incremental Biml analysis pass, identifying situations in which incremental change tracking should be disabled
		/// can create a performance advantage.  The intended use of this ability is that it is disabled in a controlled way
		/// for objects where it is known to be universally incompatible due to the encapsulated callee mentioned in the previous
		/// paragraph.  In general, so long as this flag value can be determined prior to object instantiation, this should
		/// not be required, however, it is necessary to accommodate usage scenarios where a Loader or Merger is not used to
		/// load the respective content and consequently an object needs instantiation outside of this scope.</param>
		/// <returns>The created instance.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected static BspcapItem InstantiateForMerge(Type type, IFrameworkItem parentItem, BimlFile bimlFile, bool forceDisableIncrementalChangeTracking)
		{
			var node = Instantiate(type, parentItem);

			if (node != null)
			{
				// This flag is applied even when no file is given, so it holds for every node
				// returned from here.
				node.ForceDisableIncrementalChangeTracking = forceDisableIncrementalChangeTracking;

				if (bimlFile != null)
				{
					if (!bimlFile.SupportIncrementalXmlEmission)
					{
						// Disable backing XML scheme
						node.XmlMapping.XPath = null;
					}

					node.BimlFile = bimlFile;

					var emittableNode = node as IEmittableAstNode;

					if (emittableNode != null)
					{
						// Source documents emit their nodes; Include and Exclude documents do not.
						// Any other document type throws after the node has been constructed, and
						// the node is not returned.
						switch (bimlFile.EmitType)
						{
							case XmlIRDocumentType.Source:
								emittableNode.Emit = true;
								break;
							case XmlIRDocumentType.Include:
							case XmlIRDocumentType.Exclude:
								emittableNode.Emit = false;
								break;
							default:
								throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Document Type {0} is not supported.", bimlFile.EmitType));
						}
					}
				}
			}

			return node;
		}
		#endregion // Instantiation Infrastructure

		/// <summary>
		/// This method serves as the root entry point for validation infrastructure.  Generally, the way in which
		/// validation is implemented is to redefine CustomValidate on specific AstNode types in order to implement
		/// validation behavior specific to that AstNode.  The point of this virtual method is to allow aspect based
		/// overrides that are not directly applicable to CustomValidate (but could be in a more complicated world).
		/// </summary>
		/// <param name="validationReporter">The validation reporter receiving events from this validation.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void Validate(ValidationReporter validationReporter)
		{
		}

		/// <summary>
		/// This method can be redefined on specific AstNode types to implement validation behavior specific to that AstNode.
		/// </summary>
		/// <param name="validationReporter">The validation reporter receiving events from this validation.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void CustomValidate(ValidationReporter validationReporter)
		{
		}

		/// <summary>
		/// Enumerate the collection of children used to define this node.  This is a very useful
		/// method for dealing with AstNode semantics in various semantic engines.
		/// </summary>
		/// <returns>The collection of children defining this node as an Enumeration.</returns>
		public virtual VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			// A new collection is built on every call, so callers can modify the result without
			// touching UserDefinedItems.
			VulcanCollection<IFrameworkItem> result = new VulcanCollection<IFrameworkItem>();

			foreach (var node in UserDefinedItems)
				result.Add(node);

			return result;
		}

		/// <summary>
		/// This method is used to retrieve the fully qualified element name in the Biml
		/// XML for the current AstNode (and derived nodes).  E.g. 'BimlConnections'.  It
		/// is often useful to constrain this value further by appending additional identifying
		/// attributes in order to distinguish different AstNode with  a common representation.
		/// </summary>
		/// <returns>The node signature.</returns>
		public virtual string GetSchemaLocalName()
		{
			// This is the base local name; derived types override it to supply their element name.
			return "AstNode";
		}

		/// <summary>
		/// This is an abstract virtual method that is used to enumerate scope boundaries for a given AstNode type.
		/// Generally, this method is not needed other than for pathalogical scoping semantic processes such as those
		/// defined for ILSource and Command expressions.
		/// </summary>
		/// <returns>The collection of scope boundaries defined by this AstNode (typically, there will be exactly one).</returns>
		public virtual IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
			// This always returns one element, which is null when no scope boundary was found
			// above the node.
			return new List<IScopeBoundary> { ScopeBoundary };
		}

		#endregion

		#region Deep Copy Infrastructure

		/// <summary>
		/// This method instructs the AstNode to duplicate itself and optionally add itself to the parent
		/// if one has been specified.  Because this is an abstract implementation, this method cannot be
		/// used to invoke a deep copy.  This method is usually made abstract to prevent misunderstanding
		/// as to whether it would trigger a deep copy.  It cannot, but exists to allow for duplication of
		/// AstNode base types in which the derived type may not be a known or able to be emitted module
		/// and therefore this method would be required so that the local copy of the transform does not
		/// need to be aware of an AstNode type that may not be known at the time the copy of the transform
		/// that avoids modification of the model during the emission process is constructed.  For safety,
		/// that method throws an exception to align with this method signature and is usually a hint that
		/// the resigning partial class method has not been written for the type in question.
		/// </summary>
		/// <returns>The duplicated node if the duplication was successful; null otherwise.</returns>
		public virtual IFrameworkItem Duplicate()
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		/// <summary>
		/// This method instructs the AstNode to duplicate itself and optionally add itself to the parent
		/// if one has been specified.  Because this is an abstract implementation, this method cannot be
		/// used to invoke a deep copy.  This method is usually made abstract to prevent misunderstanding
		/// as to whether it would trigger a deep copy.  It cannot, but exists to allow for duplication of
		/// AstNode base types in which the derived type may not be a known or able to be emitted module
		/// and therefore this method would be required so that the local copy of the transform does not
		/// need to be aware of an AstNode type that may not be known at the time the copy of the transform
		/// that avoids modification of the model during the emission process is constructed.  For safety,
		/// that method throws an exception to align with this method signature and is usually a hint that
		/// the resigning partial class method has not been written for the type in question.
		/// </summary>
		/// <param name="duplicateMapping">The duplicate mapping to fill.</param>
		/// <returns>The duplicated node if the duplication was successful; null otherwise.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		/// <summary>
		/// This method instructs the AstNode to duplicate itself and optionally add itself to the parent
		/// if one has been specified.  Because this is an abstract implementation, this method cannot be
		/// used to invoke a deep copy.  This method is usually made abstract to prevent misunderstanding
		/// as to whether it would trigger a deep copy.  It cannot, but exists to allow for duplication of
		/// AstNode base types in which the derived type may not be a known or able to be emitted module
		/// and therefore this method would be required so that the local copy of the transform does not
		/// need to be aware of an AstNode type that may not be known at the time the copy of the transform
		/// that avoids modification of the model during the emission process is constructed.  For safety,
		/// that method throws an exception to align with this method signature and is usually a hint that
		/// the resigning partial class method has not been written for the type in question.
		/// </summary>
		/// <param name="parentItem">If non-null, this value is used as the parent of the new duplicated node.</param>
		/// <returns>The duplicated node if the duplication was successful; null otherwise.</returns>
		public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		/// <summary>
		/// This method instructs the AstNode to duplicate itself and optionally add itself to the parent
		/// if one has been specified.  Because this is an abstract implementation, this method cannot be
		/// used to invoke a deep copy.  This method is usually made abstract to prevent misunderstanding
		/// as to whether it would trigger a deep copy.  It cannot, but exists to allow for duplication of
		/// AstNode base types in which the derived type may not be a known or able to be emitted module
		/// and therefore this method would be required so that the local copy of the transform does not
		/// need to be aware of an AstNode type that may not be known at the time the copy of the transform
		/// that avoids modification of the model during the emission process is constructed.  For safety,
		/// that method throws an exception to align with this method signature and is usually a hint that
		/// the resigning partial class method has not been written for the type in question.
		/// </summary>
		/// <param name="parentItem">If non-null, this value is used as the parent of the new duplicated node.</param>
		/// <param name="duplicateMapping">The duplicate mapping to fill.</param>
		/// <returns>The duplicated node if the duplication was successful; null otherwise.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		/// <summary>
		/// This method implements the deep copy duplicates an entire DAG.  The implementation is
		/// a wrapper over the core global transform process extracting only the in-process and
		/// out-of-process component that applies to this copy of the resulting transform tree.
		/// </summary>
		/// <param name="targetItem">The target node.</param>
		/// <param name="duplicateMapping">The duplicate mapping to fill.</param>
		/// <exception cref="ArgumentException">Thrown when untypedTargetNode is an invalid type for this transform.</exception>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// A null target or a target outside the BspcapItem hierarchy is rejected with
			// ArgumentException before anything is written.
			if (targetItem == null || !typeof(BspcapItem).IsAssignableFrom(targetItem.GetType()))
				throw new ArgumentException("Provided target node is not of the correct type.");

			// BimlFiles are special - we can never have multiple objects with the same reference contract... we
			// leave the parent intact, but do not copy the value more faithfully.
			targetItem.BimlFile = null;
		}

		/// <summary>
		/// This method implements a 'deep' copy process that constructs a single layer duplication of
		/// the specified element including enough recursive detail to initialize the duplicate mapping
		/// specified (to include the parent DAG for the current element).  None of the properties defined
		/// above the current element on the AstNode hierarchy is duplicated, whereas all properties
		/// of the current element are duplicated , including elements below the element (if any) in
		/// the hierarchy.
		/// </summary>
		/// <param name="parentItem">The duplicated node if the duplication was successful; null otherwise.</param>
		/// <returns>The duplicated node if the duplication was successful; null otherwise.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		/// <summary>
		/// Generates a string representation of this node and all its children.
		/// </summary>
		/// <returns>A string representation of all defined data.</returns>
		public string GetJson()
		{
			return GetJson(false, false, false, false, false);
		}

		/// <summary>
		/// Generates a string representation of this object.
		/// </summary>
		/// <returns>A string representation of all defined data.</returns>
		public string GetExternalJson()
		{
			StringBuilder sb = new StringBuilder();

			// The flags here turn off the Guid and ScopedName fields and turn on camel-case names.
			bool include = false;

			// Always generate a camel case external view because external consumers in general expect that.
			GetJson(sb, null, ref include, false, false, true, false, false, false, false);
			return sb.ToString();
		}

		/// <summary>
		/// Gets the JSON.
		/// </summary>
		/// <param name="camelCaseNames">If set to <c>true</c> [camel case names].</param>
		/// <param name="includeObjectType">If set to <c>true</c> [include object type].</param>
		/// <param name="includeDefaultValues">If set to <c>true</c> [include default values].</param>
		/// <param name="includeNullValues">If set to <c>true</c> [include null values].</param>
		/// <param name="includeEmptyCollections">If set to <c>true</c> [include empty collections].</param>
		/// <returns>System.String.</returns>
		public string GetJson(bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			StringBuilder sb = new StringBuilder();

			bool include = false;

			GetJson(sb, ref include, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			return sb.ToString();
		}

		/// <summary>
		/// Generates a string representation of this node and all its children.
		/// </summary>
		/// <param name="camelCaseNames">If set to <c>true</c> [camel case names].</param>
		/// <param name="includeObjectType">If set to <c>true</c> [include object type].</param>
		/// <param name="includeDefaultValues">If set to <c>true</c> [include default values].</param>
		/// <param name="includeNullValues">If set to <c>true</c> [include null values].</param>
		/// <param name="includeEmptyCollections">If set to <c>true</c> [include empty collections].</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string GetJson(StringBuilder builder, ref bool includeLeadingComma, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			// This overload always includes Guid and ScopedName. It returns the whole builder
			// contents, including any text that was already in the builder.
			bool includeGuid = true;
			bool includeScopedName = true;

			GetJson(builder, null, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
			return builder.ToString();
		}

		/// <summary>
		/// Generates a string representation of this node and all its children.
		/// </summary>
		/// <param name="builder">The builder.</param>
		/// <param name="overrideProperties">An optional parameter that specifies any property values that
		/// should be overridden due to the operational context.  For example, 
		/// ScopedName values are not meaningful outside the context of a specific Biml file build and therefore the property is overridden where applicable</param>
		/// <param name="includeLeadingComma">If set to <c>true</c> [include leading comma].</param>
		/// <param name="includeGuid">If set to <c>true</c> [include GUID].</param>
		/// <param name="includeScopedName">if set to <c>true</c> [include scoped name].</param>
		/// <param name="camelCaseNames">if set to <c>true</c> [camel case names].</param>
		/// <param name="includeObjectType">if set to <c>true</c> [include object type].</param>
		/// <param name="includeDefaultValues">if set to <c>true</c> [include default values].</param>
		/// <param name="includeNullValues">if set to <c>true</c> [include null values].</param>
		/// <param name="includeEmptyCollections">if set to <c>true</c> [include empty collections].</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma,
				bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType,
				bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
		{
			// Only bare "name": value pairs are written here, with no braces. includeLeadingComma
			// is threaded through so that a derived override appends its own fields with the
			// correct separator. With both flags set and camel case off, the output is
			// "BimlObjectType": "<type>", "Guid": "<guid>".
			if (includeObjectType)
			{
				string objectType = camelCaseNames ? "bimlObjectType" : "BimlObjectType";
				builder.AppendFormat("\"{0}\": \"{1}\"", objectType, GetType().Name);

				includeLeadingComma = true;
			}

			if (includeGuid)
			{
				string objectType = camelCaseNames ? "guid" : "Guid";
				builder.AppendFormat("{0} \"{1}\": \"{2}\"", includeLeadingComma ? "," : string.Empty, objectType, Guid);

				includeLeadingComma = true;
			}
		}

		/// <summary>
		/// This method is used to map paths in the form '1.0/Connections/OleDbConnection' into a mapping
		/// into the AstNode object graph returning the associated PropertyInfo and collection index (where required).
		/// </summary>
		/// <param name="input">The xml parse path to convert into a reflection construct.</param>
		/// <returns>The resulting property information.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			input.IndexOf("/", StringComparison.Ordinal);

			return null;
		}

		#endregion

		#region Private Helper Methods

		/// <summary>
		/// This method identifies the potential properties that represent this type in a
		/// containing type.
		/// </summary>
		/// <returns>The list of possible properties.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			return new List<PropertyInfo>();
		}

		/// <summary>
		/// Determines whether the specified value has the same structure as this node.
		/// </summary>
		/// <param name="value">The value to compare with.</param>
		/// <returns>True if the value is a BspcapItem with the same structure, false otherwise.</returns>
		public virtual bool StructureEquals(object value)
		{
			// Null and non-BspcapItem values compare unequal. Any two BspcapItems compare equal at
			// this level because the base compares no fields.
			var item = value as BspcapItem;
			return item != null && StructureEquals(item);
		}

		private bool StructureEquals(BspcapItem value)
		{
			return true;
		}

		/// <summary>
		/// Gets the qualified XML name of the element that represents this node.
		/// </summary>
		/// <returns>The element name in the Biml namespace.</returns>
		public XName GetXObjectName()
		{
			// The local name comes from GetSchemaLocalName, so overriding it changes this name
			// too. The namespace is fixed.
			return XName.Get(GetSchemaLocalName(), "http://schemas.ixvatro.com/biml.xsd");
		}

		#endregion

		#region Auto-generated Properties

		/// <summary>
		/// This property is the UserDefinedItems collection used to support the DefinedAstNodes method.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public IList<IFrameworkItem> UserDefinedItems
		{
			get;
			private set;
		}

		/// <summary>
		/// This property is used to access the ParentXObjectMappingProvider on an XObjectMappingProvider.  This property
		/// is effective in traversing the hierarchy of XObjectMappingProvider objects to identify the appropriate provider
		/// that is providing context sensitive information such as namespace prefix mappings and other contextual markup.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public IXObjectMappingProvider ParentXObjectMappingProvider
		{
			get { return ParentItem; }
		}

		/// <summary>
		/// The file that holds this object; the same as the BimlFile property.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public Ixvatro.Utility.Files.IFlowFile FlowFile
		{
			get { return BimlFile; }
		}

		/// <summary>
		/// For objects that are interactive, this member will be populated with the XML mapping data
		/// that is currently being used for this object.
		/// </summary>
		[Browsable(false)]
		[AstUndoIneligibleProperty]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public XmlMapping XmlMapping
		{
			get; set;
		}

		/// <summary>
		/// This control notifies this object that change notifications are to be disabled so that large model transactions
		/// that will not be undone can be committed and nodes that do not support read-write semantics can be merged successfully.
		/// Set to true, this flag will disable observation, analysis and other important semantics.  In general this property
		/// should not be set other than by tools like the Importer where provenance is well understood and the intended and additional
		/// scenarios are substantially addressed.
		/// </summary>
		[Browsable(false)]
		[AstUndoIneligibleProperty]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool ForceDisableIncrementalChangeTracking
		{
			get;
			set;
		}

		/// <summary>
		/// Provides a convenient way to configure arbitrary symtom data on a object.  This is primarily useful for Loader
		/// routines or in scenarios where an execution context makes direct linkage impossible.
		/// </summary>
		public Dictionary<string, object> ObjectTag
		{
			get
			{
				// Created on first access, so callers never receive null.
				if (_objectTag == null)
				{
					_objectTag = new Dictionary<string, object>();
				}
				return _objectTag;
			}
		}

		/// <summary>
		/// The BimlFile property identifies the file in which this object was constructed for all framework-parsed
		/// Biml trees.  Objects that are business-code created and on which a file has not been specified will always
		/// return null for this property.
		/// </summary>
		[Browsable(false)]
		public BimlFile BimlFile
		{
			get
			{
				return _bimlFile;
			}

			set
			{
				// Notification is raised only when the reference actually changes, so reassigning
				// the same file is silent.
				if (_bimlFile != value)
				{
					var __oldValue = _bimlFile;

					// Set value
					_bimlFile = value;

					// Notify listeners of property change.
					VulcanOnPropertyChanged("BimlFile", __oldValue, _bimlFile);
				}
			}
		}

		/// <summary>
		/// This read-only, calculated property knows how to provide identifiable, readable
		/// information about the current object.  This property is extensively used to
		/// create error and warning messages so that semantic issues may be identified and
		/// resolved.
		/// </summary>
		[Browsable(false)]
		public string ItemLabel
		{
			get
			{
				var label = new StringBuilder();

				// The walk stops at the first node, this one included, that has a non-empty
				// ScopedName, and prefixes it to the unnamed segments gathered so far. For
				// example, a named "Pkg" above two unnamed levels gives "Pkg.<Unnamed A>.<Unnamed
				// B>". With no named ancestor, the label holds only unnamed segments up to the
				// root.
				for (var i = (IFrameworkItem)this; i != null; i = i.ParentItem)
				{
					var r = i as IReferenceableItem;

					if (r != null && !string.IsNullOrEmpty(r.ScopedName))
					{
						if (label.Length > 0)
							return r.ScopedName + "." + label;

						return r.ScopedName;
					}

					if (label.Length > 0)
						label.Insert(0, '.');

					// Each unnamed segment is built from FriendlyTypeName, so a derived type's
					// override determines what appears in error labels.
					label.Insert(0, string.Format(CultureInfo.InvariantCulture, "<Unnamed {0}>", i.FriendlyTypeName));
				}

				return label.ToString();
			}
		}

		/// <summary>
		/// This system property is used to store a reference to the parent CodeForm that defines an object at scripting
		/// time.  This is usually not set.  Only CodeForms that articulate a graph object will have a value for this.
		/// </summary>
		[Browsable(false)]
		public IFrameworkItem ParentItem
		{
			get
			{
				return _parentItem;
			}
			set
			{
				if (_parentItem != value)
				{
					var oldValue = _parentItem;

					// Set value.
					_parentItem = value;

					// Notify listeners of property change.
					VulcanOnPropertyChanged("ParentItem", oldValue, _parentItem);

					// ScopeBoundary is recomputed from the first IScopeBoundary strictly above
					// this node. FirstParent starts at ParentItem, so a node that is itself a
					// scope boundary does not select itself. While IsScopeImported is set, the
					// existing ScopeBoundary survives parent changes.
					if (!IsScopeImported)
						ScopeBoundary = this.FirstParent<IScopeBoundary>();
				}
			}
		}

		/// <summary>
		/// This property is used to allow references to determine the local scope that would be emitted when they are
		/// converted to a SymbolReferenceItem.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual IScopeBoundary ScopeBoundary
		{
			get { return _scopeBoundary; }
			protected set 
			{
				// PropertyChanged is raised before ScopeBoundaryChanged. Observers of either event
				// read the new value from the property.
				if (_scopeBoundary != value)
				{
					var oldValue = _scopeBoundary;
					_scopeBoundary = value;

					// Notify listeners of property change.
					VulcanOnPropertyChanged("ScopeBoundary", oldValue, _scopeBoundary);

					OnScopeBoundaryChanged(oldValue, _scopeBoundary);
				}
			}	
		}

		/// <summary>
		/// This property references the symbol table provider that represents the containing symbol table that
		/// should be used to expose values to descendent symbol tables in the containing hierarchy.  Note that
		/// this property is not present on IScopeBoundary because a scope boundary is not necessarily a symbol
		/// table provider (e.g. Expression and ExpressionTableOutput).  This property internally utilizes whatever
		/// mechanism the containing scope boundary has chosen to use.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public ISymbolTableProvider SymbolTableProvider
		{
			get
			{
				return this.FirstThisOrParent<ISymbolTableProvider>();
			}
		}

		#endregion // Auto-generated Properties

		#region Auto-generated Methods

		/// <summary>
		/// This is a simple extension method wrapper over the core FirstThisOrParent method that does not
		/// need to use the attributeType parameter.
		/// </summary>
		/// <typeparam name="TAstNode">The type of the node to search for.</typeparam>
		/// <returns>The found node or null if no parent matched.</returns>
		public TAstNode FirstParent<TAstNode>() where TAstNode : class
		{
			return ParentItem == null ? null : ParentItem.FirstThisOrParent<TAstNode>();
		}

		/// <summary>
		/// This is a simple extension method wrapper over the core FirstThisOrParent method that does not
		/// need to use the attributeType parameter.
		/// </summary>
		/// <typeparam name="TAstNode">The type of the node to search for.</typeparam>
		/// <param name="attributeType">The attribute type to signal the canonical match type between AstNodes with the same class type.</param>
		/// <returns>The found node or null if no parent matched.</returns>
		public TAstNode FirstParent<TAstNode>(Type attributeType) where TAstNode : class
		{
			return ParentItem == null ? null : ParentItem.FirstThisOrParent<TAstNode>(attributeType);
		}

		/// <summary>
		/// This is a simple extension method wrapper over the core FirstThisOrParent method that does not
		/// need to use the attributeType parameter.
		/// </summary>
		/// <typeparam name="TAstNode">The type of the node to search for.</typeparam>
		/// <returns>The found node or null if no parent matched.</returns>
		public TAstNode FirstThisOrParent<TAstNode>() where TAstNode : class
		{
			return FirstThisOrParent<TAstNode>(null);
		}

		/// <summary>
		/// This read-only property is used to identify how deep the tree hierarchy is
		/// under the specified node, including the node on which the property is being
		/// inspected.  The root node exists at 0 depth, therefore, the root will report
		/// a value of 1.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public int TreeDepth
		{
			get
			{
				// This node is counted, so a root reports 1 and its direct child reports 2.
				int result = 0;

				for (var i = (IFrameworkItem)this; i != null; i = i.ParentItem)
					result++;

				return result;
			}
		}

		/// <summary>
		/// This method can be used to determine if the specified node is a direct
		/// ancestor (i.e. has a directly connected parent chain).
		/// </summary>
		/// <param name="ancestor">The node to look for.</param>
		/// <returns>True if ancestor is a direct ancestor, false otherwise.</returns>
		public bool IsDirectAncestor(IFrameworkItem ancestor)
		{
			// The walk starts at this node, so passing this returns true. Passing null returns
			// false because the loop ends before it could match.
			for (IFrameworkItem p = this; p != null; p = p.ParentItem)
				if (p == ancestor)
					return true;

			return false;
		}

		/// <summary>
		/// This method calculates the distance in terms of depth between two nodes.
		/// 
		/// If the relative node is not a direct ancestor, the distance is determined
		/// by finding a common ancestor and using that as reference.  Note however,
		/// that the common ancestor may be the root (if both nodes are in the same
		/// tree, but there is no directly related descedent).
		/// </summary>
		/// <param name="relative">The node to compare to.</param>
		/// <returns>The distance between the two nodes or zero to indicate that
		/// the nodes are peers or totally unrelated.</returns>
		public int AncestorDistance(IFrameworkItem relative)
		{
			// Precondition: relative is not null, since its TreeDepth is read immediately. After
			// balancing, only the lockstep steps are counted. For example, relative as a direct
			// ancestor gives 0, and two siblings at depth 3 give 1.
			int result = 0;

			int depth1 = TreeDepth;
			int depth2 = relative.TreeDepth;

			var item1 = (IFrameworkItem)this;
			var item2 = relative;

			// Balance the tree
			while (depth1 > depth2)
			{
				depth1--;
				item1 = item1.ParentItem;
			}

			while (depth2 > depth1)
			{
				depth2--;
				item2 = item2.ParentItem;
			}

			// Now, walk up each chain to find a matching parent and count the number of steps
			while (item1 != item2)
			{
				result++;
				item1 = item1.ParentItem;
				item2 = item2.ParentItem;
			}

			return result;
		}

		/// <summary>
		/// This method recurses up the parent chain (starting with this object) and finds the first
		/// encountered AstNode that matches the specified type and attribute requirements
		/// (attribute requirements are not enforced if the attribute is null).  The method
		/// invokes recursively and therefore is expensive in terms of performance.  If this
		/// facility will be used in a performance critical area, it would be advisable to
		/// calculate it once and cache for future use.
		/// 
		/// This method uses a loop implementation for explicit recursion and therefore will not
		/// cause a stack overflow under normal circumstances.
		/// </summary>
		/// <typeparam name="TAstNode">The type of the node to search for.</typeparam>
		/// <param name="attributeType">The attribute type to signal the canonical match type between AstNodes with the same class type.</param>
		/// <returns>The found node or null if no parent matched.</returns>
		public TAstNode FirstThisOrParent<TAstNode>(Type attributeType) where TAstNode : class
		{
			// The search includes this node itself. When attributeType is null, only the type test
			// applies.
			for (var p = (IFrameworkItem)this; p != null; p = p.ParentItem)
			{
				var pItem = p as TAstNode;

				if (pItem != null && (attributeType == null || CommonUtility.HasProperty(pItem.GetType(), attributeType)))
					return pItem;
			}

			return null;
		}

		/// <summary>
		/// This method returns an enumeration over all defined contributing
		/// nodes.  All nodes returned by DefinedAstNodes() are expanded in a
		/// pre-order traversal (i.e. using a breadth-first strategy).
		/// </summary>
		/// <returns>The expanded collection of nodes.</returns>
		public IEnumerable<IFrameworkItem> AllDefinedSuccessors()
		{
			return AllDefinedSuccessors(true);
		}

		/// <summary>
		/// This method returns an enumeration over all defined contributing
		/// nodes.  All nodes returned by DefinedAstNodes() are expanded in a
		/// pre-order traversal (i.e. using a breadth-first strategy).
		/// </summary>
		/// <param name="includeCurrentNode">Determines whether or not to include the current node in the results.</param>
		/// <returns>The expanded collection of nodes.</returns>
		public IEnumerable<IFrameworkItem> AllDefinedSuccessors(bool includeCurrentNode)
		{
			// Expansion follows DefinedAstNodes of each item. The base version yields only
			// UserDefinedItems, so derived types must override DefinedAstNodes for their children
			// to appear.
			return new GraphEnumerable<IFrameworkItem, IFrameworkItem>(this, GraphSearchAlgorithm.BreadthFirst, (item) => item.DefinedAstNodes(), includeCurrentNode);
		}

		/// <summary>
		/// This method is used to emit the entire Biml XML fragment that would be applicable to this
		/// node.  If the node does not directly surface as an element but rather as an attribute,
		/// the root element that exposes the attribute is emitted.
		/// </summary>
		/// <returns>The Biml fragment as a string.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string EmitAllXml()
		{
			var builder = new CulturedStringBuilder();

			GetBimlFragment(builder, 0, false);

			return builder.ToString();
		}

		#endregion // Auto-generated Methods

		/// <summary>
		/// Definition for interface method.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public virtual bool IsInBrokenLiveBimlScript
		{
			get
			{
				return false;
			}

			set
			{
			}
		}

		#region Event listener hooks

		/// <summary>
		/// This method is a wrapper over the event manager instance in the event listener
		/// type of VulcanEventManagerForWeakEvents&lt;TEventHandler, TEventArgs&gt;.  This method
		/// will instantiate a weak event listener and hook the necessary events on the event
		/// manager as well as retainining a permanent reference to the listener as part of
		/// this type.  This method allows for a fast, lightweight infrastructure that avoids
		/// deregistration.
		/// </summary>
		protected void AddParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
		{
			// While DisableAllChangedEventInfrastructure is set, no listener is created or
			// registered.
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_parseableChangedListeners == null)
				{
					// The list is created on first use, so nodes that never subscribe carry no
					// list.
					_parseableChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
				}

				var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
				// The strong reference kept here ties each weak listener's lifetime to this node,
				// while the manager keeps only the weak side.
				_parseableChangedListeners.Add(listener);
				ParseableChangedEventManager.AddListener(source, listener);
			}
		}

		/// <summary>
		/// This method is intended to reverse the actions of the sibling method AddParseableChangedEventListener.
		/// </summary>
		protected void RemoveParseableChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_parseableChangedListeners != null)
				{
					// LastOrDefault removes the most recently added matching listener. A source
					// and handler pair added twice needs two removals.
					var listener = _parseableChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

					if (listener != null)
					{
						_parseableChangedListeners.Remove(listener);
						ParseableChangedEventManager.RemoveListener(source, listener);
					}
				}
			}
		}

		/// <summary>
		/// This method is a wrapper over the event manager instance in the event listener
		/// type of VulcanEventManagerForWeakEvents&lt;TEventHandler, TEventArgs&gt;.  This method
		/// will instantiate a weak event listener and hook the necessary events on the event
		/// manager as well as retainining a permanent reference to the listener as part of
		/// this type.  This method allows for a fast, lightweight infrastructure that avoids
		/// deregistration.
		/// </summary>
		protected void AddScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_scopeBoundaryChangedListeners == null)
				{
					_scopeBoundaryChangedListeners = new List<WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>>();
				}

				var listener = new WeakEventListener<IFrameworkItem, VulcanPropertyChangedEventArgs>(source, handler);
				_scopeBoundaryChangedListeners.Add(listener);
				ScopeBoundaryChangedEventManager.AddListener(source, listener);
			}
		}

		/// <summary>
		/// This method is intended to reverse the actions of the sibling method AddScopeBoundaryChangedEventListener.
		/// </summary>
		protected void RemoveScopeBoundaryChangedEventListener(IFrameworkItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_scopeBoundaryChangedListeners != null)
				{
					var listener = _scopeBoundaryChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

					if (listener != null)
					{
						_scopeBoundaryChangedListeners.Remove(listener);
						ScopeBoundaryChangedEventManager.RemoveListener(source, listener);
					}
				}
			}
		}

		/// <summary>
		/// This method is a wrapper over the event manager instance in the event listener
		/// type of VulcanEventManagerForWeakEvents&lt;TEventHandler, TEventArgs&gt;.  This method
		/// will instantiate a weak event listener and hook the necessary events on the event
		/// manager as well as retainining a permanent reference to the listener as part of
		/// this type.  This method allows for a fast, lightweight infrastructure that avoids
		/// deregistration.
		/// </summary>
		protected void AddParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_parsePendingChangedListeners == null)
				{
					_parsePendingChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
				}

				var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
				_parsePendingChangedListeners.Add(listener);
				ParsePendingChangedEventManager.AddListener(source, listener);
			}
		}

		/// <summary>
		/// This method is intended to reverse the actions of the sibling method AddParsePendingChangedEventListener.
		/// </summary>
		protected void RemoveParsePendingChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_parsePendingChangedListeners != null)
				{
					var listener = _parsePendingChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

					if (listener != null)
					{
						_parsePendingChangedListeners.Remove(listener);
						ParsePendingChangedEventManager.RemoveListener(source, listener);
					}
				}
			}
		}

		/// <summary>
		/// This method is a wrapper over the event manager instance in the event listener
		/// type of VulcanEventManagerForWeakEvents&lt;TEventHandler, TEventArgs&gt;.  This method
		/// will instantiate a weak event listener and hook the necessary events on the event
		/// manager as well as retainining a permanent reference to the listener as part of
		/// this type.  This method allows for a fast, lightweight infrastructure that avoids
		/// deregistration.
		/// </summary>
		protected void AddFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_fromTemplateChangedListeners == null)
				{
					_fromTemplateChangedListeners = new List<WeakEventListener<IFlowFileChanged, EventArgs>>();
				}

				var listener = new WeakEventListener<IFlowFileChanged, EventArgs>(source, handler);
				_fromTemplateChangedListeners.Add(listener);
				FromTemplateChangedEventManager.AddListener(source, listener);
			}
		}

		/// <summary>
		/// This method is intended to reverse the actions of the sibling method AddFromTemplateChangedEventListener.
		/// </summary>
		protected void RemoveFromTemplateChangedEventListener(IFlowFileChanged source, EventHandler<EventArgs> handler)
		{
			if (!DisableAllChangedEventInfrastructure)
			{
				if (_fromTemplateChangedListeners != null)
				{
					var listener = _fromTemplateChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);

					if (listener != null)
					{
						_fromTemplateChangedListeners.Remove(listener);
						FromTemplateChangedEventManager.RemoveListener(source, listener);
					}
				}
			}
		}

		#endregion

		#region Data bound validation hooks

		private readonly object _errorDictionaryLockObject = new object();

		/// <summary>
		/// This method increments a severity count on the specific property change.
		/// 
		/// This method is intended to be called from CustomValidate implementations to eliminate
		/// the need to hand wire a string resource to a data bound UI element for displayed errors.
		/// 
		/// This method must be called while not already in a PropertyChanged event handler for
		/// the specified property and with one of 3 specific property names... "ErrorCount",
		/// "WarningCount" or "MessageCount".  The net effect of calling this method is to
		/// create the PropertyChanged event for the specified property name if one doesn't
		/// already exist which will cause a data bound UI element to retrieve the index value
		/// for the specified property name.  Because the index value returns a string that
		/// contains the highest severity value (i.e. "Error", "Warning" or "Information"), a
		/// data bound UI element can then use the value retrieved to set basic properties on
		/// a UI element, etc.  Because the "ErrorCount", "WarningCount" and "MessageCount" values
		/// are wired to different error types, this allows for significant flexibility in displaying
		/// and potentially fixing errors.  Care is taken to track and cleanup references to string
		/// error values with multiple dictionaries to optimize the performance of this infrastructure.
		/// </summary>
		/// <param name="propertyName">The name of the property that will be used as a token in triggering the propertyChanged event.</param>
		/// <param name="severity">The severity of the numeric count to track for the property.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void IncrementValidationSeverityCount(string propertyName, Severity severity)
		{
			// A null or empty property name is ignored, so it never creates a dictionary entry.
			if (String.IsNullOrEmpty(propertyName))
				return;

			lock (_errorDictionaryLockObject)
			{
				if (_errorDictionary == null)
					_errorDictionary = new Dictionary<string, Dictionary<Severity, int>>();

				// Determines if we already know about this propertyName from an error perspective.
				if (_errorDictionary.ContainsKey(propertyName) == false)
				{
					// All three severities are seeded with zero so that TryCleanupDictionary and
					// the indexer can read each key directly. A severity outside these three fails
					// the ContainsKey test below and changes nothing.
					var errorDictionary = new Dictionary<Severity, int>
												{
													{Severity.Error, 0}, 
													{Severity.Warning, 0}, 
													{Severity.Message, 0}
												};

					_errorDictionary.Add(propertyName, errorDictionary);
				}

				// Counts for the property and the node-wide ErrorCount, WarningCount or
				// MessageCount move together, so the node totals always equal the sum over
				// properties.
				if (_errorDictionary[propertyName].ContainsKey(severity))
				{
					var severityCount = _errorDictionary[propertyName][severity];

					_errorDictionary[propertyName][severity]++;

					switch (severity)
					{
						case Severity.Error:
							ErrorCount++;
							break;
						case Severity.Warning:
							WarningCount++;
							break;
						case Severity.Message:
							MessageCount++;
							break;
					}

					// Only the transition from zero to one raises the per-property notification,
					// because that is the only time the indexer result for this severity can
					// change. Three errors raised on the same property fire one notification, not
					// three.
					if (severityCount == 0)
					{
						var propertyValue = GetPropertyValue(propertyName);
						// Old and new values are the same object on purpose. The event only tells
						// bound UI to re-read the indexer for this property name; no property
						// value has changed.
						VulcanOnPropertyChanged(propertyName, propertyValue, propertyValue);

						OnNotificationTargetPropertyChanged(propertyName);
					}
				}
			}
		}

		/// <summary>
		/// This method is paired with IncrementValidationSeverityCount.
		/// </summary>
		/// <param name="propertyName">The name of the property that will be used as a token in triggering the propertyChanged event.</param>
		/// <param name="severity">The severity of the numeric count to track for the property.</param>.
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void DecrementValidationSeverityCount(string propertyName, Severity severity)
		{
			lock (_errorDictionaryLockObject)
			{
				// Determines if we already know about this propertyName from an error perspective.
				if (_errorDictionary != null && String.IsNullOrEmpty(propertyName) == false && _errorDictionary.ContainsKey(propertyName) && _errorDictionary[propertyName].ContainsKey(severity))
				{
					var severityCount = _errorDictionary[propertyName][severity];

					_errorDictionary[propertyName][severity]--;

					switch (severity)
					{
						case Severity.Error:
							ErrorCount--;
							break;
						case Severity.Warning:
							WarningCount--;
							break;
						case Severity.Message:
							MessageCount--;
							break;
					}

					// This mirrors the increment side: the per-property notification fires only
					// when the count drops from one to zero. For example, 2 to 1 leaves the
					// indexer result unchanged and stays silent.
					if (severityCount == 1)
					{
						var propertyValue = GetPropertyValue(propertyName);
						VulcanOnPropertyChanged(propertyName, propertyValue, propertyValue);

						OnNotificationTargetPropertyChanged(propertyName);
					}

					// Runs only after the ContainsKey checks above, which TryCleanupDictionary
					// relies on. Once all three counts for the property reach zero, its entry is
					// removed and the indexer returns an empty string for it again.
					TryCleanupDictionary(propertyName);
				}
			}
		}

		private void TryCleanupDictionary(string propertyName)
		{
			// Precondition: propertyName is present in _errorDictionary and the caller holds the
			// lock.
			if(_errorDictionary[propertyName][Severity.Error] == 0 && _errorDictionary[propertyName][Severity.Warning] == 0 && _errorDictionary[propertyName][Severity.Message] == 0)
			{
				_errorDictionary.Remove(propertyName);

				// Returning to null restores the "nothing recorded" state that the indexer and
				// DecrementValidationSeverityCount test for.
				if(_errorDictionary.Count == 0)
					_errorDictionary = null;
			}
		}

		/// <summary>
		/// The number of errors encountered on the node during the last validation cycle.  This
		/// is useful for data binding purposes and in displaying information to a user.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public int ErrorCount
		{
			get { return _errorCount; }
			protected set
			{
				if (_errorCount != value)
				{
					var oldValue = _errorCount;
					_errorCount = value;

					// With tracking disabled, the count still changes but no notification is
					// raised, so bound UI sees no change.
					if (!ForceDisableIncrementalChangeTracking)
					{
						// Notify listeners of property change.
						VulcanOnPropertyChanged("ErrorCount", oldValue, _errorCount);

						OnNotificationTargetPropertyChanged("ErrorCount");
					}
				}
			}
		}

		/// <summary>
		/// The number of warnings encountered on the node during the last validation cycle.  This
		/// is useful for data binding purposes and in displaying information to a user.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public int WarningCount
		{
			get { return _warningCount; }
			protected set
			{
				if (_warningCount != value)
				{
					var oldValue = _warningCount;
					_warningCount = value;

					if (!ForceDisableIncrementalChangeTracking)
					{
						// Notify listeners of property change.
						VulcanOnPropertyChanged("WarningCount", oldValue, _warningCount);

						OnNotificationTargetPropertyChanged("WarningCount");
					}
				}
			}
		}

		/// <summary>
		/// The number of messages encountered on the node during the last validation cycle.  This
		/// is useful for data binding purposes and in displaying information to a user.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public int MessageCount
		{
			get { return _messageCount; }
			protected set
			{
				if (_messageCount != value)
				{
					var oldValue = _messageCount;
					_messageCount = value;

					if (!ForceDisableIncrementalChangeTracking)
					{
						// Notify listeners of property change.
						VulcanOnPropertyChanged("MessageCount", oldValue, _messageCount);

						OnNotificationTargetPropertyChanged("MessageCount");
					}
				}
			}
		}

		/// <summary>
		/// This property implements the IndexerName defined in IDataErrorInfo.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string this[string propertyName]
		{
			get
			{
				// Error takes precedence over Warning. A property with only Message counts yields
				// an empty string, as does any lookup while change tracking is disabled or before
				// any count has been recorded on this node.
				if(!ForceDisableIncrementalChangeTracking && string.IsNullOrEmpty(propertyName) == false)
				{
					lock (_errorDictionaryLockObject)
					{
						if (_errorDictionary != null && _errorDictionary.ContainsKey(propertyName))
						{
							if (_errorDictionary[propertyName][Severity.Error] > 0)
								return Enum.GetName(typeof(Severity), Severity.Error);
							if (_errorDictionary[propertyName][Severity.Warning] > 0)
								return Enum.GetName(typeof(Severity), Severity.Warning);
						}
					}
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// This property implements the Error property defined in IDataErrorInfo.  We explicitly
		/// do not implement this method because the WPF binding infrastructure will potentially
		/// present a Error and Indexer display which conflicts with lookup and messes up data bit
		/// tool tips in multi-row grid cells or similar bad outcomes.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public string Error
		{
			get
			{
				return string.Empty;
			}
		}

		#endregion
		
		#region Framework Item Interface Implementation

		public static string FriendlyTypeNameStatic
		{
			get { return "BspcapItem"; }
		}

		/// <summary>
		/// This is the dynamic, i.e. real-time accessible member of the same name.  It calls
		/// the static member of the same name to work around limitations in the language that
		/// make static inheritance unavailable.  Indeed this can be provided as a Traits base
		/// which would solve the issue, however, this would introduce a parameter parity problem
		/// with the validation API and add an additional redundant type definition per AstNode
		/// type so an alternative is employed.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual string FriendlyTypeName
		{
			get
			{
				return FriendlyTypeNameStatic;
			}
		}

		/// <summary>
		/// This method allows an external mechanism to access all items referenced by this node (either by direct reference or through
		/// a successor) via bindings to AstNodes.  E.g. a ColumnPath in BimlColumn references the matching BimlColumn instance.
		/// </summary>
		/// <returns>The collection of bindings as described above.</returns>
		public virtual IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
			return new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
		}

		/// <summary>
		/// Instructs this object to parse the specified XML element for itself and its children.
		/// </summary>
		/// <param name="element">The containg element with which to parse this instance.</param>
		/// <param name="context">The context with which to parse.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal void Parse(XElement element, ParserContext context)
		{
			// The order is fixed: Emit state, then name/value mapping, attributes, the element
			// itself, and finally child elements. Derived hooks may rely on mappings being
			// extracted before any attribute is parsed, and on the element itself being parsed
			// before its children.
			UpdateEmittableNode();

			ParseNameValueMapping(element);

			foreach (var at in element.Attributes())
				ParseAttribute(at, context);
			
			ParseSelf(element, context);

			foreach (var ci in element.Elements())
				ParseChild(ci, context);
		}


		/// <summary>
		/// Instructs this object to parse the XObject it was created with.
		/// </summary>
		/// <param name="context">The context with which to parse.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public void ParseInto(ParserContext context)
		{
			// A context aimed at another item is ignored silently.
			if (context.FrameworkItem != this)
				return;

			
			Parse(context.XElement, context);
		}

		/// <summary>
		/// This is an abstract signature for performing generated binding resolution.
		/// </summary>
		/// <param name="symbolTable">The symbol table to use for binding.</param>
		/// <param name="bindingItem">Describes the data to bind with.</param>
		/// <returns>True if a successful binding was achieved, false otherwise.</returns>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool BindReference(SymbolTable symbolTable, BindingItem bindingItem)
		{
			return BindReference(symbolTable, bindingItem.PropertyName, bindingItem.AddToHeadOfCollectionByDefault, bindingItem.XValue, bindingItem.CollectionIndex, bindingItem.DisableXObjectRebinding);
		}
		#endregion

		/// <summary>
		/// This method ensures the value of the Emit property for emittable Ast nodes that shouldn't be
		/// emitted but which were in a document that's not in the Source emittype.
		/// </summary>
		private void UpdateEmittableNode()
		{
			if (BimlFile != null)
			{
				var node = this as IEmittableAstNode;

				if (node != null)
				{
					// Source documents set Emit to true and the other listed types set it to
					// false. Any other value throws while parsing.
					switch (node.BimlFile.EmitType)
					{
						case XmlIRDocumentType.Source:
							node.Emit = true;
							break;
						case XmlIRDocumentType.Include:
						case XmlIRDocumentType.Exclude:
						case XmlIRDocumentType.Exclude + 1:
							node.Emit = false;
							break;
						default:
							throw new NotImplementedException("Unknown Emit Type");
					}
				}
			}
		}

		#region Private Field Definitions

		private Dictionary<string, object> _objectTag;

		#endregion

		#region Virtual Parsing Hooks

		/// <summary>
		/// This method can be redefined to enable customized parsing of an external
		/// copy of the XML in XObject-mapped format.
		/// </summary>
		/// <param name="attribute">The current attribute.</param>
		/// <param name="context">The context with which to parse.</param>
		protected virtual void ParseAttribute(XAttribute attribute, ParserContext context)
		{
		}

		/// <summary>
		/// This method can be redefined to enable customized parsing of an external
		/// copy of the XML in XObject-mapped format.
		/// </summary>
		/// <param name="selfElement">The current element.</param>
		/// <param name="context">The context with which to parse.</param>
		protected virtual void ParseSelf(XElement selfElement, ParserContext context)
		{
		}

		/// <summary>
		/// This method can be redefined to enable customized parsing of an external
		/// copy of the XML in XObject-mapped format.
		/// </summary>
		/// <param name="child">The current child element.</param>
		/// <param name="context">The context with which to parse.</param>
		protected virtual void ParseChild(XElement child, ParserContext context)
		{
		}

		/// <summary>
		/// This method can be redefined to enable namespace mapping extraction, etc.
		/// </summary>
		/// <param name="element">>The current element from which to extract the mapping.</param>
		protected virtual void ParseNameValueMapping(XElement element)
		{
		}

		#endregion

		#region Virtual Binding Hooks

		/// <summary>
		/// This method represents a signature that can be used to provide dynamic late binding at
		/// parse time.  This is a primary mechanism used to support precise, deterministic, easily
		/// traversable references in XML.
		/// </summary>
		/// <param name="symbolTable">The symbol table with which to bind with.</param>
		/// <param name="propertyName">The property that is being resolved.</param>
		/// <param name="addToHeadOfCollectionByDefault">Prepends to head of collection instead of append.</param>
		/// <param name="value">The actual value/binding.</param>
		/// <param name="index">The ad-hoc binding index.</param>
		/// <param name="disableXObjectRebinding">Disables binding of XObject to symbol reference.</param>
		/// <returns>True if binding was successful, false otherwise.</returns>
		protected virtual bool BindReference(SymbolTable symbolTable, string propertyName,
			bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
		{
			return false;
		}

		#endregion

		#region Metadata Query Interface

		/// <summary>
		/// This method is a hook that derived node types can redefine to clear the specified property.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="collectionIndex">The collection index within the property.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void ForceNull(string propertyName,int collectionIndex)
		{
		}

		/// <summary>
		/// This method retrieves the default setting for a specific AstNode type and property type.  This
		/// method relies upon each node type and attribute type defining the default settings in a
		/// consistent fashion in a partial module code definition provided with the assembly.
		/// </summary>
		/// <param name="propertyName">The name of the property to check on.</param>
		/// <returns>The value of the property's default setting.</returns>
		public static object GetDefaultValue(string propertyName)
		{

			return null;
		}

		/// <summary>
		/// This method retrieves the default setting for a specific AstNode type and property type.  This
		/// method relies upon each node type and attribute type defining the default settings in a
		/// consistent fashion in a partial module code definition provided with the assembly.
		/// </summary>
		/// <param name="propertyName">The name of the property to check on.</param>
		/// <returns>The value of the property's default setting.</returns>
		public static T GetDefaultValue<T>(string propertyName)
		{
			// The base returns null, so asking for a non-nullable value type throws when unboxing.
			// Reference and nullable types receive null.
			return (T)GetDefaultValue(propertyName);
		}

		#endregion

		#region XML Output Infrastructure

		/// <summary>
		/// This virtual method is used to output the Biml fragment for an XML element.
		/// </summary>
		/// <param name="builder">Where to write the data out.</param>
		/// <param name="indentCount">How many times the emitted fragment should be tabbed.</param>
		/// <param name="includeDefaultNamespace">Include the default namespace.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public virtual void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
		{
			var local = GetSchemaLocalName();

			builder.Append(indentCount, "<{0}", local);
			GetBimlAttributeFragment(builder);

			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/Bspcap.xsd\"");

			// HasAnyBimlChildNodes alone decides between a self-closing tag and an open/close
			// pair; the return value of GetBimlChildFragment is not consulted. Derived types must
			// override the two consistently, or they get either an empty element pair or children
			// that are never written.
			if (!HasAnyBimlChildNodes())
			{
				builder.AppendLine(" />");
				return;
			}

			// We must have child nodes, so continue.
			builder.AppendLine(">");
			// Children are indented one level deeper, and the closing tag uses the element's own
			// indent.
			GetBimlChildFragment(builder, indentCount + 1);

			builder.AppendLine(indentCount, "</{0}>", local);
		}

		/// <summary>
		/// This virtual method is used to output the Biml XML attribute fragment for the element.
		/// </summary>
		/// <param name="builder">Where to write the data out.</param>
		protected virtual void GetBimlAttributeFragment(CulturedStringBuilder builder)
		{
		}

		/// <summary>
		/// This virtual method is used to output the Biml XML child fragment for the element.
		/// </summary>
		/// <param name="builder">Where to write the data out.</param>
		/// <param name="indentCount">How many times the emitted fragment should be tabbed.</param>
		/// <returns>True if children were emitted.</returns>
		protected virtual bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
		{
			return false;
		}

		/// <summary>
		/// This method is used to return information about the child nodes (if any) that
		/// are emitted.
		/// </summary>
		/// <returns>True if the implementation handles child nodes; false otherwise.</returns>
		protected virtual bool HasAnyBimlChildNodes()
		{
			return false;
		}

		#endregion

		/// <summary>
		/// The explicit interface member forwards to the base implementation so that callers
		/// holding an IFrameworkItem reach the same notification path.
		/// </summary>
		void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			base.ForceNotifyPropertyChanged(propertyName);
		}
	}

	#endregion
}
