/*
 * Holds version numbers for the bundle and two databases, plus the minimum compatible version of
 * each database.
 */
using System;

namespace Ixvatro.Windows.Controls.Biml.BimlFlexUtility.Utilities
{
    public class OnlineBimlFlexVersions
    {
        public OnlineBimlFlexVersions()
        {
            Bundle = new Version(0, 0, 0, 0);
            BimlFlexDb = new Version(0, 0, 0, 0);
            BimlCatalogDb = new Version(0, 0, 0, 0);

            MinCompatibleFlexDb = new Version(0, 0, 0, 0);
            MinCompatibleCatalogDb = new Version(0, 0, 0, 0);
        }

        public Version Bundle { get; set; }
        public Version BimlFlexDb { get; set; }
        public Version BimlCatalogDb { get; set; }

        public Version MinCompatibleFlexDb { get; set; }
        public Version MinCompatibleCatalogDb { get; set; }
    }
}
