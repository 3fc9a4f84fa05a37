/*
 * Models an event handler container in the pre-2012 format. Beyond its container base, it adds
 * only a fixed element name, duplication and type identity. The Duplicate overloads all lead into
 * the form that takes a parent and a mapping. There the symbol table first records a copy for this
 * item, DuplicateInto fills that copy, and the mapped copy is returned. DuplicateHusk makes the
 * empty instance of this same type that such a copy starts from.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// An event handler in the pre-2012 package format: a container written as DTS:EventHandler,
    /// identified by its EventName and CreationName properties.
    /// </summary>
    public class EventHandler2008 : Container2008, IEventHandler
    {
        public EventHandler2008(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        /// <summary>
        /// Always DTS:EventHandler, whichever collection holds it.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "DTS:EventHandler";
        }

        public override IFrameworkItem Duplicate()
        {
            // Keeps the handler under its current parent item.
            return Duplicate(ParentItem);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Each call starts an empty mapping, so nothing from an earlier duplication is shared
            // with this copy.
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // The indexer needs the entry the symbol table call just added for this item; if there
            // is none, it throws KeyNotFoundException.
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping property and element names carry over, so the copy is written
            // back under the same collection and element.
            return new EventHandler2008(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        public override bool StructureEquals(object value)
        {
            // Rejects null and other types before the container comparison; a subclass of
            // EventHandler2008 still passes the check.
            return value is EventHandler2008 && base.StructureEquals(value);
        }

        public static new string FriendlyTypeNameStatic => "EventHandler2008";

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;
    }
}
