namespace Ixvatro.Utility.LicenseKeys
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The licensing service's answer to a usage report or session start/end. LicenseKey reads
    /// nothing from it.
    /// </summary>
    [DataContract]
    public class UsageReportResponse
    {
    }
}
