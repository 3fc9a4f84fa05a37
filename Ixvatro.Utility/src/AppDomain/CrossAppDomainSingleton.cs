using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using mscoree;

namespace Ixvatro.Utility.AppDomain
{
    /// <summary>
    /// Shares one T per process. It is created in the domain whose configuration file is
    /// web.config, and other domains read it from that domain's data slot keyed by
    /// typeof(T).FullName.
    /// </summary>
    public class CrossAppDomainSingleton<T> : MarshalByRefObject
        where T : new()
    {
        private static T _instance;
        private static readonly object _syncLock = new object();

        public CrossAppDomainSingleton() { }

        /// <summary>
        /// Gets last AppDomain that was used to create its stored instance.
        /// </summary>
        private static System.AppDomain _instanceOwnerAppDomain;

        /// <summary>
        /// Gets the first Application Domain defined in a web.config file.
        /// </summary>
        private static System.AppDomain GetDefaultAppDomain()
        {
            IntPtr enumHandle = IntPtr.Zero;
            ICorRuntimeHost host = (CorRuntimeHost)Activator.CreateInstance(
                    Marshal.GetTypeFromCLSID(new Guid("CB2F6723-AB3A-11D2-9C40-00C04FA30A3E")));
            try
            {
                host.EnumDomains(out enumHandle);
                object domain = null;

                do // want to get the first domain, which is defined in the web.config
                {
                    host.NextDomain(enumHandle, out domain);
                    if (domain == null) break;

                    var appDomain = (System.AppDomain)domain;

                    // The file name is compared without regard to case. Null is returned when no
                    // domain uses web.config.
                    if ("web.config".Equals(Path.GetFileName(appDomain.SetupInformation.ConfigurationFile),
                        StringComparison.OrdinalIgnoreCase))
                        return appDomain;
                }
                while (true);
            }
            finally
            {
                host.CloseEnum(enumHandle);
                Marshal.ReleaseComObject(host);
                host = null;
            }

            return null;
        }

        /// <summary>
        /// Stops singletons from expiring the when .NET Remoting manager centralizes their lifetimes.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null; // indefinite life time, cannot be revived
        }

        /// <summary>
        /// Gets a value indicating whether the AppDomain containing this singleton's instance has been unloaded.
        /// </summary>
        public static bool IsInstanceOwnerAppDomainUnloaded
        {
            get
            {
                if (_instanceOwnerAppDomain == null) // has never been instantiated;
                {
                    return true;
                }

                try
                {
                    if (_instanceOwnerAppDomain.Id > -9999)
                    {
                        // An empty callback probes the domain. Calling into an unloaded domain
                        // throws AppDomainUnloadedException, which is reported as unloaded.
                        _instanceOwnerAppDomain.DoCallBack(delegate
                        {
                            return;
                        });
                    }
                }
                catch (AppDomainUnloadedException)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the first instance of the singleton that stores its instance internally.
        /// </summary>
        public static T Instance
        {
            get
            {
                // The lock only orders callers within this AppDomain, since each domain has its
                // own statics and its own lock.
                lock (_syncLock)
                {
                    // Resolves the owner again after it unloads, so a reference into an unloaded
                    // domain isn't handed out.
                    if (_instance == null || IsInstanceOwnerAppDomainUnloaded)
                    {
                        _instanceOwnerAppDomain = GetDefaultAppDomain() ?? System.AppDomain.CurrentDomain;
                        if (_instanceOwnerAppDomain == System.AppDomain.CurrentDomain)
                        {
                            T instance = new T();
                            _instance = instance;
                            // Stored under the type's full name so that other domains can find it
                            // with GetData.
                            _instanceOwnerAppDomain.SetData(typeof(T).FullName, instance);
                        }
                        else
                        {
                            // Returns null if the owner has not stored the instance yet. _instance
                            // then stays null and the next read tries again.
                            _instance = (T)_instanceOwnerAppDomain.GetData(typeof(T).FullName);
                        }
                    }

                    return _instance;
                }
            }
        }

        private static AppDomainSetup CreateAspNetSafeAppDomainSetup()
        {
            var appDomainSetup = new AppDomainSetup();

            bool isShadowCopying = System.AppDomain.CurrentDomain.SetupInformation.ShadowCopyFiles == "true";

            // As ASP.NET removes all folders when shadow copying is turned on and BimlOnline.Grammars.dll then can't find > when partial trust. So, manually determine the private bin folders.
            if (isShadowCopying)
            {
                string appBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // Cuts the path at the last "assembly" occurrence, so C:\a\assembly\dl3\x becomes
                // C:\a\ with the trailing separator kept.
                if (appBase.Contains(@"assembly"))
                {
                    appBase = appBase.Substring(0, appBase.LastIndexOf(@"assembly"));
                }

                var privateBinaryPaths = new List<string>();

                // look for any shadow copied binaries and get the latest of all binaries;
                foreach (var binaryFile in Directory.GetFiles(
                    System.AppDomain.CurrentDomain.SetupInformation.PrivateBinPath, @"*.dll"))
                {
                    // Takes the first file of the same name found anywhere under appBase. DLLs
                    // with no match are left out of PrivateBinPath.
                    string latestBinaryPath = Directory.GetFiles(appBase,
                        Path.GetFileName(binaryFile), SearchOption.AllDirectories).FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(latestBinaryPath))
                        privateBinaryPaths.Add(Path.GetDirectoryName(latestBinaryPath));
                }

                appDomainSetup.ApplicationBase = appBase;
                // PrivateBinPath is semicolon-separated, and several DLLs in one folder add that
                // folder more than once.
                appDomainSetup.PrivateBinPath = String.Join(";", privateBinaryPaths);
                appDomainSetup.ShadowCopyFiles = "true";
            }
            else
            {
                // Typically bin folder
                appDomainSetup.ApplicationBase = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

                // Typically not set
                appDomainSetup.PrivateBinPath = System.AppDomain.CurrentDomain.SetupInformation.PrivateBinPath;
            }
            
            return appDomainSetup;
        }
    }
}
