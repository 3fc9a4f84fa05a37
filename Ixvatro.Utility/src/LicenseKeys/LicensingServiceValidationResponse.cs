namespace Ixvatro.Utility.LicenseKeys
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The licensing service's answer to a serial validation. A licence code is present only when
    /// the service accepted the serial.
    /// </summary>
    [DataContract]
    public class LicensingServiceValidationResponse
    {
        [DataMember]
        public string LicenseCode { get; set; }

        [DataMember]
        public bool HasError { get; set; }

        [DataMember]
        public bool HasWarning { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string PopupMessage { get; set; }

        [DataMember]
        public DateTime ServerDateTime { get; set; }
    }
}
