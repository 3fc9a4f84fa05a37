using System;
using System.Runtime.InteropServices;

// COM interop for the .NET Framework runtime host (mscoree), used to enumerate the AppDomains of
// the process. Only the calls AppDomainUtility and CrossAppDomainSingleton make are given
// signatures; the slots before them keep the interface's method order. Windows only: there is no
// such COM class on Mono.
namespace mscoree
{
    [ComImport]
    [Guid("CB2F6722-AB3A-11D2-9C40-00C04FA30A3E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICorRuntimeHost
    {
        void CreateLogicalThreadState();
        void DeleteLogicalThreadState();
        void SwitchInLogicalThreadState();
        void SwitchOutLogicalThreadState();
        void LocksHeldByLogicalThread();
        void MapFile();
        void GetConfiguration();
        void Start();
        void Stop();
        void CreateDomain();
        void GetDefaultDomain();
        void EnumDomains(out IntPtr enumHandle);
        void NextDomain(IntPtr enumHandle, [MarshalAs(UnmanagedType.IUnknown)] out object appDomain);
        void CloseEnum(IntPtr enumHandle);
    }

    [ComImport]
    [Guid("CB2F6722-AB3A-11D2-9C40-00C04FA30A3E")]
    [CoClass(typeof(CorRuntimeHostClass))]
    public interface CorRuntimeHost : ICorRuntimeHost
    {
    }

    [ComImport]
    [Guid("CB2F6723-AB3A-11D2-9C40-00C04FA30A3E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CorRuntimeHostClass
    {
    }
}
