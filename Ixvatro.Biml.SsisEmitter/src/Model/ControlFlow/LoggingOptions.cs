/*
 * Models the DTS logging-options node of an SSIS package, which holds an ordered collection of
 * SelectedLogProvider children. The static factory reads the SsisVersion from the parse context
 * and returns the matching concrete subclass. When the XML is parsed, ParseChild builds each DTS
 * SelectedLogProvider child and adds it to the collection; collection changes then tag the items
 * and pass the notification upward. Duplication relies on a mapping from each source node to its
 * copy that the caller prepares, and Biml emission writes one element that delegates its children
 * to the overrides. Copying, merging and incremental XML emission are not supported here and
 * throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow {
	#region LoggingOptions
	/// <summary>
	/// Represents the DTS logging options, created according to the target SSIS version.
	/// </summary>
	public abstract class LoggingOptions : PropertyProvider {
		/// <summary>
		/// Created by InitializeAstNode in the constructor, so it is non-null once construction
		/// finishes, and it is owned by this node.
		/// </summary>
		private VulcanCollection<SelectedLogProvider> _selectedLogProviders;
		/// <summary>
		/// Return a new LoggingOptions with the specified parent and context.
		/// </summary>
		public static LoggingOptions CreateLoggingOptions(IFrameworkItem parentItem, object context, XElement element) {
			// The XElement argument is not read; creation depends only on the parent and the
			// context.
			return CreateLoggingOptions(parentItem, context);
		}
		/// <summary>
		/// Return a new LoggingOptions with the specified parent and context.
		/// </summary>
		public static LoggingOptions CreateLoggingOptions(IFrameworkItem parentItem, object context) {
			Context ssisContext = context as Context;
			// The type test runs before any member of ssisContext is used, so a null or wrongly
			// typed context raises ArgumentException, with "Null" in the message for a null
			// context, instead of a NullReferenceException.
			if (!(context is Context))
				throw new System.ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof (Context).FullName), "context");
			// SsisVersion values below Ssis2012 get LoggingOptions2008; every other value gets
			// LoggingOptions2012.
			if (ssisContext.SsisVersion < SsisVersion.Ssis2012)
				return new LoggingOptions2008(parentItem);
			return new LoggingOptions2012(parentItem);
		}
		/// <summary>
		/// Initializes a new instance of <see cref="LoggingOptions" /> using the specified parent node.
		/// </summary>
		protected LoggingOptions(IFrameworkItem parentItem)
			: base(parentItem) {
			// Runs before any subclass constructor body, so the collection exists by the time
			// LoggingOptions2008 runs its own private InitializeAstNode.
			this.InitializeAstNode();
		}
		/// <summary>
		/// Gets the reference ID for this element.  This is used to uniquely identify named objects in cases where they can be referred to by multiple objects.
		/// </summary>
		public override string RefId {
			get {
				return null;
			}
		}
		/// <summary>
		/// Adds all default values for the object to the DefaultValues dictionary.
		/// </summary>
		public static void PopulateDefaultValues(LoggingOptions loggingOptions, SsisVersion ssisVersion) {
			// Both defaults are stored as strings: EventFilter as an empty string and FilterKind
			// as the text "1", not as a number.
			loggingOptions.DefaultValues.Add("EventFilter", string.Empty);
			loggingOptions.DefaultValues.Add("FilterKind", "1");
		}
		/// <summary>
		/// Gets the SelectedLogProviders collection that contains data for the selected log providers for package scopes. [XObject]
		/// </summary>
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}SelectedLogProvider", PropertyRole.NameBinding, SchemaType.XObject, true)]
		[AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.NameBinding, SchemaType.XObject, true)]
		public virtual VulcanCollection<SelectedLogProvider> SelectedLogProviders {
			// There is no setter, so the same collection instance stays for the node's whole
			// lifetime, and callers change its contents in place.
			get {
				return this._selectedLogProviders;
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override object GetPropertyValue(string propertyName) {
			// Only "SelectedLogProviders" is resolved here; every other name falls through to the
			// base lookup.
			switch (propertyName) {
				case "SelectedLogProviders":
					return this.SelectedLogProviders;
				default:
					return base.GetPropertyValue(propertyName);
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e) {
			switch (propertyName) {
				case "SelectedLogProviders":
					// The local handler runs first, and the base notification at the end of this
					// method runs for every property name, including this one.
					this._selectedLogProviders_CollectionChanged(sender, e);
					break;
			}
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}
		private void _selectedLogProviders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Only Add and Replace bring in new items that need their PropertyName set, which
			// covers providers added outside ParseChild; Remove, Move and Reset leave the items as
			// they are.
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
				foreach (IFrameworkItem frameworkItem in e.NewItems)
					frameworkItem.XmlMapping.PropertyName = "SelectedLogProviders";
			}
			// The event is raised on this node first, then passed to the notification target if
			// one is attached.
			this.VulcanOnCollectionPropertyChanged("SelectedLogProviders", e);
			if (this.PropertyChangeNotificationTarget != null)
				this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "SelectedLogProviders", e);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
			// CopyFrom, MergeFrom and both incremental emission overrides throw unconditionally
			// for every LoggingOptions.
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) {
			throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForAction(AstEnginePropertyAction action) {
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void EmitXmlForProperty(string propertyName, int index) {
			throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
		}
		private void InitializeAstNode() {
			// Setting ParentItem and PropertyName lets the collection identify its owner and the
			// property it backs.
			this._selectedLogProviders = new VulcanCollection<SelectedLogProvider>() {
				ParentItem = this,
				PropertyName = "SelectedLogProviders"
			};
		}
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
			// Returns the base nodes first, then each direct provider; the providers' own
			// descendants are not flattened in here.
			VulcanCollection<IFrameworkItem> vulcanCollection = new VulcanCollection<IFrameworkItem>();
			vulcanCollection.AddRange(base.DefinedAstNodes());
			// The null check covers a call made before InitializeAstNode has run, such as one made
			// from the base constructor.
			if (this._selectedLogProviders != null) {
				foreach (IFrameworkItem frameworkItem in this._selectedLogProviders)
					vulcanCollection.Add(frameworkItem);
			}
			return vulcanCollection;
		}
		public override string GetSchemaLocalName() {
			// Under the "LoggingOptions" property the element is emitted with the DTS prefix; any
			// other mapping uses the base naming.
			if (this.XmlMapping.PropertyName == "LoggingOptions")
				return "DTS:LoggingOptions";
			return base.GetSchemaLocalName();
		}
		public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
			return new List<IScopeBoundary>() {
				this.ScopeBoundary
			};
		}
		public override IFrameworkItem Duplicate() {
			// Every Duplicate and DuplicateHusk overload at this level throws, so each concrete
			// subclass must override them, as LoggingOptions2008 does.
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
			// The base state is copied before the target type is checked.
			base.DuplicateInto(targetItem, duplicateMapping);
			if (targetItem == null || !typeof(LoggingOptions).IsAssignableFrom(targetItem.GetType()))
				throw new ArgumentException("Provided target node is not of the correct type.");
			LoggingOptions targetNode = (LoggingOptions) targetItem;
			foreach (IFrameworkItem item in this.SelectedLogProviders) {
				// The dictionary indexer throws KeyNotFoundException if the caller's mapping has
				// no entry for a provider. The copy is added to the target before it is filled, so
				// providers [A, B] become [A', B'] in the same order.
				IFrameworkItem duplicateItem = duplicateMapping[item];
				targetNode.SelectedLogProviders.Add((SelectedLogProvider) duplicateItem);
				item.DuplicateInto(duplicateItem, duplicateMapping);
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
			throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
			// Only the exact path "SelectedLogProviders" matches; a deeper path such as
			// "SelectedLogProviders/x" goes to the base resolver.
			if (input.IndexOf("/", StringComparison.Ordinal) < 0 && input == "SelectedLogProviders") {
				return typeof (LoggingOptions).GetProperty("SelectedLogProviders");
			}
			return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties() {
			// No parent properties are listed for this type.
			return new List<PropertyInfo>() {
			};
		}
		public override bool StructureEquals(object value) {
			// Null, or any object that is not a LoggingOptions, compares unequal.
			if (value is LoggingOptions loggingOptions)
				return this.StructureEquals(loggingOptions);
			return false;
		}
		private bool StructureEquals(LoggingOptions value) {
			// Fails fast on a base difference or a count mismatch before any item is compared.
			if (!base.StructureEquals((object) value) || this.SelectedLogProviders.Count != value.SelectedLogProviders.Count)
				return false;
			for (int index = 0; index < this.SelectedLogProviders.Count; ++index) {
				// The comparison is positional and depends on order. Equal references, including
				// two nulls, pass; a null on the left against a non-null item fails; otherwise the
				// provider's structural comparison decides. For example, [A, B] against [B, A]
				// differs unless A and B are structurally equal.
				if (this.SelectedLogProviders[index] != value.SelectedLogProviders[index] && (this.SelectedLogProviders[index] == null || !this.SelectedLogProviders[index].StructureEquals((object) value.SelectedLogProviders[index])))
					return false;
			}
			return true;
		}
		public static string FriendlyTypeNameStatic {
			get {
				// Yields the literal "LoggingOptions" through nameof.
				return nameof(LoggingOptions);
			}
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		[Browsable(false)]
		public override string FriendlyTypeName {
			get {
				return LoggingOptions.FriendlyTypeNameStatic;
			}
		}
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
			List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> list = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
			// Collects the base references first, then each provider's references in collection
			// order.
			list.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			foreach (SelectedLogProvider logProvider in this.SelectedLogProviders)
				list.AddRange(logProvider.GetAllItemsReferencedByDefinedSuccessors());
			return list;
		}
		protected override void ParseChild(XElement child, ParserContext context) {
			// Only SelectedLogProvider elements are handled here; DTS Property elements and all
			// other children go to base.ParseChild.
			if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}SelectedLogProvider")) {
				SelectedLogProvider selectedLogProvider = new SelectedLogProvider(this);
				selectedLogProvider.BimlFile = context.BimlFile;
				selectedLogProvider.XmlMapping.PropertyName = "SelectedLogProviders";
				selectedLogProvider.XmlMapping.FlowFile = context.BimlFile;
				selectedLogProvider.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				ParserContext subContext = context.CreateSubContext(child, selectedLogProvider);
				// The provider is fully parsed before it is added, so a parse exception leaves the
				// collection unchanged. The Add then sets the same PropertyName again through the
				// change handler.
				selectedLogProvider.ParseInto(subContext);
				this.SelectedLogProviders.Add(selectedLogProvider);
			}
			else
				base.ParseChild(child, context);
		}
		/// <summary>
		/// Returns the default value for a given property.  Returns null for properties without default values.
		/// </summary>
		public static object GetDefaultValue(string propertyName) {
			// Uses only the static base lookup; the per-instance DefaultValues filled by
			// PopulateDefaultValues are not consulted.
			return PropertyProvider.GetDefaultValue(propertyName);
		}
		/// <summary>
		/// Returns the default value for a given property.  Returns the default of type T for properties without default values.
		/// </summary>
		public static T GetDefaultValue<T>(string propertyName) {
			return (T) LoggingOptions.GetDefaultValue(propertyName);
		}
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace) {
			string schemaLocalName = this.GetSchemaLocalName();
			// Writes the open tag and its attributes, then either self-closes or writes the
			// children one level deeper followed by the closing tag. With no child nodes the
			// result is a single line such as <DTS:LoggingOptions ... />.
			builder.Append(indentCount, "<{0}", schemaLocalName);
			this.GetBimlAttributeFragment(builder);
			if (includeDefaultNamespace)
				builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
			if (!this.HasAnyBimlChildNodes()) {
				builder.AppendLine(" />");
			}
			else {
				builder.AppendLine(">");
				this.GetBimlChildFragment(builder, indentCount + 1);
				builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
			}
		}
		protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) {
			// Returns true whether or not anything was written; the providers themselves are
			// emitted by the subclass override.
			base.GetBimlChildFragment(builder, indentCount);
			return true;
		}
		protected override bool HasAnyBimlChildNodes() {
			// Any selected provider counts as child content; with none, the base decides.
			if (this.SelectedLogProviders.Count <= 0)
				return base.HasAnyBimlChildNodes();
			return true;
		}
	}
	#endregion
}
