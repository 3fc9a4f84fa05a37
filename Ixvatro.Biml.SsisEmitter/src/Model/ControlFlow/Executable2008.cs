/*
 * Models a generic executable in the pre-2012 format. It reads DTS:Property and DTS:Variable
 * children itself and writes them back out as Biml. The constructor seeds the 2008 defaults.
 * ParseChild fills Properties and Variables from the parsed XML. GetBimlChildFragment writes
 * properties, variables and event handlers before the base children. The static type-information
 * members hide the Executable versions of the same names, and nearly all of them just forward to
 * those versions. Duplication follows the same chain as the other versioned nodes: overloads fill
 * in the parent or the mapping, then the symbol table maps this item to a copy that DuplicateInto
 * fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// An executable in the pre-2012 package format. Every DTS property is written as its own
    /// DTS:Property child element, defaults included, and variables and event handlers follow as
    /// direct children without wrapper elements.
    /// </summary>
    public class Executable2008 : Executable
    {
        /// <summary>
        /// The base constructor creates the Properties, Variables and EventHandlers collections this
        /// format uses as they are.
        /// </summary>
        /// <param name="parentItem">The parent item for this node.</param>
        public Executable2008(IFrameworkItem parentItem) : base(parentItem)
        {
            // The defaults are fixed to SSIS 2008 whatever the context is, because this class only
            // ever stands for the pre-2012 format.
            PopulateDefaultValues(SsisVersion.Ssis2008);
        }

        #region Duplication

        public override IFrameworkItem Duplicate()
        {
            // Duplicates under the current parent.
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A fresh, empty mapping is created for each top-level duplication.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // The symbol table call must have added this item as a key, or the indexer throws
            // KeyNotFoundException.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk is a newly constructed Executable2008, so it starts with the 2008 defaults
            // from the constructor, plus this item's two XmlMapping names.
            return new Executable2008(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        #endregion

        #region Type information

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Adds no parse paths of its own.
            return Executable.GetReflectionInfoFromXmlParsePath(input);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // A new empty list on every call: this type names no properties that may hold it.
            return new List<PropertyInfo>();
        }

        public override bool StructureEquals(object value)
        {
            return value is Executable2008 && base.StructureEquals(value);
        }

        public static new string FriendlyTypeNameStatic => "Executable2008";

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;

        public static new object GetDefaultValue(string propertyName)
        {
            // Forwards to Executable, so the defaults are those of the base type.
            return Executable.GetDefaultValue(propertyName);
        }

        public static new T GetDefaultValue<T>(string propertyName)
        {
            // The unboxing cast throws NullReferenceException when the default is null and T is a
            // value type, and InvalidCastException when the stored type differs from T.
            return (T)GetDefaultValue(propertyName);
        }

        #endregion

        #region Parsing

        /// <summary>
        /// DTS:Property and DTS:Variable children are read into Properties and Variables; every
        /// other child goes to the base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Names are compared as full XNames, so a Property element in another namespace, or in
            // none, falls through to the base parser.
            if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}Property"))
            {
                var item = new DtsProperty(this);
                item.BimlFile = context.BimlFile;
                item.XmlMapping.PropertyName = "Properties";
                item.XmlMapping.FlowFile = context.BimlFile;
                // Each new property is set up from the parser context before ParseInto reads the
                // element into it, and it is added to Properties only after parsing.
                item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                item.ParseInto(context.CreateSubContext(child, item));
                Properties.Add(item);
            }
            else if (child.Name == XName.Get(@"{www.microsoft.com/SqlServer/Dts}Variable"))
            {
                // The variable comes from the Variable factory, which gets the context parameter
                // and the element; it is then cast to Variable when added to the collection.
                var item = Variable.CreateVariable(this, context.ContextParameter, child);
                item.BimlFile = context.BimlFile;
                item.XmlMapping.PropertyName = "Variables";
                item.XmlMapping.FlowFile = context.BimlFile;
                item.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                item.ParseInto(context.CreateSubContext(child, item));
                Variables.Add((Variable)item);
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        #endregion

        #region Biml Serialization

        /// <summary>
        /// Properties come first, then variables and event handlers, then the base children
        /// (expressions, logging options and object data).
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            foreach (DtsProperty item in Properties)
            {
                // Null entries in Properties are skipped; Variables and EventHandlers get no such
                // check.
                if (item != null)
                {
                    item.GetBimlFragment(builder, indentCount, false);
                }
            }

            foreach (Variable item in Variables)
            {
                item.GetBimlFragment(builder, indentCount, false);
            }

            foreach (IEventHandler item in EventHandlers)
            {
                item.GetBimlFragment(builder, indentCount, false);
            }

            // Base children (expressions, logging options and object data) come after the
            // collections. Changing this order changes the order of elements in the output.
            base.GetBimlChildFragment(builder, indentCount);
            return true;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-empty Properties collection alone is enough to report child nodes; otherwise
            // the base decides.
            return Properties.Count > 0 || base.HasAnyBimlChildNodes();
        }

        #endregion
    }
}
