/*
 * Holds the four ceilings that AppDomainMetrics.IsInViolation checks an app domain against, plus
 * two cached presets. Deriving from MarshalByRefObject lets an instance be used across domains
 * through a proxy instead of being copied.
 */
using System;
using Ixvatro.Utility.LicenseKeys;

namespace Ixvatro.Utility.AppDomain
{
    public class AppDomainLimits : MarshalByRefObject
    {
        private static AppDomainLimits _bimlEngineDefault;
        private static AppDomainLimits _userCodeDefault;

        public TimeSpan TotalElapsedTime { get; private set; }
        public TimeSpan TotalCpuTime { get; private set; }
        public long TotalMemoryBytes { get; private set; }
        public long SurvivedMemoryBytes { get; private set; }

        public AppDomainLimits(TimeSpan totalElapsedTime, TimeSpan totalCpuTime, long totalMemoryBytes, long survivedMemoryBytes)
        {
            this.TotalElapsedTime = totalElapsedTime;
            this.TotalCpuTime = totalCpuTime;
            this.TotalMemoryBytes = totalMemoryBytes;
            this.SurvivedMemoryBytes = survivedMemoryBytes;
        }

        public static AppDomainLimits BimlEngineDefault
        {
            get
            {
                if (_bimlEngineDefault == null)
                {
                    // The license flag is read only on the first access; later changes to it do
                    // not alter the cached preset.
                    bool disableResourceRestrictions = LicensedFeatureManager.GetInstance().DisableResourceRestrictions;

                    // TimeSpan takes days, hours, minutes and seconds here. With restrictions
                    // disabled, both time limits are 10 days 1 hour; otherwise they are 1 hour.
                    // long.MaxValue leaves total allocation effectively unbounded, and survived
                    // memory is capped at 50 MiB (52,428,800 bytes).
                    _bimlEngineDefault = new AppDomainLimits(
                        new TimeSpan(disableResourceRestrictions ? 10 : 0, 1, 0, 0),
                        new TimeSpan(disableResourceRestrictions ? 10 : 0, 1, 0, 0),
                        long.MaxValue,
                        50L * 1024L * 1024L);
                }

                return _bimlEngineDefault;
            }
        }

        public static AppDomainLimits UserCodeDefault
        {
            get
            {
                if (_userCodeDefault == null)
                {
                    // Allows two minutes of wall-clock time and one minute of CPU time, with the
                    // same memory caps as the engine preset.
                    _userCodeDefault = new AppDomainLimits(
                        new TimeSpan(0, 2, 0),
                        new TimeSpan(0, 1, 0),
                        long.MaxValue,
                        50L * 1024L * 1024L);
                }

                return _userCodeDefault;
            }
        }
    }
}
