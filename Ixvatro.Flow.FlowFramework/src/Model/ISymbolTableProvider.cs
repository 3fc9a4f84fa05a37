/*
 * Marks a framework item that exposes a SymbolTable. That is the same type
 * IBindableItem.BindReference receives when it binds a reference, so a provider can hand its table
 * to that call.
 */
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Extensions;
namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// Identifies an item that contains a SymbolTable.
    /// </summary>
    public interface ISymbolTableProvider
        : IFrameworkItem
    {
        SymbolTable SymbolTable { get; }
    }
}
