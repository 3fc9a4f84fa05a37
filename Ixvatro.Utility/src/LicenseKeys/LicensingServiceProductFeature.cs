namespace Ixvatro.Utility.LicenseKeys
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One setting of a licensed feature, e.g. the bundle feature LicenseKey reads: Key "FeatureMode",
    /// Value "Licensed". Description is the text shown in the account's feature list.
    /// </summary>
    [DataContract]
    public class LicensingServiceProductFeature
    {
        [DataMember]
        public string FeatureName { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
