/*
 * Defines the abstract receiver for app-domain notifications: creation, unload, already-unloaded
 * by id, kill and metric updates, plus the tracked domains. Returning null from
 * InitializeLifetimeService gives its remoting proxies no lease expiry.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.AppDomain;

namespace Ixvatro.Utility.Monitoring
{
    public abstract class EventLogger : MarshalByRefObject
    {
        public abstract IEnumerable<MonitoredAppDomain> AppDomains { get; }
        
        public abstract void CreateAppDomain(MonitoredAppDomain appDomain);
        public abstract void UnloadAppDomain(MonitoredAppDomain appDomain);
        public abstract void AlreadyUnloadedAppDomain(int id);
        public abstract void KillAppDomain(MonitoredAppDomain appDomain);
        public abstract void UpdateAppDomainMetrics(MonitoredAppDomain appDomain, AppDomainMetrics metrics);

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
