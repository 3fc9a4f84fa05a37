/*
 * Caches a static RemoteExecutionContext taken from a named data slot of the current AppDomain;
 * each context carries the RemoteExecutionCallProxy it was built with, and MarshalByRefObject
 * makes other application domains use the instance by reference rather than a copy.
 */
#region

using System;

#endregion

namespace Ixvatro.Utility.RemoteExecution
{
    public class RemoteExecutionContext : MarshalByRefObject
    {
        #region Private Members

        private static object _syncLock = new object();

        private static RemoteExecutionContext _instance;

        #endregion

        #region Static Methods

        public static RemoteExecutionContext BimlOnlineUserLocalContext
        {
            get
            {
                lock (_syncLock)
                {
                    // If the slot is empty or holds another type, _instance stays null, so the
                    // lookup repeats on every read until a context is found or set.
                    if (_instance == null)
                    {
                        _instance =
                            System.AppDomain.CurrentDomain.GetData("BimlOnlineUserLocalContext") as
                                RemoteExecutionContext;
                    }

                    return _instance;
                }
            }
            set
            {
                // A value set here replaces the cached one, and later reads return it without
                // consulting the domain data.
                _instance = value;
            }
        }

        #endregion

        #region Constructors

        public RemoteExecutionContext(RemoteExecutionCallProxy proxy)
        {
            Call = proxy;
        }

        #endregion

        #region Properties

        public RemoteExecutionCallProxy Call
        {
            get;
            private set;
        }

        #endregion
    }
}
