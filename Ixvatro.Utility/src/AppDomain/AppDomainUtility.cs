/*
 * Lists every app domain in the current process by walking the unmanaged runtime host's domain
 * enumerator. Each domain is collected into a list, which is returned only after the walk is
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ixvatro.Utility.AppDomain
{
    public static class AppDomainUtility
    {
        /// <summary>
        /// Gets the list of all application domains in this process.
        /// </summary>
        public static IEnumerable<System.AppDomain> GetAllAppDomains()
        {
            IntPtr enumPtr = IntPtr.Zero;
            mscoree.ICorRuntimeHost host = (mscoree.CorRuntimeHost)System.Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new System.Guid("CB2F6723-AB3A-11D2-9C40-00C04FA30A3E")));

            var appDomains = new List<System.AppDomain>();
            try
            {
                host.EnumDomains(out enumPtr);

                object domain = null;
                while (true)
                {
                    // NextDomain yields null once the enumerator is exhausted, which ends the
                    // loop.
                    host.NextDomain(enumPtr, out domain);
                    if (domain == null) break;
                    appDomains.Add((System.AppDomain)domain);
                }
            }
            finally
            {
                // Runs even if enumeration fails, closing the enumerator and releasing the COM
                // host object.
                host.CloseEnum(enumPtr);
                Marshal.ReleaseComObject(host);
                host = null;
            }

            return appDomains;
        }
    }
}
