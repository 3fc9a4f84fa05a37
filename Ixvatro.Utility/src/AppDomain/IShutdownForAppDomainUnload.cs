namespace Ixvatro.Utility.AppDomain
{
    /// <summary>
    /// Marks objects that must be shut down before the AppDomain that holds them is unloaded.
    /// </summary>
    public interface IShutdownForAppDomainUnload
    {
    }
}
