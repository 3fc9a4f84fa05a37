using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixvatro.Utility.Gac.ComInterfaces;
using Ixvatro.Utility.Gac.NativeData;

namespace Ixvatro.Utility.Gac
{
    /// <summary>
    /// Lists the global assembly cache through fusion. Windows .NET Framework only: elsewhere
    /// fusion.dll cannot be loaded.
    /// </summary>
    public static class GlobalAssemblyCache
    {
        [DllImport("fusion.dll")]
        private static extern int CreateAssemblyEnum(out IAssemblyEnum ppEnum, IntPtr pUnkReserved, IAssemblyName pName, AssemblyCacheFlags dwFlags, IntPtr pvReserved);

        /// <summary>
        /// Every assembly in the global assembly cache, read afresh on each enumeration.
        /// </summary>
        public static IEnumerable<AssemblyInfo> GetAllAssemblies()
        {
            IAssemblyEnum assemblyEnum;
            Marshal.ThrowExceptionForHR(CreateAssemblyEnum(out assemblyEnum, IntPtr.Zero, null, AssemblyCacheFlags.Gac, IntPtr.Zero));

            IAssemblyName assemblyName;
            while (assemblyEnum.GetNextAssembly(IntPtr.Zero, out assemblyName, 0) == 0 && assemblyName != null)
            {
                yield return new AssemblyInfo(assemblyName);
            }
        }
    }
}
