/*
 * Models one SSIS connection manager as an abstract node in the emitter's Biml object tree, and
 * the static factory picks a 2008 or 2012 subclass from the SSIS version carried by the parse
 * context. Each instance holds an optional DTS namespace string and an ordered collection of
 * property expressions. The node is filled from XML by ParseAttribute and ParseChild and written
 * back as Biml text by GetBimlFragment and its helpers. Setting properties or changing the
 * collection raises change notifications through the framework's change infrastructure. The
 * constructor must create the expression collection before any parse, copy or serialization
 * touches it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Collections;
using System.Linq.Expressions;
using Ixvatro.Biml.SsisEmitter.IR;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Languages;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Diagnostics;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Logging.LogElements;
using Ixvatro.Utility.Tuples;
using Ixvatro.Utility.Xml;
using Ixvatro.Languages.Biml.Transformation;

using Ixvatro.Utility.Xml;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// <para>Container for an OLE DB, ODBC, ADO.NET, Excel, Flat File, or SMTP connection.</para>
    /// <para>Contained in following elements: <see cref="IPackage"/>, <see cref="IProject"/></para>
    /// <para>Contains following elements: <see cref="IPropertyExpression"/></para>
    /// </summary> 
	public abstract class ConnectionManager : ControlFlowBase, IConnectionManager
	{
		/// <summary>
		/// When true, RefId uses the project-scoped path and ignores the parent item.
		/// </summary>
		public bool IsProjectConnection { get; set; }
		protected ConnectionManager(
			IFrameworkItem parentItem) 
            : base(
            parentItem)
		{
			// Expressions returns the field directly, so without this call ParseChild,
			// DefinedAstNodes and serialization would all throw NullReferenceException on a fresh
			// instance.
			InitializeAstNode();
		}



		/// <summary>
		/// The XML element is accepted but not used; the choice of subclass depends only on the
		/// context.
		/// </summary>
		public static IConnectionManager CreateConnectionManager(
			IFrameworkItem parentItem,
			object context,
			XElement element)
		{
			return CreateConnectionManager(parentItem, context);
		}

		public static IConnectionManager CreateConnectionManager(
			IFrameworkItem parentItem,
			object context)
		{
			var frameworkContext = context as Context;
			// A null context fails this test too, and the message then reads "Null is an invalid
			// context" instead of a type name.
			if (!(context is Context))
			{
                throw new ArgumentException(
					string.Format(@"{0} is an invalid context. Expected {1}", context == null
					? "Null"
					: context.GetType().FullName,
					typeof(Context).FullName),
					"context");
			}
			// Versions ordered below Ssis2012 get the 2008 model, while Ssis2012 and any later
			// enum value get the 2012 model.
			if (frameworkContext.SsisVersion < SsisVersion.Ssis2012)
			{
                return new ConnectionManager2008(parentItem);
            }
			else
			{
                return new ConnectionManager2012(parentItem);
            }
		}

		public override string RefId 
		{
			get
			{
				// Example: a project connection named "Src" yields
				// "Project.ConnectionManagers[Src]", whatever its parent is.
				if (this.IsProjectConnection)
				{
					return string.Format(
						CultureInfo.CurrentCulture,
						@"Project.ConnectionManagers[{0}]",
						this.Name);
				}

				var provider = ParentItem as PropertyProvider;
				// Example: under a PropertyProvider whose RefId is "Pkg", a connection named "Src"
				// yields "Pkg.ConnectionManagers[Src]"; under any other parent it yields just
				// "Src".
				if (provider != null)
				{
					return string.Format(
						CultureInfo.CurrentCulture,
						@"{0}.ConnectionManagers[{1}]",
						provider.RefId,
						this.Name);
				}

				return this.Name;
			}
		}

        /// <summary>
        /// Registers the package-level defaults for subclasses: an empty Description, and
        /// DelayValidation false converted to the given SSIS version's representation.
        /// </summary>
        protected void PopulateDefaultValues(SsisVersion ssisVersion)
		{
            DefaultValues.Add(@"Description", string.Empty);
			DefaultValues.Add(@"DelayValidation", Utility.ConvertValue(
				false,
				ssisVersion));
		}
		


private string _dtsNamespace;
private bool _isDtsNamespaceExplicitlySet;
/// <summary>
/// Counts every assignment that passes the read-only check, including ones that leave the value
/// unchanged.
/// </summary>
private int _countSetDtsNamespace;
private VulcanCollection<PropertyExpression> _expressions;

[AstXNameBinding(@"{http://www.w3.org/2000/xmlns/}DTS")]
    public string DtsNamespace
    {
        get
        {
            return _dtsNamespace;
        }
        set
        {
            // Assignments to a read-only node are silently dropped unless the global override flag
            // is on, and they are then not counted either.
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
            {
                return;
            }
            _countSetDtsNamespace++;
            // With change events globally disabled, the value is stored and marked explicit only
            // if it differs, and no notification is raised.
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
                if (_dtsNamespace != value)
                {
                    _isDtsNamespaceExplicitlySet = true;
                }
                _dtsNamespace = value;
                return;
            }
            // Notifications fire only on a real change, with the previous value captured before
            // the field is overwritten.
            if (_dtsNamespace != value)
            {
                var oldValue = _dtsNamespace;
                _dtsNamespace = value;
                _isDtsNamespaceExplicitlySet = true;
                VulcanOnPropertyChanged(@"DtsNamespace", oldValue, _dtsNamespace);
                if (null != PropertyChangeNotificationTarget)
                {
                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"DtsNamespace"));
                }
            }
        }
    }

/// <summary>
/// The property has no setter; callers change the existing collection in place rather than replace
/// it.
/// </summary>
[AstXNameBinding(@"{www.microsoft.com/SqlServer/Dts}PropertyExpression", PropertyRole.Default, SchemaType.Element, true)]
    public VulcanCollection<PropertyExpression> Expressions
    {
        get
        {
            return _expressions;
        }
    }


        [EditorBrowsable(EditorBrowsableState.Advanced)]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
public override object GetPropertyValue(string propertyName)
{
// Resolves a property by its string name, and any name not handled here falls through to the base
// class.
if (propertyName == @"DtsNamespace")
{
    return DtsNamespace;
}
if (propertyName == @"Expressions")
{
    return Expressions;
}
return base.GetPropertyValue(propertyName);
}

/// <summary>
/// Implement IVixNotifyPropertyChanged
/// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
public override void NotifyCollectionPropertyChanged(
    object sender, 
    string propertyName, 
    NotifyCollectionChangedEventArgs e)
{
    // Collection changes for Expressions go through the local handler first, and the base class is
    // notified in every case.
    if (propertyName == @"Expressions")
    {
        _expressions_CollectionChanged(sender, e);
    }
    base.NotifyCollectionPropertyChanged(sender, propertyName, e);
}

private void _expressions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
{
    // Only Add and Replace carry new items to stamp. Every new item must implement
    // IXObjectMappingProvider, or the cast throws InvalidCastException.
    if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
    {
        foreach (var item in e.NewItems)
        {
            ((IXObjectMappingProvider)item).XmlMapping.PropertyName = @"Expressions";
        }
    }
    // The node raises its own collection event first and then forwards the same event to the
    // notification target, if one is attached.
    VulcanOnCollectionPropertyChanged(@"Expressions", e);
    if (null != PropertyChangeNotificationTarget)
    {
        PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, @"Expressions", e);
    }
}

/// <summary>
/// Implement IFrameworkItem
/// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
{
    // Copying and merging always throw for this node type.
    throw new NotImplementedException(@"The parent language is not interactive and consequently does not support object copying.");
}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
{
    throw new NotImplementedException(@"The parent language is not interactive and consequently does not support object merging.");
}

/// <summary>
/// Implement IFrameworkItem Incremental Changes
/// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
public override void EmitXmlForAction(AstEnginePropertyAction action)
{
    // Incremental XML emission is likewise unavailable, both per action and per property.
    throw new NotImplementedException(@"The parent language is not interactive and consequently does not support incremental XML emission.");
}

        [EditorBrowsable(EditorBrowsableState.Advanced)]
public override void EmitXmlForProperty(string propertyName, int index)
{
    throw new NotImplementedException(@"The parent language is not interactive and consequently does not support incremental XML emission.");
}

private void InitializeAstNode()
{
_expressions = new VulcanCollection<PropertyExpression>();
// Giving the collection its parent and property name ties each later item to this node and to the
// Expressions slot.
_expressions.ParentItem = this;
_expressions.PropertyName = @"Expressions";
}

/// <summary>
/// Set to true if this object is within a live bimlscript block 
/// that failed to execute at some point during the previous Biml parse.
/// </summary>
private bool _isInBrokenLiveBimlScript;

/// <summary>
/// Set to true if this object is within a live bimlscript block
/// that failed to execute at some point during the previous Biml parse.
/// This allows Biml content to remain in the model and be manipulated
/// by the designer tools even if its bimlscript is not successfully executing.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Advanced)]
[Browsable(false)]
    public override bool IsInBrokenLiveBimlScript
    {
        get
        {
            return _isInBrokenLiveBimlScript;
        }
        set
        {
            // Only a real change raises events. The local event carries this property's name,
            // while the target is told that TemplateIcon16 changed.
            if (_isInBrokenLiveBimlScript != value)
            {
                var oldValue = _isInBrokenLiveBimlScript;
                _isInBrokenLiveBimlScript = value;
                VulcanOnPropertyChanged(@"IsInBrokenLiveBimlScript", oldValue, _isInBrokenLiveBimlScript);
                if (null != PropertyChangeNotificationTarget)
                {
                    PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"TemplateIcon16"));
                }
            }
        }
    }

    /// <summary>
    /// List of child items for this object
    /// </summary>
    public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
    {
        // Builds a new list on every call, holding the base class's nodes first and then each
        // expression in collection order.
        VulcanCollection<IFrameworkItem> localCollection = new VulcanCollection<IFrameworkItem>();
        localCollection.AddRange(base.DefinedAstNodes());
		if (this._expressions != null)
		{
			foreach (var item in this._expressions)
			{
				localCollection.Add(item);
			}
		}
        return localCollection;
    }

	public override string GetSchemaLocalName()
	{
		// need to override so that Connections and ConnectionManagers can share the schema element type;
		// unfortunately that allows connections to pick up the same elements as connection managers
        if(this.XmlMapping.PropertyName == @"ConnectionManagers")
		{
			return @"DTS:ConnectionManager";
		}
        if(this.XmlMapping.PropertyName == @"ConnectionManagers" || this.XmlMapping.PropertyName == null)
		{
			return @"DTS:ConnectionManager";
		}
        if(this.XmlMapping.PropertyName == @"ConnectionManagers" || this.XmlMapping.PropertyName == null)
		{
			return @"DTS:ConnectionManager";
		}
		return base.GetSchemaLocalName();
	}

	#region IBindingEvaluationContextProvider Implementation
    /// <summary>
    /// Indicates which contexts are available to bindings within this hierarchy
    /// </summary>
	public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
	{
	    // Bindings inside this node see only this node's own scope boundary.
	    return new List<IScopeBoundary>
	    {
	        this.ScopeBoundary,
	    };
	}
	#endregion


		#region IFrameworkItem Know How

    	/// <summary>
    	/// Infrastructure - KnowHow - Duplicate
    	/// </summary>
    	/// <remarks>
    	/// Used to create a copy of this particular instance
    	/// </remarks>
		public override IFrameworkItem Duplicate()
		{
            // Every Duplicate overload throws here, so each concrete subclass must supply its own
            // duplication.
            throw new NotSupportedException(@"Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

    	[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException(@"Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			throw new NotSupportedException(@"Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			throw new NotSupportedException(@"Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			// The base copy runs before the type check, so base state may already be written when
			// a wrong-typed target throws ArgumentException.
			base.DuplicateInto(targetItem, duplicateMapping);
			if (targetItem == null || !typeof(ConnectionManager).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException(@"Provided target node is not of the correct type.");
			}

			var item = (ConnectionManager)targetItem;
			// Copying through the setter means a read-only target silently keeps its old
			// namespace.
			item.DtsNamespace = this.DtsNamespace;
		foreach (var child in Expressions)
		{
			// Every expression must already have a duplicate in duplicateMapping, or the indexer
			// throws KeyNotFoundException. Each duplicate is added to the target before its own
			// contents are copied in.
			var duplicateChild = duplicateMapping[child];
			item.Expressions.Add((PropertyExpression)duplicateChild);
			child.DuplicateInto(duplicateChild, duplicateMapping);
		}
		}

    	[EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException(@"Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
	}
        #endregion


		#region Xml Mapping Reflection Helpers
    	[EditorBrowsable(EditorBrowsableState.Advanced)]
		public new static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
		{
			// Only single-segment inputs are matched here, and inputs containing "/" always go to
			// the base class. A null input throws NullReferenceException at IndexOf.
			if (input.IndexOf("/", StringComparison.Ordinal) < 0)
			{
		if (input == @"{http://www.w3.org/2000/xmlns/}DTS")
		{
			return typeof(ConnectionManager).GetProperty(@"DtsNamespace");
		}
		if (input == @"Expressions")
		{
			return typeof(ConnectionManager).GetProperty(@"Expressions");
		}
			}

			return ControlFlowBase.GetReflectionInfoFromXmlParsePath(input);
		}

		/// <summary>
		/// Infrastructure - Xml Mapping
		/// </summary>
		/// <remarks>
		/// Returns potential parent properties for this Language.
		/// </remarks>
    	[EditorBrowsable(EditorBrowsableState.Advanced)]
		public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
		{
			// Lists the ConnectionManagers properties of the three package types as the places
			// where this node may appear.
			return
			new List<PropertyInfo>
			{
				typeof(Package).GetProperty(@"ConnectionManagers"),
				typeof(Package2008).GetProperty(@"ConnectionManagers"),
				typeof(Package2012).GetProperty(@"ConnectionManagers"),
			};

		}

		/// <summary>
		/// Infrastructure - Structure Equals
		/// </summary>
		/// <remarks>
		/// Runs a general structure equivalency test. Useful for parsing tests and other infrastructure.
		/// </remarks>
		public override bool StructureEquals(object value)
		{
		    // Null or a value of any other type compares unequal.
		    var otherAstNode = value as ConnectionManager;
		    return null != otherAstNode && this.StructureEquals(otherAstNode);
		}
		private bool StructureEquals(ConnectionManager value)
		{
			if (!base.StructureEquals(value)) return false;
            
			// Namespace strings are compared ordinally, so a null namespace and an empty one count
			// as different.
			if (this.DtsNamespace != value.DtsNamespace) return false;
			if(this.Expressions.Count != value.Expressions.Count)
			{
				return false;
			}
			// Expressions are compared pairwise by position. Identical references are skipped, and
			// a null on this side facing a different item makes the nodes unequal.
			for(int i = 0; i < this.Expressions.Count; i++)
			{
				if (this.Expressions[i] != value.Expressions[i])
				{
					if(this.Expressions[i] == null || !this.Expressions[i].StructureEquals(value.Expressions[i]))
					{
						return false;
					}
				}
			}

			return true;
		}
		#endregion

    	public static string FriendlyTypeNameStatic { get { return @"ConnectionManager"; } }

    	/// <summary>
    	/// Type Name
    	/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
    	public override string FriendlyTypeName
        {
            // The instance name always matches the static one.
            get { return FriendlyTypeNameStatic; }
        }

		#region Validation
		public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
		{
		    // Gathers the base class's references first, then each expression's references in
		    // collection order.
		    var returnList = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            returnList.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
			foreach (var child in Expressions)
			{
                returnList.AddRange(child.GetAllItemsReferencedByDefinedSuccessors());
			}

		    return returnList;
		}
		#endregion


		#region Incremental Xml Parsing
		/// <summary>
		/// Infrastructure - Incremental Xml Parsing
		/// </summary>
		/// <remarks>
		/// Called when parsing is to occur on a single attribute of an element
		/// </remarks>
		protected override void ParseAttribute(XAttribute attribute, ParserContext context)
		{
		    // The attribute is annotated with this node and the property name so the XML attribute
		    // can later be traced back to DtsNamespace.
		    if (attribute.Name == @"{http://www.w3.org/2000/xmlns/}DTS")
			{
				this.DtsNamespace = attribute.Value;
				attribute.AddAnnotation(this);
				attribute.AddAnnotation(@"DtsNamespace");
				return;
			}

			base.ParseAttribute(attribute, context);
		}

		/// <summary>
		/// Infrastructure - Incremental Xml Parsing
		/// </summary>
		/// <remarks>
		/// Called when parsing should occur on a single child-element of an element
		/// </remarks>
		protected override void ParseChild(XElement child, ParserContext context)
		{
			if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}PropertyExpression"))
			{
				// The expression gets its file, mapping name and change-tracking setting before
				// parsing, so its own parse already sees them.
				var item = new PropertyExpression(this);
				item.BimlFile = context.BimlFile;
				item.XmlMapping.PropertyName = @"Expressions";
				item.XmlMapping.FlowFile = context.BimlFile;
				item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
				var subContext = context.CreateSubContext(child, item);
				item.ParseInto(subContext);
				// The item is added only after it has been fully parsed, and the add then passes
				// through the collection-change path again.
				Expressions.Add(item);
				return;
		}
			base.ParseChild(child, context);
		}
		#endregion

		#region Default Value Management
		/// <summary>
		/// Because the default is null, a node that never sets a namespace writes no xmlns:DTS
		/// attribute.
		/// </summary>
		public static string DtsNamespaceDefaultValue { get { return null; } }

public static object GetDefaultValue(string propertyName)
{
		if (propertyName == @"DtsNamespace")
		{
			// Names this class does not own fall back to the control-flow defaults.
			return DtsNamespaceDefaultValue;
	}
	return ControlFlowBase.GetDefaultValue(propertyName);
}

public static T GetDefaultValue<T>(string propertyName)
{
	// The result is a plain cast, so asking for DtsNamespace with a value-type T throws
	// NullReferenceException on the null default.
	return (T)GetDefaultValue(propertyName);
}
		#endregion

        #region Xml Generation

    	[EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Example: with no expressions and no base children the output is a single
            // self-closing line such as <DTS:ConnectionManager xmlns:DTS="..." />; otherwise the
            // children go one indent deeper, between matching open and close tags.
            string localName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", localName);
            this.GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                // Only the outermost fragment normally asks for the default namespace, and nested
                // expressions are emitted with false.
                builder.Append(@" xmlns=""http://schemas.ixvatro.com/SsisEmitter.xsd""");
            }
            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }
            builder.AppendLine(">");
            this.GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", localName);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The namespace value is escaped for use in an attribute, so quotes or angle brackets
            // in it cannot break the tag.
            if (null != this.DtsNamespace)
            {
                builder.Append(@" xmlns:DTS=""{0}""", UnencodedXml.EscapeXmlAttribute(this.DtsNamespace == null ? string.Empty : this.DtsNamespace.ToString()));
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);

            // The base class's children come first, followed by each expression in collection
            // order.
            if (Expressions.Count > 0)
            {
            foreach (PropertyExpression child in Expressions)
            {
                child.GetBimlFragment(builder, indentCount, false);
            }
            }

            // Always reports true, whether or not any child was written.
            return true;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-empty Expressions collection is enough to force the open and close tag form.
            return (Expressions.Count > 0) || base.HasAnyBimlChildNodes();
        }
        #endregion
    void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
    {
        // The explicit interface member simply forwards to the base implementation.
        base.ForceNotifyPropertyChanged(propertyName);
    }
    }
}
