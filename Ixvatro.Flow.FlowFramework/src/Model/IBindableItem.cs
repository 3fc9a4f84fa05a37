/*
 * An item that binds a reference against a SymbolTable, reporting success as a bool. It can also
 * force a named property, or one index of a collection property, to null.
 */
using Ixvatro.Flow.FlowFramework.Engine.Binding;
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IBindableItem
    {
        bool BindReference(SymbolTable symbolTable, BindingItem bindingItem);
        
        void ForceNull(string propertyName, int collectionIndex);
    }
}
