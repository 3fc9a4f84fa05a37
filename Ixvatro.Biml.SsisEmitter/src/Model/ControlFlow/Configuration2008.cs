/*
 * Models a package configuration in the pre-2012 format and writes it back out as Biml. Every
 * Duplicate overload fills in what the caller left out (the parent, the mapping or both) and ends
 * in the form that takes both. That form has the symbol table map this item to a copy, lets
 * DuplicateInto fill that copy, and returns it. Serialization writes the base children first, then
 * each entry of Properties in collection order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// A package configuration in the pre-2012 format: every setting is a DTS:Property child.
    /// </summary>
    public class Configuration2008 : Configuration
    {
        public Configuration2008(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        public override IFrameworkItem Duplicate()
        {
            // Passes the current parent, so the copy gets the same parent item as this
            // configuration.
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // A new mapping on every call, so no copy made by an earlier duplication is reused
            // here.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // Reading duplicateMapping[this] relies on the symbol table call having added an entry
            // for this item; without one, the indexer throws KeyNotFoundException.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk keeps only the two XmlMapping names; none of this configuration's settings
            // go with it.
            return new Configuration2008(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        public override bool StructureEquals(object value)
        {
            // A null value or any other type gives false before the base comparison runs; a
            // subclass of this type still passes the check.
            return value is Configuration2008 && base.StructureEquals(value);
        }

        public static new string FriendlyTypeNameStatic => "Configuration2008";

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);
            // The cast in the foreach throws InvalidCastException if Properties holds anything
            // that is not a DtsProperty.
            foreach (DtsProperty item in Properties)
            {
                item.GetBimlFragment(builder, indentCount, false);
            }

            return true;
        }
    }
}
