/*
 * Reports which resource limits an app domain went past, as four independent flags that can be set
 * in any combination. AppDomainMetrics.IsInViolation builds one only when at least one flag is
 * true, and it returns the exception rather than throwing it.
 */
using System;

namespace Ixvatro.Utility.AppDomain
{
    public class AppDomainExceededResourcesException : Exception
    {
        public bool IsElapsedTimeExceeded
        {
            get;
            private set;
        }

        public bool IsCpuTimeExceeded
        {
            get;
            private set;
        }

        public bool IsTotalMemoryExceeded
        {
            get;
            private set;
        }

        public bool IsSurvivedMemoryExceeded
        {
            get;
            private set;
        }

        /// <summary>
        /// No message is passed to the base Exception, so Message holds the default text.
        /// </summary>
        public AppDomainExceededResourcesException(bool isElapsedTimeExceeded, bool isCpuTimeExceeded, bool isTotalMemoryExceeded, bool isSurvivedMemoryExceeded)
        {
            this.IsElapsedTimeExceeded = isElapsedTimeExceeded;
            this.IsCpuTimeExceeded = isCpuTimeExceeded;
            this.IsTotalMemoryExceeded = isTotalMemoryExceeded;
            this.IsSurvivedMemoryExceeded = isSurvivedMemoryExceeded;
        }
    }
}
