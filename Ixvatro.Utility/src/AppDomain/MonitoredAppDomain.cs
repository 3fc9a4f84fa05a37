using System;
using System.Security;
using System.Security.Policy;
using Ixvatro.Utility.Monitoring;
using Ixvatro.Utility.RemoteExecution;

namespace Ixvatro.Utility.AppDomain
{
    /// <summary>
    /// A sandboxed AppDomain with a permission set and resource limits. Its creation and unload
    /// are reported to the monitoring event logger, when one is registered, and a call proxy
    /// given to it is reachable inside the domain through
    /// RemoteExecutionContext.BimlOnlineUserLocalContext.
    /// </summary>
    public class MonitoredAppDomain : MarshalByRefObject
    {
        private const string RemoteExecutionContextDataName = "BimlOnlineUserLocalContext";

        public MonitoredAppDomain(string friendlyName, PermissionSet grantSet, AppDomainLimits limits, RemoteExecutionCallProxy callProxy, Evidence evidence, AppDomainSetup setup)
        {
            this.Limits = limits;
            this.UtcStartTime = DateTime.UtcNow;
            this.AppDomain = System.AppDomain.CreateDomain(friendlyName, evidence, setup, grantSet);

            if (callProxy != null)
            {
                this.AppDomain.SetData(RemoteExecutionContextDataName, new RemoteExecutionContext(callProxy));
            }

            var eventLogger = MonitoringManager.Instance.EventLogger;
            if (eventLogger != null)
            {
                eventLogger.CreateAppDomain(this);
            }
        }

        public System.AppDomain AppDomain { get; private set; }

        public int Id
        {
            get
            {
                return this.AppDomain.Id;
            }
        }

        public AppDomainLimits Limits { get; private set; }

        public DateTime UtcStartTime { get; private set; }

        /// <summary>
        /// The trust level the domain runs user code at, for monitoring.
        /// </summary>
        public string Trust { get; set; }

        /// <summary>
        /// What the domain is for, for monitoring.
        /// </summary>
        public string Purpose { get; set; }

        /// <summary>
        /// How many users share the domain, for monitoring.
        /// </summary>
        public int UserCount { get; set; }

        /// <summary>
        /// Creates an instance of type inside the domain from the type's assembly file and returns
        /// a proxy to it, so T must derive from MarshalByRefObject.
        /// </summary>
        public T CreateInstanceFromAndUnwrap<T>(Type type)
        {
            return (T)this.AppDomain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName);
        }

        public void Unload()
        {
            var eventLogger = MonitoringManager.Instance.EventLogger;
            if (eventLogger != null)
            {
                eventLogger.UnloadAppDomain(this);
            }

            System.AppDomain.Unload(this.AppDomain);
        }
    }
}
