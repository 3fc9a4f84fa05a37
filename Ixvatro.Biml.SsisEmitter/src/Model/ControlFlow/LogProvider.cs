namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    using IR;
    using Interfaces;
    using Interfaces.ControlFlow;
    using Ixvatro.Flow.FlowFramework;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data.SqlTypes;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml.Linq;
    using Ixvatro.Languages.Biml.Platform;
    using IReferenceableItem = Ixvatro.Flow.FlowFramework.Model.IReferenceableItem;

    #nullable enable
    /// <summary>
    /// Abstract base for log provider nodes. CreateLogProvider builds the concrete object, choosing
    /// LogProvider2008 or LogProvider2012 by the context's SsisVersion.
    /// </summary>
    public abstract class LogProvider : ControlFlowBase, ILogProvider
    {
        private bool _isInBrokenLiveBimlScript;


        /// <summary>
        /// Initializes a new instance of the <see cref="LogProvider"/> class.
        /// </summary>
        /// <param name="parentItem">The parent <see cref="IFrameworkItem"/>.</param>
        protected LogProvider(IFrameworkItem parentItem) : base(parentItem)
        {
            // Base constructors run before derived ones. So while this runs,
            // LogProvider2012._properties is still null, and a derived class's own
            // InitializeAstNode has not yet run.
            InitializeAstNode();
        }

        /// <summary>
        /// Creates a new instance of the type of <see cref="LogProvider"/> matching the
        /// SSIS version of the provided context.
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="context"></param>
        /// <param name="element"></param>
        public static LogProvider CreateLogProvider(IFrameworkItem parentItem, object context, XElement element)
        {
            // The element is not read here; the variant depends only on the context's SSIS
            // version.
            return CreateLogProvider(parentItem, context);
        }

        /// <summary>
        /// Creates a new instance of the type of <see cref="LogProvider"/> matching the
        /// SSIS version of the provided context.
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="context"></param>
        public static LogProvider CreateLogProvider(IFrameworkItem parentItem, object context)
        {
            // `as` yields null both for a null context and for any object that is not a Context,
            // so both cases reach the ArgumentException below.
            Context castContext = context as Context;

            if (castContext == null)
            {
                throw new ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof(Context).FullName), "context");
            }

            // Any SsisVersion below Version2012 gets the 2008 model; Version2012 and everything
            // after it gets the 2012 model. The cast gives both branches of the conditional a
            // common type.
            return castContext.SsisVersion < SsisVersion.Version2012 ? 
                (LogProvider)new LogProvider2008(parentItem) : 
                new LogProvider2012(parentItem);
        }

    #region Properties
        
        /// <summary>
        /// Gets the ID of current object for use in Dependency Analysis or Reference Binding Symtable.
        /// </summary>
        public override string RefId
        {
            get
            {
                // Log providers supply no reference ID.
                return null;
            }
        }


        /// <summary>
        /// Derived classes declare their own private InitializeAstNode. It does not override this
        /// one, and each constructor calls only the one declared in its own class.
        /// </summary>
        private void InitializeAstNode()
        {
        }
        /// <summary>
        /// Gets or sets the flag indicating whether this element is within a broken Live BIML script.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsInBrokenLiveBimlScript {
            get {return _isInBrokenLiveBimlScript;}
            set {
                // Assigning the current value is a no-op and raises no notification.
                if (_isInBrokenLiveBimlScript != value)
                {
                    // The old value is captured before the write so the change event can report
                    // both values.
                    var oldValue = _isInBrokenLiveBimlScript;
            
                    _isInBrokenLiveBimlScript = value;
                    VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", oldValue, _isInBrokenLiveBimlScript);
            
                    // With no notification target attached, only the local VulcanOnPropertyChanged
                    // fires; a change to this flag is also announced to the target as a
                    // TemplateIcon16 change.
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateIcon16"));
                    }
                }
            }
        }

    #endregion

        /// <summary>
        /// Following the XmlMapping, it is this element's XAML schema name with the appropriate namespace prefix.
        /// </summary>
        /// <returns>
        /// Returns the full XAML schema name with the appropriate namespace prefix.
        /// </returns>
        public override string GetSchemaLocalName()
        {
            
            if (this.XmlMapping.PropertyName == "LogProviders")
            {
            return "DTS:LogProvider";
            }
            
            // Mapped under LogProviders, or with no property name at all, the element is written
            // as DTS:LogProvider.
            if (this.XmlMapping.PropertyName == "LogProviders" || this.XmlMapping.PropertyName == null)
            {
            return "DTS:LogProvider";
            }
            
            if (this.XmlMapping.PropertyName == "LogProviders" || this.XmlMapping.PropertyName == null)
            {
            return "DTS:LogProvider";
            }
            
            // Reached only for a non-null property name other than LogProviders.
            return base.GetSchemaLocalName();
        }

    #region Binding

        /// <summary>
        /// Returns a collection of the scope boundaries bound to specific properties of the current item.
        /// </summary>
        /// <returns>Collection of the binding scope boundaries of the current item.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The only scope boundary is the item's own ScopeBoundary.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

    #endregion
        /// <summary>
        /// Creates a deep copy of the item and sets the new item's parent to null.
        /// </summary>
        /// <returns>The deep copy of the item.</returns>
        public override IFrameworkItem Duplicate()
        {
            // These throw NotSupportedException; every concrete variant must override all copy
            // methods itself.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
	    /// Creates a copy of the item in the provided target item.  Invoked from the subclass's "deep" copy method.
	    /// </summary>
	    /// <param name="duplicateMapping">A hashtable containing mappings of the source items of the current duplicate operation
        /// to their corresponding duplicate item.</param>
	    /// <returns>The duplicate item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Creates a copy of this item and sets the parent of the new item to the provided parent item.
        /// </summary>
        /// <param name="parentItem">The item that will act as the parent of the duplicated item.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
	    /// Creates a copy of the item in the provided target item.  Invoked from the subclass's "deep" copy method.
	    /// </summary>
	    /// <param name="parentItem">The item that will act as the parent of the duplicated item.</param>
	    /// <param name="duplicateMapping">A hashtable containing mappings of the source items of the current duplicate operation
        /// to their corresponding duplicate item.</param>
	    /// <returns>The duplicate item.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
	    /// Copies the contents of this object into the target object
	    /// target while retaining the parents of the target.
	    /// </summary>
	    /// <param name="targetItem">The target item that will have this item's contents copied into.</param>
	    /// <param name="duplicateMapping">A hashmap that contains a mapping between source items and their corresponding new instances.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the target is checked, so a null or non-LogProvider target
            // is rejected only after base copying has happened.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || !typeof(LogProvider).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
        }

        /// <summary>
        /// Returns an empty husk of the item.  XObjects in the husk do not have children.
        /// </summary>
        /// <param name="parentItem">The parent item of the newly created item.</param>
        /// <returns>A framework item without children XObjects whose parent is the provided item.</returns>
	    [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// For an XML parse path (e.g. Package.Properties.Property.Name), this method returns a .NET 
        /// type or property.  
        /// </summary>
        /// <param name="input">Input string to be parsed.</param>
        /// <returns>Custom attribute provider.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
        
            var indexOfFirstDotInInput = input.IndexOf("/", StringComparison.Ordinal);
            return ControlFlowBase.GetReflectionInfoFromXmlParsePath(input);
        }
    
        /// <summary>
        /// For a given AST node, returns the collection of properties that could refer to a child.
        /// </summary>
        /// <returns>Collection of properties that could refer to a child.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            
            // Parent properties that can hold a log provider. GetProperty returns null for any of
            // these types that lacks a LogProviders property.
            return new List<PropertyInfo>()
            {
                typeof(Package).GetProperty("LogProviders"),
                typeof(Package2008).GetProperty("LogProviders"),
                typeof(Package2012).GetProperty("LogProviders")
            };
        }

        /// <summary>
        /// Determines if the value provided recursively has the same structure as <c>this</c> item.
        /// </summary>
        /// <param name="value">The item being compared to <c>this</c>.</param>
        /// <returns>Returns <c>true</c> if the items have the same structure.  <c>false</c> otherwise.</returns>
        public override bool StructureEquals(object value)
        {
            // A null value or one that is not a LogProvider compares as false without reaching the
            // base comparison.
            LogProvider castValue = value as LogProvider;
            
            return (castValue != null && this.StructureEquals(castValue));
        }
        
        /// <summary>
        /// Adds nothing beyond the base comparison; each variant extends it with its own members.
        /// </summary>
        private bool StructureEquals(LogProvider value)
        {
            if (!base.StructureEquals(value))
                return false;
            
            return true;
        }

        /// <summary>
        /// Provides access to a static string that provides the friendly type name of the class.  The
        /// friendly type name typically does not include any namespace or reference other structures
        /// that might make the name unnecessarily long or complex.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            // Static and hidden with `new` in each variant, so the result follows the type named
            // at compile time. FriendlyTypeName is virtual and follows the runtime type.
            get{return "LogProvider";}
        }

        /// <summary>
        /// Provides access to a property that provides the friendly type name of the class.  The
        /// friendly type name typically does not include any namespace or reference other structures
        /// that might make the name unnecessarily long or complex.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get{return FriendlyTypeNameStatic;}
        }
    /// <summary>
        /// Provides access to the static DefaultValue attributes.  Primary usage is data binding via a
        /// static context.
        /// </summary>
        /// <param name="propertyName">The property name to determine the data type of in the assembly's DefaultValues metadata container.</param>
        /// <returns>An object representing the value of the defined default value.</returns>
        public static object GetDefaultValue(string propertyName)
        {
            return ControlFlowBase.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Provides access to the DefaultValue attributes.  Primary usage is data binding via a
        /// static context.
        /// </summary>
        /// <typeparam name="T">The expected data type in order to do a quick value assignment.</typeparam>
        /// <param name="propertyName">The property name to retrieve the default value for.</param>
        /// <returns>The property's default value.</returns>
        public static T GetDefaultValue<T>(string propertyName)
        {

            // The cast throws InvalidCastException when the stored default is not a T. For a
            // value-type T, a null default throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }
    
#region Translation
        /// <summary>
        /// Parses the current framework element and returns a fragment of Biml that corresponds to its implementation.
        /// </summary>
        /// <param name="builder">StringBuilder typed object whose append methods affect the output</param>
        /// <param name="indentCount">Number of tabs the text should be indented.</param>
        /// <param name="includeDefaultNamespace">Determines whether or not to include the default Biml Schema</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Output shape: the start tag with its attributes and optional namespace, then either
            // " />" when there are no child nodes, or children one level deeper plus a closing
            // tag. With indentCount 2, children are written at 3 and the closing tag at 2.
            string schemaName = GetSchemaLocalName();
            builder.Append(indentCount,@"<{0}", schemaName);
            GetBimlAttributeFragment(builder);
        
            // The namespace attribute is written before ">" or " />", so it stays inside the start
            // tag.
            if (includeDefaultNamespace) builder.Append(@" xmlns=""http://schemas.ixvatro.com/SsisEmitter.xsd""");
        
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(@" />");
                return;
            }

            builder.AppendLine(">");
            GetBimlChildFragment(builder, indentCount+1);
            builder.AppendLine(indentCount, @"</{0}>", schemaName);
            return;
        
        }
#endregion

#region Interface Implementation
        
        /// <summary>
        /// Ensures that methods for notifying that a property changed are exposed for the IFrameworkItem interface.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            // Routes the interface call to the base implementation.
            base.ForceNotifyPropertyChanged(propertyName);
        }
#endregion
    }
}
