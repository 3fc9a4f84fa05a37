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
    using IReferenceableItem = Ixvatro.Flow.FlowFramework.Model.IReferenceableItem;

    #nullable enable
    /// <summary>
    /// Model used for SSIS versions below Version2012. It declares no collection of its own, so the
    /// Properties it writes are the inherited member.
    /// </summary>
    public class LogProvider2008 : LogProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogProvider2008"/> class.
        /// </summary>
        /// <param name="parentItem">The parent <see cref="IFrameworkItem"/>.</param>
        public LogProvider2008(IFrameworkItem parentItem) : base(parentItem)
        {
            // Calls this class's own private InitializeAstNode; the base one has already run.
            InitializeAstNode();
        }


        private void InitializeAstNode()
        {
        }

#region Binding

        /// <summary>
        /// Returns a collection of the scope boundaries bound to specific properties of the current item.
        /// </summary>
        /// <returns>Collection of the binding scope boundaries of the current item.</returns>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>() { ScopeBoundary };
        }

#endregion
        /// <summary>
        /// Creates a deep copy of the item and sets the new item's parent to null.
        /// </summary>
        /// <returns>The deep copy of the item.</returns>
        public override IFrameworkItem Duplicate()
        {
            // Passes the current ParentItem, so the copy receives the same parent as the source.
            return this.Duplicate(this.ParentItem);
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
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Creates a copy of this item and sets the parent of the new item to the provided parent item.
        /// </summary>
        /// <param name="parentItem">The item that will act as the parent of the duplicated item.</param>
        /// <returns>The duplicated item.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh mapping per top-level copy keeps source-to-duplicate pairs from carrying
            // over between separate copy operations.
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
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
            // Fills duplicateMapping with source-to-duplicate definitions. The next two lines
            // index duplicateMapping[this], which throws KeyNotFoundException if no entry for this
            // was added.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Contents are copied only after the mapping exists, so references among the copied
            // items can be resolved through it.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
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
            base.DuplicateInto(targetItem, duplicateMapping);

            // Null, or a target that is not a LogProvider2008 or subclass, throws after the base
            // copy has run.
            if (targetItem == null || !typeof(LogProvider2008).IsAssignableFrom(targetItem.GetType()))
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
            // Only the XML mapping names are carried over. The nested initializer assigns into the
            // XmlMapping object the constructor already created, rather than replacing it.
            return new LogProvider2008(parentItem)
            {
                XmlMapping =
                {
                    PropertyName = this.XmlMapping.PropertyName,
                    XmlElementName = this.XmlMapping.XmlElementName
                }
            };
        }

        /// <summary>
        /// For an XML parse path (e.g. Package.Properties.Property.Name), this method returns a .NET 
        /// type or property.  
        /// </summary>
        /// <param name="input">Input string to be parsed.</param>
        /// <returns>Custom attribute provider.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
        
            var indexOfFirstDotInInput = input.IndexOf("/", StringComparison.Ordinal);
            return LogProvider.GetReflectionInfoFromXmlParsePath(input);
        }
    
        /// <summary>
        /// For a given AST node, returns the collection of properties that could refer to a child.
        /// </summary>
        /// <returns>Collection of properties that could refer to a child.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            
            // Hidden with `new`: asking this type directly returns an empty list, not the base
            // list of Package properties.
            return new List<PropertyInfo>()
            {
            }
            ;
        }

        /// <summary>
        /// Determines if the value provided recursively has the same structure as <c>this</c> item.
        /// </summary>
        /// <param name="value">The item being compared to <c>this</c>.</param>
        /// <returns>Returns <c>true</c> if the items have the same structure.  <c>false</c> otherwise.</returns>
        public override bool StructureEquals(object value)
        {
            // Exact-type comparison: a LogProvider2012, or a plain LogProvider of another kind,
            // never matches.
            LogProvider2008 castValue = value as LogProvider2008;
            
            return (castValue != null && this.StructureEquals(castValue));
        }
        
        private bool StructureEquals(LogProvider2008 value)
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
        public static new string FriendlyTypeNameStatic
        {
            get{return "LogProvider2008";}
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
        public static new object GetDefaultValue(string propertyName)
        {
            // The default lookup is shared with LogProvider, so this variant has no defaults of
            // its own.
            return LogProvider.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Provides access to the DefaultValue attributes.  Primary usage is data binding via a
        /// static context.
        /// </summary>
        /// <typeparam name="T">The expected data type in order to do a quick value assignment.</typeparam>
        /// <param name="propertyName">The property name to retrieve the default value for.</param>
        /// <returns>The property's default value.</returns>
        public static new T GetDefaultValue<T>(string propertyName)
        {

            return (T)LogProvider.GetDefaultValue(propertyName);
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
            // Same start tag, attributes, and children sequence as the base class; the children
            // come from this class's GetBimlChildFragment.
            string schemaName = GetSchemaLocalName();
            builder.Append(indentCount,@"<{0}", schemaName);
            GetBimlAttributeFragment(builder);
        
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

        /// <summary>
        /// Second pass, translating child XObjects to Biml
        /// </summary>
        /// <param name="builder">StringBuilder typed object whose append methods affect the output</param>
        /// <param name="indentCount">Number of tabs the text should be indented.</param>
        /// <returns>Returns true if any child elements exist.</returns>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) 
        {
            // Every entry of Properties is written as a child element at the same indent. Any
            // entry makes the result true; with none, the base result stands.
            bool childrenExist = base.GetBimlChildFragment(builder, indentCount);

            if(this.Properties.Count > 0)
            {
                childrenExist = true;
                foreach (var item in this.Properties)
                {
                    // false keeps each child from repeating the xmlns attribute.
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }


            return childrenExist;
        }
#endregion
    }
}
