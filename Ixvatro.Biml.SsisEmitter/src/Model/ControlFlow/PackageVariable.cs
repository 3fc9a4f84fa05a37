namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Flow.FlowFramework.Engine.Binding;
    using Flow.FlowFramework.Model;
    using IR;
    using Languages.Biml.Platform;
    using Languages.Biml.Semantics;
    using Model;
    using SsisEmitter.Model.Interfaces;
    using SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Xml;
    using Xml = Ixvatro.Utility.Xml;

    /// <summary>
    /// Abstract base for package variables. CreatePackageVariable picks the concrete type by target
    /// format. Every Duplicate overload and DuplicateHusk here throws NotSupportedException, so
    /// each concrete type has to supply its own.
    /// </summary>
    public abstract class PackageVariable
        : PropertyProvider, IPackageVariable
    {

        #region Constructors
        protected PackageVariable(IFrameworkItem parentItem)
            : base(parentItem)
        {
            this.InitializeAstNode();
        }
        #endregion

        #region Factory Methods
        /// <summary>
        /// The element is not read, so this overload behaves exactly like the two-argument one.
        /// </summary>
        public static IPackageVariable CreatePackageVariable(IFrameworkItem parentItem, object context, XElement element)
        {
            return CreatePackageVariable(parentItem, context);
        }

        public static IPackageVariable CreatePackageVariable(IFrameworkItem parentItem, object context)
        {
            var ssisContext = context as IR.Context;

            // Null or any value that is not a Context raises ArgumentException naming the actual
            // type, or "Null" for null.
            if (!(context is IR.Context))
            {
                throw new ArgumentException(string.Format("{0} is an invalid context. Expected {1}", context != null ? context.GetType().FullName : "Null", typeof(IR.Context).FullName), "context");
            }            

            // The comparison uses the enumeration's underlying values. Every version below
            // Ssis2012 gets the 2008 type, and Ssis2012 or anything above it gets the 2012 type.
            if (ssisContext.SsisVersion < SsisTargetFormatVersion.Ssis2012)
            {
                return new PackageVariable2008(parentItem);
            }
            else
            {
                return new PackageVariable2012(parentItem);
            }         
        }

        #endregion

        #region Properties
        #region Collections
        #endregion

        private bool _isInBrokenLiveBimlScript;

        /// <inheritdoc />
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsInBrokenLiveBimlScript
        {
            get
            {
                return this._isInBrokenLiveBimlScript;
            }
            set
            {
                // Only a real change is announced; setting the current value again raises nothing.
                if (this._isInBrokenLiveBimlScript != value)
                {
                    var oldValue = this._isInBrokenLiveBimlScript;
                    this._isInBrokenLiveBimlScript = value;

                    this.VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", oldValue, this._isInBrokenLiveBimlScript);

                    if (this.PropertyChangeNotificationTarget != null)
                    {
                        // The notification target is told that TemplateIcon16 changed, not this
                        // property. The change to this property itself goes only through
                        // VulcanOnPropertyChanged.
                        this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateIcon16"));
                    }
                }
            }
        }

        #endregion

        #region Interface Implementations
        #region VulcanNotifyPropertyChanged
        #endregion

        /// <summary>
        /// Calls made through the IFrameworkItem interface reach the base implementation directly.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }

        #endregion

        /// <summary>
        /// IDs properties of the class and instantiates any object class that may be required by them.
        /// </summary>
        private void InitializeAstNode()
        {
        }

        public override string GetSchemaLocalName()
        {
            // A variable held in a PackageVariables collection is written as DTS:PackageVariable,
            // and so is one with no property name. Any other mapping uses the base name.
            if (this.XmlMapping.PropertyName == "PackageVariables")
            {
                return "DTS:PackageVariable";
            }

            if (this.XmlMapping.PropertyName == "PackageVariables" ||
                this.XmlMapping.PropertyName == null)
            {
                return "DTS:PackageVariable";
            }

            return base.GetSchemaLocalName();
        }

        /// <inheritdoc />
        /// <summary>Returns list of binding sources for this element.</summary>
        /// <returns>An enumerable of IScopeBoundary objects.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <inheritdoc />
        /// <exception cref="T:System.NotSupportedException">
        ///     Trying to duplicate abstract class, non-abstract derived class
        ///     doesn't define Duplicate method.
        /// </exception>
        /// <summary>
        ///     Duplicate the current object, setting the parent of the new object to the current object's parent. This
        ///     method is equivalent to selecting an element in a visual designer, copying it to the clipboard, and pasting.
        /// </summary>
        /// <returns>The duplicated node.</returns>
        public override IFrameworkItem Duplicate()
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <inheritdoc />
        /// <exception cref="T:System.NotSupportedException">
        ///     Trying to duplicate abstract class, non-abstract derived class
        ///     doesn't define Duplicate method.
        /// </exception>
        /// <summary>
        ///     Duplicate the current object and set the parent of the new object to the supplied parent. This method is
        ///     equivalent to selecting an element in a visual designer and copying it to the clipboard.
        /// </summary>
        /// <param name="parentItem">The parent of the duplicated node.</param>
        /// <returns>The duplicated node.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <inheritdoc />
        /// <exception cref="T:System.ArgumentException">Provided target_node is not of the correct type.</exception>
        /// <summary>
        /// Performs an inplace replacement of duplicateMapping to the provided targetItem. This is done so that
        /// we can leverage an individual object's duplication without duplicating its children recursively
        /// </summary>
        /// <param name="targetItem">The destination object that parameters will be bound. This is usually an AstNodeName or an uninitialized duplication of the current node.</param>
        /// <param name="duplicateMapping"> </param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Any PackageVariable subclass passes, so a variable of one version can be the target
            // for a copy of another version.
            if (targetItem is null || !typeof(PackageVariable).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
        }

        /// <summary>
        /// Duplicates the current node without duplicating any attributes.
        /// </summary>
        /// <param name="parentItem">The parent item to assign to the new node.</param>
        /// <returns>An elemental node with the parent item set and AST defaults.</returns>
        /// <exception cref="T:System.NotSupportedException">
        ///     Trying to duplicate abstract class, non-abstract derived class
        ///     doesn't define Duplicate method.
        /// </exception>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // A variable can sit under the PackageVariables property of Package or of either
            // versioned package type.
            return new List<PropertyInfo>
                       {
                            typeof(Package).GetProperty("PackageVariables"),
                            typeof(Package2008).GetProperty("PackageVariables"),
                            typeof(Package2012).GetProperty("PackageVariables"),
                       };
        }

        /// <inheritdoc />
        public override bool StructureEquals(object value)
        {
            // Unlike the loop-variable mappings, this accepts any PackageVariable, so variables of
            // the two versions can compare equal when their base structure matches.
            if (!(value is PackageVariable thatAstNode))
            {
                return false;
            }

            return this.StructureEquals(thatAstNode);
        }

        /// <summary>
        /// Compares the structure of the current node with the provided node instance.
        /// </summary>
        /// <param name="value">The node against which the current instance is compared.</param>
        /// <returns>True if the node structures are equivalent; false otherwise.</returns>
        private bool StructureEquals(PackageVariable value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A user-friendly name for this particular version of the item that matches the documentation
        /// </summary>
        public new static string FriendlyTypeNameStatic 
        {
            get
            {
                return "Package Variable";
            }
        }

        /// <inheritdoc />
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get { return FriendlyTypeNameStatic; }
        }

        /// <inheritdoc />
        public new static object GetDefaultValue(string propertyName)
        {
            return PropertyProvider.GetDefaultValue(propertyName);
        }

        /// <inheritdoc />
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // The cast throws InvalidCastException on a type mismatch, and NullReferenceException
            // for a null default when T is a value type.
            return (T)PropertyProvider.GetDefaultValue(propertyName);
        }

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            var schemaLocalName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", schemaLocalName);

            this.GetBimlAttributeFragment(builder);
            // Only the outermost fragment carries the default namespace.
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.example/SsisEmitter.xsd\"");
            }

            // The element self-closes when there are no child nodes. Otherwise its children are
            // indented one level deeper and a matching closing tag follows.
            if (!this.HasAnyBimlChildNodes()) 
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");
            this.GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
            }
        }
    }
}
