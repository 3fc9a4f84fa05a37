/*
 * Turns a licence's JSON user data into these terms with DataContractJsonSerializer. Deserialize
 * maps blank input and JSON the serializer rejects to null, so callers test one null instead of
 * catching exceptions.
 */
namespace Ixvatro.Utility.LicenseKeys
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;

    /// <summary>
    /// The terms of a licence, carried as JSON in the user data signed into its licence code.
    /// </summary>
    [DataContract]
    public class LicensingServiceValidationDetails
    {
        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public List<string> Products { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public List<LicensingServiceProductFeature> ProductFeatures { get; set; }

        [DataMember]
        public DateTime UsageEndDateTime { get; set; }

        [DataMember]
        public DateTime SupportEndDateTime { get; set; }

        [DataMember]
        public bool IsTrialLicense { get; set; }

        [DataMember]
        public bool IsSubscriptionLicense { get; set; }

        [DataMember]
        public bool IsPerpetualLicense { get; set; }

        [DataMember]
        public bool IsLockedToMachineCode { get; set; }

        [DataMember]
        public string RequiredMachineCode { get; set; }

        [DataMember]
        public bool PermitClockManipulation { get; set; }

        /// <summary>
        /// Returns null when there is no user data or it does not hold these details.
        /// </summary>
        public static LicensingServiceValidationDetails Deserialize(string userData)
        {
            // Whitespace-only text counts as missing, so "  " returns null before any parsing.
            if (string.IsNullOrWhiteSpace(userData))
            {
                return null;
            }

            try
            {
                // The serializer reads bytes from a stream, so the text is encoded as UTF-8, which
                // it reads by default.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(userData)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(LicensingServiceValidationDetails));
                    // Members absent from the JSON keep their defaults: false flags, null strings
                    // and lists, and DateTime.MinValue dates.
                    return serializer.ReadObject(stream) as LicensingServiceValidationDetails;
                }
            }
            catch (SerializationException)
            {
                // Only SerializationException becomes null; any other exception still reaches the
                // caller.
                return null;
            }
        }
    }
}
