/*
 * Supplies one MonitoringManager per app domain, giving access to a shared, settable EventLogger
 * that may be null.
 */
using System;

namespace Ixvatro.Utility.Monitoring
{
    public class MonitoringManager : MarshalByRefObject
    {
        private static readonly object _syncLock = new object();
        private static MonitoringManager _instance;

        public static MonitoringManager Instance
        {
            get
            {
                // On first use it takes an instance stored in the domain's "MonitoringManager"
                // data slot, which may be a proxy from another domain; otherwise it creates a
                // local one, which is not stored back in the slot. The lock keeps concurrent first
                // calls from creating two.
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = System.AppDomain.CurrentDomain.GetData("MonitoringManager") as MonitoringManager;
                    }

                    return _instance ?? (_instance = new MonitoringManager());
                }
            }
        }

        public EventLogger EventLogger { get; set; }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
