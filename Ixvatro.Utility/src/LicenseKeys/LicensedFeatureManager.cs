namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// Holds the product's licence key and tells which licensed features it switches on. A switch
    /// is on only while the key is valid and carries the feature, so without a valid key every
    /// switch reads false. For the two "Disable..." switches that keeps resource restrictions in
    /// force and incremental XML emission on: their callers treat them as something a licence
    /// grants ("disabled by license"), not as a restriction. AppDomain isolation is likewise named
    /// as something a licence enables, so templates of an unlicensed run execute in process.
    /// </summary>
    public class LicensedFeatureManager
    {
        // Feature indices of the licence codes, in the order of the switches below.
        private const int AppDomainIsolationFeature = 1;

        private const int UnrestrictedResourcesFeature = 2;

        private const int MetadataModelsFeature = 3;

        private const int FullBuildOnProjectOpenFeature = 4;

        private const int NoIncrementalXmlEmissionFeature = 5;

        private const int AggressiveCleanupFeature = 6;

        private const int ThirdPartySsisTasksAndComponentsFeature = 7;

        private static volatile LicensedFeatureManager _licensedFeatureManager;

        private static object _syncRoot = new object();

        private LicensedFeatureManager()
        {
        }

        public static LicensedFeatureManager GetInstance()
        {
            if (_licensedFeatureManager == null)
            {
                lock (_syncRoot)
                {
                    if (_licensedFeatureManager == null)
                    {
                        _licensedFeatureManager = new LicensedFeatureManager();
                    }
                }
            }

            return _licensedFeatureManager;
        }

        /// <summary>
        /// The key the product checked (see InstallationManager); null until one is set.
        /// </summary>
        public LicenseKey LicenseKey { get; private set; }

        public void SetCustomLicenseKey(LicenseKey licenseKey)
        {
            LicenseKey = licenseKey;
        }

        public bool EnableAppDomainIsolation
        {
            get { return IsFeatureLicensed(AppDomainIsolationFeature); }
        }

        public bool DisableResourceRestrictions
        {
            get { return IsFeatureLicensed(UnrestrictedResourcesFeature); }
        }

        public bool EnableMetadataModels
        {
            get { return IsFeatureLicensed(MetadataModelsFeature); }
        }

        public bool EnableFullBuildOnProjectOpen
        {
            get { return IsFeatureLicensed(FullBuildOnProjectOpenFeature); }
        }

        public bool DisableIncrementalXmlEmission
        {
            get { return IsFeatureLicensed(NoIncrementalXmlEmissionFeature); }
        }

        public bool EnableAggressiveCleanup
        {
            get { return IsFeatureLicensed(AggressiveCleanupFeature); }
        }

        public bool EnableThirdPartySsisTasksAndComponents
        {
            get { return IsFeatureLicensed(ThirdPartySsisTasksAndComponentsFeature); }
        }

        private bool IsFeatureLicensed(int featureIndex)
        {
            var licenseKey = LicenseKey;
            return licenseKey != null && licenseKey.IsValid && licenseKey.HasFeature(featureIndex);
        }
    }
}
