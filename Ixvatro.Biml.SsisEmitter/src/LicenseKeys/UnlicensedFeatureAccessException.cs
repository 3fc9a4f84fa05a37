using System;
using System.Globalization;

namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// Raised when the SSIS emitter meets a feature the licence does not enable (the third-party
    /// SSIS tasks, components and connections). It names the feature and what to do instead.
    /// </summary>
    [Serializable]
    public class UnlicensedFeatureAccessException : Exception
    {
        public UnlicensedFeatureAccessException(string featureName, string recommendation)
            : base(string.Format(CultureInfo.InvariantCulture, "The feature {0} is not enabled by the current license. {1}", featureName, recommendation))
        {
            FeatureName = featureName;
            Recommendation = recommendation;
        }

        public string FeatureName { get; private set; }

        public string Recommendation { get; private set; }
    }
}
