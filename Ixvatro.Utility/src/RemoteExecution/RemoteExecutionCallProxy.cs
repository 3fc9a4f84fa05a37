namespace Ixvatro.Utility.RemoteExecution
{
    /// <summary>
    /// Calls a named method of a remote service with the given arguments and returns its result,
    /// as in remoteExecutionContext.Call("ImportDB", new object[] { ... }).
    /// </summary>
    public delegate object RemoteExecutionCallProxy(string methodName, object[] parameters);
}
