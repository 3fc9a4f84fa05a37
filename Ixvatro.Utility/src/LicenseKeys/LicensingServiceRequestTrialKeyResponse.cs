namespace Ixvatro.Utility.LicenseKeys
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The licensing service's answer to a trial key request.
    /// </summary>
    [DataContract]
    public class LicensingServiceRequestTrialKeyResponse
    {
        [DataMember]
        public bool Success { get; set; }
    }
}
