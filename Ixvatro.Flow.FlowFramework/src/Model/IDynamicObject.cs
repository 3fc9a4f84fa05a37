namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// Marks an object of a class generated from dynamic-object code (see IDynamicObjectProvider).
    /// Templates compiled against such a class must be rebuilt when the generated code changes.
    /// </summary>
    public interface IDynamicObject
    {
    }
}
