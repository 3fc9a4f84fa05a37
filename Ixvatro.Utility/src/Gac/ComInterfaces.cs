/*
 * Declares COM imports of two fusion interfaces so managed code can call them through their
 * vtables: GlobalAssemblyCache gets an IAssemblyEnum from CreateAssemblyEnum and calls
 * GetNextAssembly for each IAssemblyName in turn.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixvatro.Utility.Gac.ComInterfaces
{
    /// <summary>
    /// Fusion's IAssemblyName (fusion.h): the name of one assembly in the global assembly cache.
    /// Methods stay in vtable order.
    /// </summary>
    [ComImport]
    [Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyName
    {
        /// <summary>
        /// Each method here has PreserveSig, so a failure comes back as the raw HRESULT in the int
        /// return value instead of an exception; callers compare it to 0 themselves, as
        /// GetAllAssemblies does.
        /// </summary>
        [PreserveSig]
        int SetProperty(int propertyId, IntPtr pvProperty, int cbProperty);

        [PreserveSig]
        int GetProperty(int propertyId, IntPtr pvProperty, ref int pcbProperty);

        /// <summary>
        /// Occupies the slot of the native Finalize method; removing or reordering any member would
        /// shift every slot after it.
        /// </summary>
        [PreserveSig]
        int Finalize();

        [PreserveSig]
        int GetDisplayName(StringBuilder szDisplayName, ref int pccDisplayName, int dwDisplayFlags);

        /// <summary>
        /// Must stay declared so that GetName and the methods after it keep their vtable offsets.
        /// </summary>
        [PreserveSig]
        int Reserved(ref Guid refIID, IntPtr pUnkReserved1, IntPtr pUnkReserved2, string szReserved, long llReserved, IntPtr pvReserved, int cbReserved, out IntPtr ppReserved);

        [PreserveSig]
        int GetName(ref int lpcwBuffer, StringBuilder pwzName);

        [PreserveSig]
        int GetVersion(out int pdwVersionHi, out int pdwVersionLow);

        [PreserveSig]
        int IsEqual(IAssemblyName pName, int dwCmpFlags);

        [PreserveSig]
        int Clone(out IAssemblyName pName);
    }

    /// <summary>
    /// Fusion's IAssemblyEnum (fusion.h): walks the assemblies of a cache.
    /// </summary>
    [ComImport]
    [Guid("21B8916C-F28E-11D2-A473-00C04F8EF448")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyEnum
    {
        [PreserveSig]
        int GetNextAssembly(IntPtr pvReserved, out IAssemblyName ppName, int dwFlags);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IAssemblyEnum ppEnum);
    }
}
