/*
 * Captures a snapshot of an app domain's CPU time and memory use together with its start time,
 * compares it with an AppDomainLimits, and formats it as a JSON-style string. The CPU and memory
 * figures are fixed when the object is built, but elapsed time is recomputed on every read.
 * Repeated checks on the same instance therefore see elapsed time grow while the other values stay
 * the same.
 */
using System;

namespace Ixvatro.Utility.AppDomain
{
    public class AppDomainMetrics : MarshalByRefObject
    {
        public int AppDomainId { get; private set; }
        public DateTime UtcStartTime { get; private set; }
        public TimeSpan TotalElapsedTime
        {
            get
            {
                return DateTime.UtcNow - UtcStartTime;
            }
        }
        public TimeSpan TotalCpuTime { get; private set; }
        public long TotalMemoryBytes { get; private set; }
        public long SurvivedMemoryBytes { get; private set; }

        /// <summary>
        /// Returns the exception instead of throwing it, or null when nothing is over. Each check
        /// is a strict greater-than, so a value exactly equal to its limit passes. For example, 61
        /// minutes elapsed and 30 seconds of CPU against BimlEngineDefault with restrictions on
        /// sets only IsElapsedTimeExceeded.
        /// </summary>
        public AppDomainExceededResourcesException IsInViolation(AppDomainLimits limits)
        {
            bool isElapsedTimeExceeded = false;
            bool isCpuTimeExceeded = false;
            bool isTotalMemoryExceeded = false;
            bool isSurvivedMemoryExceeded = false;

            if (this.TotalElapsedTime > limits.TotalElapsedTime)
            {
                isElapsedTimeExceeded = true;
            }

            if(this.TotalCpuTime > limits.TotalCpuTime)
            {
                isCpuTimeExceeded = true;
            }

            if(this.TotalMemoryBytes > limits.TotalMemoryBytes)
            {
                isTotalMemoryExceeded = true;
            }

            if(this.SurvivedMemoryBytes > limits.SurvivedMemoryBytes)
            {
                isSurvivedMemoryExceeded = true;
            }

            if (isElapsedTimeExceeded || isCpuTimeExceeded || isTotalMemoryExceeded || isSurvivedMemoryExceeded)
            {
                return new AppDomainExceededResourcesException(isElapsedTimeExceeded, isCpuTimeExceeded, isTotalMemoryExceeded, isSurvivedMemoryExceeded);
            }

            return null;
        }

        public AppDomainMetrics(int appDomainId, DateTime utcStartTime, TimeSpan totalCpuTime, long totalMemoryBytes, long survivedMemoryBytes)
        {
            this.AppDomainId = appDomainId;
            this.UtcStartTime = utcStartTime;
            this.TotalCpuTime = totalCpuTime;
            this.TotalMemoryBytes = totalMemoryBytes;
            this.SurvivedMemoryBytes = survivedMemoryBytes;
        }

        /// <summary>
        /// Reads the runtime's monitoring counters for the given domain; these require
        /// AppDomain.MonitoringIsEnabled to be turned on.
        /// </summary>
        public AppDomainMetrics(DateTime utcStartTime, System.AppDomain appDomain)
        {
            this.AppDomainId = appDomain.Id;
            this.UtcStartTime = utcStartTime;
            this.TotalCpuTime = appDomain.MonitoringTotalProcessorTime;
            this.TotalMemoryBytes = appDomain.MonitoringTotalAllocatedMemorySize;
            this.SurvivedMemoryBytes = appDomain.MonitoringSurvivedMemorySize;
        }

        public override string ToString()
        {
            // Every value, numbers included, is written as a quoted string, and both times are
            // given in milliseconds.
            return string.Format(
@"{{""Id"":""{0}"",""TotalElapsedTime"":""{1}"",""TotalCpuTime"":""{2}"",""TotalMemoryBytes"":""{3}"",""SurvivedMemoryBytes"":""{4}""}}",
                this.AppDomainId,
                this.TotalElapsedTime.TotalMilliseconds,
                this.TotalCpuTime.TotalMilliseconds,
                this.TotalMemoryBytes,
                this.SurvivedMemoryBytes);
        }
    }
}
