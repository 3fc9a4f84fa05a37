using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// An event handler in the 2012 and later package format: a container written as DTS:EventHandler,
    /// identified by its EventName and CreationName properties.
    /// </summary>
    public class EventHandler2012 : Container2012, IEventHandler
    {
        public EventHandler2012(IFrameworkItem parentItem) : base(parentItem)
        {
        }

        /// <summary>
        /// Always DTS:EventHandler, whichever collection holds it.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "DTS:EventHandler";
        }

        /// <summary>
        /// The handler is named within its parent's EventHandlers collection, e.g.
        /// Package.EventHandlers[OnError], so it never shares an id with a task of the same name.
        /// </summary>
        public override string RefId
        {
            get
            {
                var parent = ParentItem as PropertyProvider;
                return parent == null ? Name : string.Format(CultureInfo.CurrentCulture, "{0}.EventHandlers[{1}]", parent.RefId, Name);
            }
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
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new EventHandler2012(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        public override bool StructureEquals(object value)
        {
            return value is EventHandler2012 && base.StructureEquals(value);
        }

        public static new string FriendlyTypeNameStatic => "EventHandler2012";

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;
    }
}
