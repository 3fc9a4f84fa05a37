/*
 * Lists the kinds of model edit action: a property change, five collection operations, or a group.
 */
namespace Ixvatro.Flow.FlowFramework.Engine.Actions
{
    public enum ActionType
    {
        PropertyChange,
        CollectionAdd,
        CollectionRemove,
        CollectionClear,
        CollectionReplace,
        CollectionMove,
        ActionGroup
    }
}
